/*
 * Plays the upgrader dragon powerup on the single item chosen with Prep. Run plays the dragon's
 * takeoff and then its landing, and then completes. The dragon animation's "upgrade" event does
 * the actual work: it clears what lies under the target, calls Upgrade(1) on it and raises
 * onItemUpgraded with its position.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class PowerupUpgradePhase : BoardPhase
{
    public EventHandler<BoardPhase, BoardRegionArgs> onItemUpgraded;

    private float _baseY = -5f;
    private Animator _dragonAnim;
    private float _baseX;
    private float _offsetY;
    private AnimEventHandler _animEvents;
    private BoardItem _target;

    public PowerupUpgradePhase(Board board, PowerupDisplay powerup) : base(board)
    {
        // As in the other dragon phases, an unusable powerup leaves no dragon and no event
        // subscription.
        if (!powerup.isUsable) return;

        GameObject container = Object.Instantiate((Main.instance.assetLookup.GetAsset("UpgraderDragon")) as GameObject);
        _dragonAnim = container.GetComponent<Animator>();

        powerup.InitializeDragon(container);
        new Task(DelayedInitialization(powerup));
    }
    public GameObject dragon
    {
        get { return _dragonAnim != null ? _dragonAnim.gameObject : null; }
    }
    IEnumerator DelayedInitialization(PowerupDisplay powerup)
    {
        yield return null;

        _baseY = powerup.GetWorldTopEdge() + _offsetY;
        _baseX = powerup.transform.position.x;
        _dragonAnim.transform.position = new Vector3(_baseX, _baseY);

        _animEvents = _dragonAnim.GetComponent<AnimEventHandler>();
        _animEvents.onEventReceived += EventReceiver;
    }
    public override void Destroy()
    {
        if (_dragonAnim != null) Object.Destroy(_dragonAnim.gameObject);
    }
    public void Prep(BoardItem item)
    {
        _target = item;
        _target.Highlight(true);
    }
    public void ResetSelection()
    {
        // Only removes the highlight and keeps _target; Prep must have run first.
        _target.Highlight(false);
    }
    protected override void Run()
    {
        new Task(AnimateDragonTakeoff());
    }
    IEnumerator AnimateDragonTakeoff()
    {
        AudioManager.instance.PlaySound("drgn_upgrader", 3, 1);
        Task takeoff = new Task(_dragonAnim.PlayToCompletion("Takeoff"));
        while (takeoff.Running) yield return null;
        Task land = new Task(_dragonAnim.PlayToCompletion("Land"));
        while (land.Running) yield return null;
        Complete();
    }

    /*============================================================================================
    Event Receivers
    ============================================================================================*/
    void EventReceiver(Animator sender, AnimEventArgs e)
    {
        if(e.msg == "upgrade")
        {
            UpgradeTargetItem();
        }
    }
    void UpgradeTargetItem()
    {
        _target.ClearSpaceUnderneath( false );
        // The upgrade routine runs in its own Task that this method does not wait on, and the
        // event is raised right after that Task is started.
        new Task(_target.Upgrade( 1 ));

        if (onItemUpgraded != null)
            onItemUpgraded(this, new BoardRegionArgs(new System.Collections.Generic.List<BoardPosition>() { _target.pos }));
    }
}
