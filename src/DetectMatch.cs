/*
 * Branch action that asks the game controller whether a match fitting its gem value, size and
 * big-match settings happened. It then aims the inherited jump index at one of two targets, which
 * are kept one-based like the base index and shifted by the add, remove and reorder hooks.
 */
using System;
using SoltaVex.Hatched.Features.Sequences.Actions;
using SoltaVex.Hatched.Features.Sequences.Attributes;
using UnityEngine;

[SequenceListedAction]
public class DetectMatch : GoToAction
{
	[Header("0 = Any Gem Value or Match Size")]
    [SerializeField]
	[Header("Ignore 'Action Index', use 'Go To...' options below")]
	private int _gemValue = 0;

	[SerializeField]
	private int _matchSize = 0;

	[SerializeField]
	private bool _mustBeBigMatch;

	[SerializeField,Space]
	private int _goToActionIfDetected = 0;

	[SerializeField]
	private int _goToActionIfNot = 0;

	[SerializeField]
	private bool _applyBlackout = true;

    public int gemValue { get { return _gemValue; } }
	public int matchSize { get { return _matchSize; } }
	public bool mustBeBigMatch { get { return _mustBeBigMatch; } }
	public bool applyBlackout { get { return _applyBlackout; } }
    /// <summary>
    /// Zero-based view over the one-based field: setting 2 stores 3, while setting any negative
    /// value stores 1, which reads back as 0.
    /// </summary>
    public int goToActionIfDetected { get { return _goToActionIfDetected - 1; } set { _goToActionIfDetected = Math.Max(value + 1, 1); } }
    public int goToActionIfNot { get { return _goToActionIfNot - 1; } set { _goToActionIfNot = Math.Max(value + 1, 1); } }

	public override bool AreConditionsMet(ISequenceDelegate plotPoint)
	{
	    bool detectedMatch = plotPoint.gameController.DetectMatch(this);

		// Copies the raw one-based value so the inherited actionIndex getter yields the chosen
		// target; every call returns true.
		_actionIndex = detectedMatch ? _goToActionIfDetected : _goToActionIfNot;
		return true;
	}

    /// <summary>
    /// Only the two targets shift here, not the inherited index, which AreConditionsMet overwrites.
    /// Inserting at 1 turns target 2 into 3; an unset target of -1 stays.
    /// </summary>
    public override bool OnAddAt(int index)
    {
        bool shouldSave = false;
        if (goToActionIfDetected >= index)
        {
            ++goToActionIfDetected;
            shouldSave = true;
        }
        if (goToActionIfNot >= index)
        {
            ++goToActionIfNot;
            shouldSave = true;
        }
        return shouldSave;
    }

    /// <summary>
    /// Only targets after the removed slot move down; a target equal to the removed index is kept.
    /// </summary>
    public override bool OnRemoveAt(int index)
    {
        bool shouldSave = false;
        if (goToActionIfDetected > index)
        {
            --goToActionIfDetected;
            shouldSave = true;
        }
        if (goToActionIfNot > index)
        {
            --goToActionIfNot;
            shouldSave = true;
        }
        return shouldSave;
    }

    /// <summary>
    /// A target on the moved action follows it, and targets in between shift: moving 2 to 5 turns 4
    /// into 3, and moving 5 to 2 turns 3 into 4.
    /// </summary>
    public override bool OnReorder(int previousIndex, int newIndex)
    {
        bool shouldSave = false;
        if (goToActionIfDetected == previousIndex)
        {
            goToActionIfDetected = newIndex;
            shouldSave = true;
        }
        else if (goToActionIfDetected > previousIndex && goToActionIfDetected <= newIndex)
        {
            --goToActionIfDetected;
            shouldSave = true;
        }
        else if (goToActionIfDetected < previousIndex && goToActionIfDetected >= newIndex)
        {
            ++goToActionIfDetected;
            shouldSave = true;
        }
        if (goToActionIfNot == previousIndex)
        {
            goToActionIfNot = newIndex;
            shouldSave = true;
        }
        else if (goToActionIfNot > previousIndex && goToActionIfNot <= newIndex)
        {
            --goToActionIfNot;
            shouldSave = true;
        }
        else if (goToActionIfNot < previousIndex && goToActionIfNot >= newIndex)
        {
            ++goToActionIfNot;
            shouldSave = true;
        }

        return shouldSave;
    }
}
