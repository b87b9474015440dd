/*
 * Forwards a chosen objective value to the callback stored by Initialize.
 */
using System;
using UnityEngine;

public class EditorItemObjectiveSelector : MonoBehaviour
{
    private Action<int> _onObjectiveSelected;

    public void Initialize(Action<int> onObjectiveSelected)
    {
        _onObjectiveSelected = onObjectiveSelected;
    }

    public void HandleObjectiveSelected(int value)
    {
        // Initialize must run first, because invoking a null delegate here throws
        // NullReferenceException.
        _onObjectiveSelected(value);
    }
}
