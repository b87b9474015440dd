/*
 * Maps each mechanic type to its tooltip text, with placement options inherited from
 * TooltipSetting.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
[CreateAssetMenu]
public class MechanicTooltipSetting : TooltipSetting
{
	[Serializable]
	public class MechanicText
	{
		public MechanicType type{ get{ return _type; } }
		public string tooltipText{ get{ return _tooltipText; } }

		[SerializeField] private MechanicType _type;
		[SerializeField, TextArea] private string _tooltipText;
	}

	[SerializeField] private List<MechanicText> _tips = new List<MechanicText>();

	public string GetTextForMechanic( MechanicType type )
	{
		// The first matching entry wins. An unlisted type yields a coloured placeholder that names
		// the type, and escaped newlines become line breaks.
		var text = _tips.FirstOrDefault( tip => tip.type == type );
		return text != null ? text.tooltipText.Replace( "\\n", "\n" ) : "<color=#bb0000ff>MISSING TOOLTIP TEXT\nFOR MECHANIC TYPE:\n" + type + "</color>";
	}
}
