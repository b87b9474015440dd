/*
 * Opens the named dialog through DialogManager and holds the sequence until the returned dialog
 * reference compares equal to null.
 */
using System.Collections;
using SoltaVex.Hatched.Features.Sequences.Actions;
using SoltaVex.Hatched.Features.Sequences.Attributes;
using UnityEngine;

[SequenceListedAction]
public class ShowDialog : SequenceAction
{
	[SerializeField]
	private string _dialog;

	public override IEnumerator Perform (ISequenceDelegate plotPoint)
	{
		var dlg = DialogManager.ShowDialog (_dialog);
        yield return new WaitUntil(() => dlg == null);
	}
		
}
