/*
 * Maps each powerup type to its tooltip text, with placement options inherited from
 * TooltipSetting.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
[CreateAssetMenu]
public class PowerupTooltipSetting : TooltipSetting
{
	[Serializable]
	public class PowerupText
	{
		public PowerupType type{ get{ return _type; } }
		public string tooltipText{ get{ return _tooltipText; } }

		[SerializeField] private PowerupType _type;
		[SerializeField, TextArea] private string _tooltipText;
	}

	[SerializeField] private List<PowerupText> _tips = new List<PowerupText>();

	public string GetTextForPowerup( PowerupType type )
	{
		// The first matching entry wins. Types without an entry get a coloured placeholder naming
		// the type, and escaped newlines become line breaks.
		var text = _tips.FirstOrDefault( tip => tip.type == type );
		return text != null ? text.tooltipText.Replace( "\\n", "\n" ) : "<color=#bb0000ff>MISSING TOOLTIP TEXT\nFOR POWERUP TYPE:\n" + type + "</color>";
	}
}
