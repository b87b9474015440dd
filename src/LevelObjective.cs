/*
 * Objective that counts down a serialized amount until it is complete.
 */
using UnityEngine.Purchasing;

[System.Serializable]
public class LevelObjective
{
    public bool mustCompleteAll
    {
        get { return _mustCompleteAll; }
    }

    public bool isComplete
    {
        get { return _isComplete; }
    }

    public int amount;
    public int detail;

    private bool _mustCompleteAll;
    private bool _isComplete;
    public MechanicType spaceType;

    public void Initialize()
    {
        // An amount of zero at initialization means every target must be completed.
        _mustCompleteAll = amount == 0;
    }

    public void Complete()
    {
        _isComplete = true;
    }

    /// <summary>
    /// Counts down by one per call. With amount 3, the third call returns true and marks the
    /// objective complete.
    /// </summary>
    public bool ProgressAndCheckForCompletion()
    {
        amount--;
        if (amount <= 0)
        {
            Complete();
            return true;
        }
        return false;
    }
}
