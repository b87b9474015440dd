/*
 * Fills every eligible board space with a new item that falls in from above. Run scans rows from
 * the bottom up and left to right. The overridable IsSpaceEligible and GetSpaceItem hooks decide
 * which spaces get an item and which item. Each item is parked hidden at row -2 and its FallTo
 * routine is queued on the shared tracker. DropItems shows the parked items and runs the tracker,
 * either straight after Run or later if a subclass turns automatic dropping off, and PostProcess
 * settles every item and empties the list.
 */
using System.Collections.Generic;

public class FillPhase : BoardPhase
{
    /// <summary>
    /// When false, Run only queues the falls, and a caller has to invoke DropItems to start them.
    /// </summary>
    protected bool _dropItemsAutomatically = true;
    protected List<BoardItem> _itemsFalling = new List<BoardItem>();

    /*============================================================================================
    PUBLIC
    ============================================================================================*/
    public FillPhase(Board board) : base(board) { }

    /*============================================================================================
    PROTECTED
    ============================================================================================*/
    protected override void Run()
    {
        int bottomRow = _board.rows - 1;

        // With rows = 8, bottomRow is 7 and the scan covers r = 7 down to 0.
        for (int r = bottomRow; r >= 0; r--)
        {
            for (int c = 0; c < _board.columns; c ++)
            {
                BoardSpace space = _board.GetSpaceAt(c, r);

                if (IsSpaceEligible(space))
                {
                    BoardItem item = GetSpaceItem(space);

                    // Row -2 lies outside 0..rows-1, so each item starts off the board and falls
                    // the whole way. It stays inactive until DropItems so it is not drawn at that
                    // parked spot.
                    item.SetPosition(new BoardPosition(c, -2));
                    item.gameObject.SetActive(false);

                    _itemsFalling.Add(item);
                    _routineTracker.Add(item.FallTo(space));
                }
            }
        }

        if (_dropItemsAutomatically) DropItems();
    }
    protected virtual BoardItem GetSpaceItem(BoardSpace space)
    {
        return _board.DropRandomItemInto(space);
    }
    protected virtual bool IsSpaceEligible(BoardSpace space)
    {
        return space.CanPlaceItemHere();
    }
    protected override void PostProcess()
    {
        for (int i = 0; i < _itemsFalling.Count; i++)
        {
            _itemsFalling[i].Settle();
        }

        _itemsFalling.Clear();
    }

    /*============================================================================================
    PUBLIC
    ============================================================================================*/
    public void DropItems()
    {
        for (int i = 0; i < _itemsFalling.Count; i++)
        {
            _itemsFalling[i].gameObject.SetActive(true);
        }

        _routineTracker.Run();
    }
}
