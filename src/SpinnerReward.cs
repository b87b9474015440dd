/*
 * Weighted spinner entry holding a currency type, an amount and a weight. Equality compares only
 * type and amount.
 */
using UnityEngine;

[System.Serializable]
public class SpinnerReward : IWeightedDeckEntry
{
    [SerializeField]
    private CurrencyType _type;
	public CurrencyType type
    {
        get { return _type; }
        set { _type = value; }
    }

    [SerializeField]
    private int _amount;
	public int amount
    {
        get { return _amount; }
        set { _amount = value; }
    }

    [SerializeField]
	private int _weight;
	public int weight
    {
        get { return _weight; }
        set { _weight = value; }
    }

    /// <summary>
    /// Both casts yield null for an entry that is not a SpinnerReward, which makes the first line
    /// throw.
    /// </summary>
    public void Copy(IWeightedDeckEntry entry)
    {
        _type = (entry as SpinnerReward).type;
        _amount = (entry as SpinnerReward).amount;
        _weight = entry.weight;
    }

    public override bool Equals(object obj) 
    {
        var that = obj as SpinnerReward;

        if(that == null) 
        {
            return false;
        }

        // Weight is ignored, so entries with different weights but the same type and amount
        // compare equal.
        return _type == that._type && _amount == that._amount;
    }

    
    public override string ToString()
    {
        return "SpinnerReward[" + _type + " x" + amount + "]";
    }
}
