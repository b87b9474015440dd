/*
 * Base for board mechanics that count an acquired amount against a required amount, show what
 * remains as text, and raise progress and completion events. Initialize must run first: it takes
 * position, type and required amount from a LevelSpaceMechanic and names the object from them.
 * ReduceRequirementBy advances the count one unit at a time, refreshes the label, then may
 * complete. AddToSpace and RemoveFromSpace connect and disconnect the mechanic with its
 * BoardSpace.
 */
using UnityEngine;
using TMPro;
using System;

public class BoardMechanic : BoardElement 
{
    public event EventHandler<BoardMechanic, EventArgs> onProgress;
    public event EventHandler<BoardMechanic, EventArgs> onComplete;

    [SerializeField]
    protected TextMeshPro _amountText = null;

    [SerializeField]
    bool _showItemAsOutline = false;

    [ReadOnly]
    [SerializeField]
    MechanicType _type;

    [ReadOnly]
    [SerializeField]
    protected int _amountRequired = 0;

    [ReadOnly]
    [SerializeField]
    protected int _amountAcquired = 0;

    [ReadOnly]
    [SerializeField]
    protected bool _isComplete = false;

    public bool showItemAsOutline
    {
        get { return _showItemAsOutline; }
    }

    public MechanicType type
    {
        get { return _type; }
    }

    public int amountRequired
    {
        get { return _amountRequired; }
    }

    public int amountRemaining
    {
        get { return _amountRequired - _amountAcquired; }
    }

    public bool isComplete
    {
        get { return _isComplete; }
    }

    public virtual void Initialize(Board board, LevelSpaceMechanic setting)
    {
        Initialize(board, setting.pos);

        _type = setting.type;
        // The setting's detail value becomes the required amount; for the hit-based Blocker and
        // Breakable it is the number of hits.
        _amountRequired = setting.detail;

        UpdateAmount();

        // Example: a Blocker at column 2, row 5 is named "BoardMechanic_Blocker_2_5".
        name = "BoardMechanic_" + _type.ToString() + "_" + _pos.col + "_" + _pos.row;
    }

    public override void AddToSpace(BoardSpace space)
    {
        base.AddToSpace(space);

        _space.ConnectMechanic(this);

        // The item is outlined only when this mechanic asks for it and the space also agrees it
        // should be.
        if(showItemAsOutline && _space.HasItem() && _space.ShouldOutlineItem())
            _space.item.Outline(true);

        if(type == MechanicType.Breakable && _space.HasItemRequirement())
        {
            _space.item.FreezeOutline(true);
        }
    }

    /// <summary>
    /// Nothing checks _isComplete here, so each ReduceRequirementBy call that ends at or above the
    /// requirement raises onComplete again.
    /// </summary>
    void Complete()
    {
        _isComplete = true;
        
        if(onComplete != null)
            onComplete(this, null);
    }

    public bool IsBlocked()
    {
        // A Breakable or Blocker counts even when it is this very mechanic, since it is connected
        // to the same space.
        return space != null && (space.HasMechanic(MechanicType.Breakable) || space.HasMechanic(MechanicType.Blocker));
    }

    public void ReduceRequirementBy(int amount, bool preventCompletion = false)
    {
        // onProgress fires once per unit, so reducing by 3 raises it three times before the label
        // updates once; an amount of 0 raises nothing but can still complete.
        for (int i = 0; i < amount; i++)
        {
            _amountAcquired++;

            if(onProgress != null)
                onProgress(this, null);
        }

        UpdateAmount();

        // preventCompletion lets a caller record progress without finishing the mechanic.
        if(!preventCompletion && _amountAcquired >= _amountRequired)
            Complete();
    }

    public override void RemoveFromSpace()
    {
        _space.DisconnectMechanic(this);
    }

    protected void UpdateAmount()
    {
        if(_amountText == null)
            return;

        _amountText.text = amountRemaining.ToString();

        // Example: 12 remaining uses the double-digit font size and y -0.043; 9, or any negative
        // remainder, uses the single-digit size and y -0.05.
        if(amountRemaining < 10)
        {
            _amountText.fontSize = GameplayConfig.instance.mechanicSettings.singleDigitFontSize;
            _amountText.transform.localPosition = new Vector3(0f, -0.05f, 0f);
        }
        else
        {
            _amountText.fontSize = GameplayConfig.instance.mechanicSettings.doubleDigitFontSize;
            _amountText.transform.localPosition = new Vector3(0f, -0.043f, 0f);
        }
    }
}
