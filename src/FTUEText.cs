/*
 * Sends a target text field name and localized display text to the game controller's FTUEText
 * call, finishing in the same frame.
 */
using System.Collections;
using SoltaVex.Hatched.Features.Sequences.Actions;
using SoltaVex.Hatched.Features.Sequences.Attributes;
using SoltaVex.Services.Localization;
using UnityEngine;

[SequenceListedAction]
public class FTUEText : SequenceAction
{
	[SerializeField]
	private string _targetTextField;

	[SerializeField, LocalizableStringTextArea(5)]
	private LocalizableString _displayText;

	public string targetTextField { get { return _targetTextField; } }
	/// <summary>
	/// Goes through the explicit string conversion of LocalizableString on every read.
	/// </summary>
	public string displayText { get { return (string)_displayText; } }

	public override IEnumerator Perform (ISequenceDelegate plotPoint)
	{
		plotPoint.gameController.FTUEText (this);
		yield break;
	}
		
}
