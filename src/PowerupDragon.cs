/*
 * Drives a powerup dragon's Animator and sounds. Selection toggles the "Selected" flag with
 * matching sound triggers, Sleep and Wake switch states, and UpdateUseCount sets the "Uses"
 * parameter that gates selection. Clicks go to the PowerupDisplay given to Initialize. A rainbow
 * hatch effect is attached in Start, played alongside "Hatch_Takeoff" and destroyed with the
 * dragon.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class PowerupDragon : MonoBehaviour, IPointerClickHandler
{
    [SerializeField]
    private Animator _anim = null;

    [SerializeField]
    private string _soundTriggerName = null;

    private PowerupDisplay _powerupDisplay = null;
    private AttachedGameObject _hatchRainbow = null;

    void Start()
    {
        _hatchRainbow = new AttachedGameObject(
            Main.instance.assetLookup.GetAsset("EggHatch_Rainbow") as GameObject,
            null, gameObject, null);
    }

    void OnDestroy()
    {
        _hatchRainbow.Destroy();
    }

    public void Initialize(PowerupDisplay display)
    {
        _powerupDisplay = display;
    }

    public void Deselect()
    {
        Select(false);
    }

    public void Select(bool yes)
    {
        // Selection is refused while "Uses" is 0, so a dragon with no uses left never shows as
        // selected; deselecting always goes through.
        if (yes && _anim.GetInteger("Uses") == 0)
        {
            return;
        }

        _anim.SetBool("Selected", yes);

        // An empty trigger name silences all of this dragon's sounds, the yawn included.
        if (string.IsNullOrEmpty(_soundTriggerName) == false)
        {
            if(yes)
            {
                AudioManager.instance.PlaySound(_soundTriggerName, (int)DragonSoundTrigger.Select, 1f);
            }
            else
            {
                AudioManager.instance.PlaySound(_soundTriggerName, (int)DragonSoundTrigger.Deselect, 1f);
            }
        }
    }

    public void Sleep(bool instantly)
    {
        _anim.Play(instantly ? "Sleeping" : "Sleep");
    }

    public void Wake(bool instantly)
    {
        _anim.Play(instantly ? "Idle" : "Wake");
    }

    public void UpdateUseCount(int amount)
    {
        _anim.SetInteger("Uses", amount);
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        if(_powerupDisplay != null)
        {
            _powerupDisplay.OnTap();
        }
    }

    public void YawnAnimEvent()
    {
        if(string.IsNullOrEmpty(_soundTriggerName) == false)
        {
            AudioManager.instance.PlaySound(_soundTriggerName, (int)DragonSoundTrigger.Yawn, 1f);
        }
    }
    
    public bool IsPlaying(string animStateName)
    {
        return _anim.IsInState(animStateName);
    }

    public void Play(string animStateName, Action onComplete = null)
    {
        // The animation runs in a coroutine started on this component, so it stops if this object
        // is disabled or destroyed.
        StartCoroutine(_anim.PlayToCompletion(animStateName, 0, onComplete));
        // Only the "Hatch_Takeoff" state also plays the rainbow effect, in its state named
        // "Hatch_Takeoff_Powerup".
        if(animStateName == "Hatch_Takeoff")
        {
            _hatchRainbow.Play(animStateName + "_Powerup");
        }
    }

    /// <summary>
    /// Speed 0 freezes the Animator in its current state, and Resume restores normal speed 1.
    /// </summary>
    public void Pause() { _anim.speed = 0f; }
    public void Resume() { _anim.speed = 1f; }
}
