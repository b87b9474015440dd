/*
 * Builds the level's starting board on top of FillPhase. Preset items already in a space are kept
 * and recorded, other spaces get an initial item, and nothing drops until DropItems is called. If
 * the filled board has no match groups, the generated items are removed and the fill is rerun, up
 * to a fixed number of attempts.
 */
using System.Collections.Generic;
using UnityEngine;

public class InitialFillPhase : FillPhase
{
    private List<BoardItem> _presetItems;
    private int _iterations;
    private int _maxAllowedIterations = 25;

    /*============================================================================================
    PUBLIC
    ============================================================================================*/
    public InitialFillPhase(Board board) : base(board) 
    {
        _dropItemsAutomatically = false;
        _presetItems = new List<BoardItem>();
    }

    /*============================================================================================
    PROTECTED
    ============================================================================================*/
    protected override BoardItem GetSpaceItem(BoardSpace space)
    {
        if (space.HasItem())
        {
            _presetItems.Add(space.item);
            return space.item;
        }

        return _board.DropInitialItemInto(space);
    }
    protected override bool IsSpaceEligible(BoardSpace space)
    {
        // Also admits spaces the base check rejects, as long as they are not blocked initially.
        return base.IsSpaceEligible(space) || !space.IsBlockedInitially();
    }
    protected override void Run()
    {
        base.Run();

        if (_board.GetAllMatchGroups().Count == 0)
        {
            // _iterations is never reset, so the cap covers the phase's whole lifetime: the 25th
            // run with no matches stops retrying, which allows at most 24 reruns.
            _iterations ++;

            if (_iterations < _maxAllowedIterations)
            {
                Debug.LogWarning("InitialFillPhase detected 0 potential matches on level start.");

                for (int i = 0; i < _itemsFalling.Count; i++)
                {
                    // Preset items stay in their spaces; only generated items are removed.
                    if (_presetItems.Contains(_itemsFalling[i])) continue;

                    _itemsFalling[i].RemoveFromSpace();
                    _itemsFalling[i].Show(false);
                }
                _itemsFalling.Clear();

                Run();
            }
        }
    }
}
