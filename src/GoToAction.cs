/*
 * Base for jump actions. It stores a target action index one-based, reports whether its jump
 * condition holds, and keeps the target in step when actions are inserted, removed or reordered;
 * Perform itself does nothing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using SoltaVex.Hatched.Features.Sequences.Actions;
using SoltaVex.Hatched.Features.Sequences.Attributes;
using UnityEngine;

[SequenceListedAction]
public class GoToAction : SequenceAction {

	/// <summary>
	/// One-based in storage: a stored 1 reads back as index 0 and a stored 0 as -1; the setter stores at least 1.
	/// </summary>
	[SerializeField]
	protected int _actionIndex;
	
    /// <summary> Returns true by default. </summary>
	public virtual bool AreConditionsMet(ISequenceDelegate plotPoint)
    {
        return true;
    }

    /// <summary>
    /// Setting a negative index stores 1, so it reads back as 0 rather than -1.
    /// </summary>
    public int actionIndex { get { return _actionIndex - 1; } set { _actionIndex = Math.Max(value + 1, 1); } }

    public override IEnumerator Perform(ISequenceDelegate plotPoint)
    {
        yield break;
    }

    /// <summary>
    /// The return value reports whether the stored index changed. An unset target of -1 is never
    /// shifted for a non-negative insertion index.
    /// </summary>
    public virtual bool OnAddAt(int index)
    {
        if (actionIndex >= index)
        {
            ++_actionIndex;
            return true;
        }
        return false;
    }

    public virtual bool OnRemoveAt(int index)
    {
        if (actionIndex > index)
        {
            --_actionIndex;
            return true;
        }
        return false;
    }
    public virtual bool OnReorder(int previousIndex, int newIndex)
    {
        // Adding the offset equals assigning newIndex: a target of 4 moved to 1 becomes 1, while
        // targets 1 to 3 each move up by one.
        if (actionIndex == previousIndex)
        {
            _actionIndex += (newIndex - previousIndex);
            return true;
        }
        else if (actionIndex > previousIndex && actionIndex <= newIndex)
        {
            --_actionIndex;
            return true;
        }
        else if (actionIndex < previousIndex && actionIndex >= newIndex)
        {
            ++_actionIndex;
            return true;
        }

        return false;
    }
}
