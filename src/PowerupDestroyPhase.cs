/*
 * Plays the destroyer dragon powerup. A dragon takes off from the powerup display, flies across
 * the target space's row while a burn effect plays on that space, and then lands back. The burn
 * animation's "destroy" event starts DestroyRoutine, which breaks a breakable or a blocker or else
 * removes the item. DestroyRoutine then raises onSpaceDestroyed and releases the wait in
 * AnimateDragonTakeoff. Prep must set the target before Run, and the running animations are kept
 * as Tasks so Destroy can stop them and free the dragon and its effects.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class PowerupDestroyPhase : BoardPhase
{
    public EventHandler<BoardPhase, BoardRegionArgs> onSpaceDestroyed;

    private float _baseY = -5f;
    private Animator _dragonAnim;
    private float _baseX;
    private float _offsetY;
    private Task _destroySequence;
    private Task _takeoff;
    private Task _flyby;
    private Task _fx;
    private Task _land;
    private GameObject _takeoffFX;
    private GameObject _destroyFX;
    private AnimEventHandler _destroyFXEvents;
    private bool _destroying;
    private BoardSpace _targetSpace;

    public PowerupDestroyPhase(Board board, PowerupDisplay powerup) : base(board)
    {
        // An unusable powerup leaves _dragonAnim null, so dragon returns null and no effects are
        // created.
        if (!powerup.isUsable) return;

        GameObject container = Object.Instantiate((Main.instance.assetLookup.GetAsset("DestroyerDragon")) as GameObject);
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
        // Waits one frame before reading the powerup's world top edge and position.
        yield return null;

        _baseY = powerup.GetWorldTopEdge() + _offsetY;
        _baseX = powerup.transform.position.x;
        _dragonAnim.transform.position = new Vector3(_baseX, _baseY);

        // Preload burning fx
        _destroyFX = Object.Instantiate(GameplayConfig.instance.powerupSettings.destroyTileBurnPrefab);
        _destroyFX.SetActive(false);

        _destroyFXEvents = _destroyFX.GetComponent<AnimEventHandler>();
        _destroyFXEvents.onEventReceived += EventReceiver;
    }
    public override void Destroy()
    {
        if (_destroySequence != null && _destroySequence.Running) _destroySequence.Stop();
        if (_takeoff != null && _takeoff.Running) _takeoff.Stop();
        if (_flyby != null && _flyby.Running) _flyby.Stop();
        if (_fx != null && _fx.Running) _fx.Stop();
        if (_land != null && _land.Running) _land.Stop();

        if (_dragonAnim != null ) Object.Destroy(_dragonAnim.gameObject);
        if (_takeoffFX != null ) Object.Destroy(_takeoffFX);
        if (_destroyFX != null) Object.Destroy(_destroyFX);
    }
    public void Prep(BoardSpace target)
    {
        _targetSpace = target;

        if (_targetSpace.HasMechanic(MechanicType.Blocker) || _targetSpace.HasMechanic(MechanicType.Breakable))
        {
            _targetSpace.ShowObjectiveShakeFeedback();
        }
        else if(_targetSpace.HasItem())
        {
            _targetSpace.item.Highlight(true);
        }
    }
    public void ResetSelection()
    {
        if (_targetSpace != null && _targetSpace.item != null)
        {
            _targetSpace.item.Highlight(false);
        }
    }
    protected override void Run()
    {
        _destroySequence = new Task(AnimateDragonTakeoff());
    }
    IEnumerator AnimateDragonTakeoff()
    {
        _takeoffFX = Object.Instantiate(GameplayConfig.instance.powerupSettings.takeoffEffectsPrefab);
        _takeoffFX.transform.position = _dragonAnim.transform.position;

        AudioManager.instance.PlaySound("drgn_destroyer", 3, 1);
        _takeoff = new Task(_dragonAnim.PlayToCompletion("Takeoff"));
        while (_takeoff.Running) yield return null;
        Object.Destroy(_takeoffFX);

        bool flyLeftToRight;
        // A target at exactly x = 0 picks a direction at random, since Random.Range with ints
        // returns 0 or 1. Otherwise a target at x = 1.5 gives left-to-right and one at x = -1.5
        // gives right-to-left.
        if (_targetSpace.transform.position.x == 0)
        {
            flyLeftToRight = Random.Range(0, 2) == 0;
        }
        else
        {
            flyLeftToRight = (_targetSpace.transform.position.x > 0);
        }

        // A scale of (-1, 1, 1) mirrors both the dragon and the burn effect horizontally, so they
        // face the chosen direction.
        _dragonAnim.transform.localScale = flyLeftToRight ? Vector3.one : new Vector3(-1f, 1f, 1f);
        _destroyFX.transform.localScale = flyLeftToRight ? Vector3.one : new Vector3(-1f, 1f, 1f);
        _dragonAnim.transform.position = new Vector3(0f, _targetSpace.transform.position.y);

        _flyby = new Task(_dragonAnim.PlayToCompletion("Flyby"));

        _destroyFX.SetActive(true);
        // Passing false keeps the effect's local transform, so it takes up the target space's
        // frame.
        _destroyFX.transform.SetParent(_targetSpace.transform, false);
        _fx = new Task(_destroyFX.GetComponent<Animator>().PlayToCompletion("Burn"));

        AudioManager.instance.PlaySound("drgn_destroyer", 4, 1);

        // Only DestroyRoutine clears this flag, so the Burn animation must raise the "destroy"
        // event or the wait below never ends.
        _destroying = true;
        while (_flyby.Running || _destroying) yield return null;
        _dragonAnim.transform.position = new Vector3(_baseX, _baseY);
        _dragonAnim.transform.localScale = Vector3.one;
        _land = new Task(_dragonAnim.PlayToCompletion("Land"));
        while (_land.Running) yield return null;
        while (_fx.Running) yield return null;
        _destroyFX.SetActive(false);
        // The effect is left detached and inactive again, ready for the next run.
        _destroyFX.transform.SetParent(null, false);

        Complete();
    }
    IEnumerator DestroyRoutine()
    {
        // Breakable is checked before blocker, so on a space with both, only the breakable is
        // broken.
        if (_targetSpace.HasMechanic(MechanicType.Breakable))
        {
            Breakable breakable = _targetSpace.GetMechanic<Breakable>(MechanicType.Breakable);
            yield return breakable.Break();
        }
        else if (_targetSpace.HasMechanic(MechanicType.Blocker))
        {
            Blocker blocker = _targetSpace.GetMechanic<Blocker>(MechanicType.Blocker);
            yield return blocker.Break();
        }
        else
        {
            // On a plain space, whatever lies underneath is cleared before the item is hidden and
            // removed.
            _targetSpace.ClearUnderneath(false);
            if (_targetSpace.HasItem())
            {
                _targetSpace.item.Show(false);
                _targetSpace.item.RemoveFromSpace();
            }
        }

        if (onSpaceDestroyed != null)
            onSpaceDestroyed(this, new BoardRegionArgs(new List<BoardPosition>() { _targetSpace.pos }));

        _destroying = false;
    }

    /*============================================================================================
    EVENTS
    ============================================================================================*/
    void EventReceiver(Animator sender, AnimEventArgs e)
    {
        if(e.msg == "destroy")
        {
            new Task(DestroyRoutine());
        }
    }
}
