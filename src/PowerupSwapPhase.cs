/*
 * Plays the swapper dragon powerup, which exchanges two adjacent items of different value.
 * SetFirstSelection and TrySetSecondSelection choose the pair. Run flies the dragon, and its
 * animation events drive the swap: "swap_out" hides both items and raises onItemsSwapped, and
 * "swap_in" trades their spaces and shows them again. The phase completes after the landing
 * animation, and PostProcess clears both selections.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class PowerupSwapPhase : BoardPhase
{
    public EventHandler<BoardPhase, BoardRegionArgs> onItemsSwapped;

    private float _baseY = -5f;
    private Animator _dragonAnim;
    private float _baseX;
    private float _offsetY;
    private AnimEventHandler _swapEvents;
    private BoardItem _target;
    private BoardItem _swapWith;

    public PowerupSwapPhase(Board board, PowerupDisplay powerup) : base(board)
    {
        if (!powerup.isUsable) return;

        GameObject container = Object.Instantiate((Main.instance.assetLookup.GetAsset("SwapperDragon")) as GameObject);
        _dragonAnim = container.GetComponent<Animator>();

        powerup.InitializeDragon(container);
        new Task(DelayedInitialization(powerup));
    }
    public GameObject dragon
    {
        get { return _dragonAnim != null ? _dragonAnim.gameObject : null; }
    }
    public BoardItem target
    {
        get { return _target; }
    }
    IEnumerator DelayedInitialization(PowerupDisplay powerup)
    {
        yield return null;

        _baseY = powerup.GetWorldTopEdge() + _offsetY;
        _baseX = powerup.transform.position.x;
        _dragonAnim.transform.position = new Vector3(_baseX, _baseY);

        _swapEvents = _dragonAnim.GetComponent<AnimEventHandler>();
        _swapEvents.onEventReceived += EventReceiver;
    }
    public override void Destroy()
    {
        if (_dragonAnim != null) Object.Destroy(_dragonAnim.gameObject);
    }
    public void ResetSelections()
    {
        if (_target != null)
        {
            _target.Highlight(false);
            _target = null;
        }
        if (_swapWith != null)
        {
            _swapWith.Highlight(false);
            _swapWith = null;
        }
    }
    public void SetFirstSelection(BoardItem item)
    {
        _target = item;
        _target.Highlight(true);
    }
    public bool TrySetSecondSelection(BoardItem item)
    {
        // SetFirstSelection must run first because _target is read here. A same-value or
        // non-adjacent item is refused and nothing is selected.
        if (item.value == _target.value) return false;
        if (!item.IsAdjacentTo(_target)) return false;

        _swapWith = item;
        _swapWith.Highlight(true);

        return true;
    }
    protected override void Run()
    {
        new Task(AnimateDragonTakeoff());
    }
    IEnumerator AnimateDragonTakeoff()
    {
        AudioManager.instance.PlaySound("drgn_swapper", 3, 1);
        yield return _dragonAnim.PlayToCompletion("Takeoff");

        // A pair on one row uses Flyby at the target's height. A vertical pair uses Flyby2 halfway
        // between them; for example, target y 2 and partner y 3 give 2 + 0.5 × 1 = 2.5.
        if (_target.pos.row == _swapWith.pos.row)
        {
            _dragonAnim.transform.position = new Vector3(0f, target.transform.position.y);
            yield return _dragonAnim.PlayToCompletion("Flyby");
        }
        else
        {
            _dragonAnim.transform.position = new Vector3(0f, target.transform.position.y + (0.5f * (_swapWith.transform.position.y - target.transform.position.y)));
            yield return _dragonAnim.PlayToCompletion("Flyby2");
        }

        _dragonAnim.transform.position = new Vector3(_baseX, _baseY);
        yield return _dragonAnim.PlayToCompletion("Land");

        Complete();
    }

    /*============================================================================================
    EVENTS
    ============================================================================================*/
    void EventReceiver(Animator sender, AnimEventArgs e)
    {
        if (e.msg == "swap_out")
        {
            SwapItemsOut();
        }
        else if (e.msg == "swap_in")
        {
            SwapItemsBackIn();
        }
    }
    void SwapItemsOut()
    {
        _target.gameObject.SetActive(false);
        _swapWith.gameObject.SetActive(false);

        // The positions are reported before the swap, so they are the two spaces the items are
        // leaving.
        if (onItemsSwapped != null)
            onItemsSwapped(this, new BoardRegionArgs(new System.Collections.Generic.List<BoardPosition>() { _target.pos, _swapWith.pos }));
    }
    void SwapItemsBackIn()
    {
        // The target's space is held here because AddToSpace on the next line changes
        // _target.space, and _swapWith still needs the original.
        BoardSpace hold = _target.space;

        _target.AddToSpace(_swapWith.space);
        _target.SetPosition(_swapWith.pos);
        _target.gameObject.SetActive(true);

        _swapWith.AddToSpace(hold);
        _swapWith.SetPosition(hold.pos);
        _swapWith.gameObject.SetActive(true);
    }

    protected override void PostProcess()
    {
        ResetSelections();
    }
}
