/*
 * Moves items down into free spaces below them. An item whose landing space holds a catcher falls
 * into that catcher instead. Run queues one fall routine per movable item on the shared tracker,
 * runs them, and reports the starting positions through onItemsFallBegin. PostProcess settles
 * plain falls and hands caught items to their catchers, then sets the alternate route and a
 * post-completion delay. A finished catcher upgrades the item in its space, leaves the board and
 * becomes a break point on the BreakPhase given to the constructor; until InitializeCatchers runs,
 * catcher spaces are treated as ordinary targets.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class GravityPhase : BoardPhase
{
    public EventHandler<BoardPhase, BoardRegionArgs> onItemsFallBegin;

    private List<Catcher> _catchers;
    private bool _itemsWereCaught;
    private WaitForSeconds _catchDelay;
    private List<BoardItem> _itemsFalling = new List<BoardItem>();
    private List<BoardItem> _itemsBeingCaught = new List<BoardItem>();
    private BreakPhase _breaker;

    /*============================================================================================
    PUBLIC
    ============================================================================================*/
    public GravityPhase(Board board, BreakPhase breaker = null) : base(board) { _breaker = breaker; }
    /// <summary>
    /// The same WaitForSeconds is reused as the post-completion delay both after catching and after
    /// a catcher completes.
    /// </summary>
    public void InitializeCatchers()
    {
        _catchDelay = new WaitForSeconds( GameplayConfig.instance.mechanicSettings.catcherEffectsDuration );

        _catchers = _board.GetAllOfMechanic<Catcher>(MechanicType.Catcher);
        if (_catchers != null)
        {
            for (int i = 0; i < _catchers.Count; i++)
            {
                _catchers[i].onComplete += onCatcherCompleted;
            }
        }
    }

    /*============================================================================================
    EVENTS
    ============================================================================================*/
    void onCatcherCompleted(BoardMechanic mechanic, System.EventArgs e)
    {
        // Unsubscribes first, so this handler runs once per catcher.
        mechanic.onComplete -= onCatcherCompleted;

        _board.StartCoroutine(mechanic.space.item.Upgrade(1));

        mechanic.ClearSpaceUnderneath(false);
        mechanic.RemoveFromSpace();
        _board.StartCoroutine(((Catcher)mechanic).Complete());
        _catchers.Remove((Catcher)mechanic);

        _breaker.AddBreakPoint(mechanic);
        _postCompletionDelay = _catchDelay;
    }

    /*============================================================================================
    PROTECTED
    ============================================================================================*/
    protected override void Run()
    {
        List<BoardPosition> indexes = new List<BoardPosition>();

        int bottomRow = _board.rows - 1;
        // Starts one row above the bottom, since bottom-row items have nothing below them; with 8
        // rows the scan covers rows 6 down to 0.
        for (int r = bottomRow - 1; r >= 0; r--)
        {
            for (int c = 0; c < _board.columns; c++)
            {
                BoardSpace space = _board.GetSpaceAt(c, r);

                if (!space.HasDroppableItem()) continue;

                BoardSpace toSpace = _board.GetAvailableSpaceBelow(space.pos, space.item);

                if (toSpace == null) continue;

                if (_catchers != null && toSpace.HasMechanic(MechanicType.Catcher))
                {
                    Catcher catcher = toSpace.GetMechanic<Catcher>(MechanicType.Catcher);

                    // This count is set back to 0 in PostProcess once the catch has been started.
                    catcher.numItemsBeingCaught++;

                    indexes.Add(space.pos);
                    _itemsBeingCaught.Add(space.item);

                    _routineTracker.Add(space.item.FallInto(catcher));
                }
                else
                {
                    indexes.Add(space.pos);
                    _itemsFalling.Add(space.item);

                    _routineTracker.Add(space.item.FallTo(toSpace));
                }
            }
        }

        _routineTracker.Run();

        // The reported positions are the spaces the items leave, not where they land.
        if (indexes.Count > 0 && onItemsFallBegin != null)
        {
            onItemsFallBegin(this, new BoardRegionArgs(indexes));
        }
    }
    protected override void PostProcess()
    {
        for (int i = 0; i < _itemsFalling.Count; i++)
        {
            _itemsFalling[i].Settle();
        }
        _itemsFalling.Clear();

        if (_catchers != null)
        {
            if (_itemsBeingCaught.Count > 0)
            {
                _postCompletionDelay = _catchDelay;
                _itemsWereCaught = true;
            }

            for (int i = 0; i < _itemsBeingCaught.Count; i++)
            {
                // Each caught item is matched to its catcher by position, so its pos must equal
                // the catcher's pos once FallInto has finished.
                Catcher catcher = _catchers.Where(c => c.pos.Equals(_itemsBeingCaught[i].pos)).First();
                new Task(catcher.Catch(_itemsBeingCaught[i]));

                catcher.numItemsBeingCaught = 0;
            }
            _itemsBeingCaught.Clear();
        }
    }
    /// <summary>
    /// Clears the flag left by an earlier pass and never asks to skip, so ShouldTakeAltRoute is
    /// true only if PostProcess caught items after this reset.
    /// </summary>
    protected override bool ShouldSkip()
    {
        _itemsWereCaught = false;
        return false;
    }
    protected override bool ShouldTakeAltRoute ()
    {
        return _itemsWereCaught;
    }
}
