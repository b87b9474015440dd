/*
 * Presents one world's roost: its dragon character, name banner, repeating-reward display,
 * tooltip, new-world highlight and cloud path. RoostScroller calls Initialize, sets the roost's
 * mirrored scale, then calls PostInitialize, which depends on that scale. Taps on the dragon
 * toggle the tooltip or collect a ready reward. The play button either picks a dialog from the
 * bundle access states or takes off to the world, and the landing methods replay the dragon's
 * arrival. During takeoff and landing the screen dim is turned off and NativeBlocker is pushed,
 * and both are restored when the sequence ends.
 */
using System;
using System.Collections;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class RoostView : MonoBehaviour
{
    /// <summary>
    /// Raised when an interaction should close every roost's tooltip; the scroller then hides all
    /// of them.
    /// </summary>
    public Action onTooltipClosingInteraction;
    /// <summary>
    /// Raised with this roost just before its tooltip opens, so the scroller can hide the others.
    /// </summary>
    public Action<RoostView> onTooltipOpened;

    [SerializeField] [Header("Dragon")] private Transform _dragonContainer = null;
    [SerializeField] private float _roostDragonScaling = 0.9f;
    [SerializeField] private Vector3 _powerupDragonOffset = new Vector3(-0.2f, 0.075f, 0);
    [SerializeField] [Header("UI")] private GameObject _ui = null;
    [SerializeField] [Space] private Animator _bannerAnim = null;
    [SerializeField] private TextMeshProUGUI _dragonName = null;
    [SerializeField] private TextMeshProUGUI _rewardName = null;
    [SerializeField] [Space] private GameObject _repeaterContainer = null;
    [SerializeField] private RoostRepeaterDisplay _repeaterDisplay = null;
    [SerializeField] [Space] private RoostDragonTooltip _tooltipR = null;
    [SerializeField] private RoostDragonTooltip _tooltipL = null;
    [SerializeField] private float _flippedOffset = 0.267f;
    [SerializeField] [Header("Misc")] private Animator _cloudPathAnim = null;
    [SerializeField] private Animator _newWorldHighlightAnim = null;
    
    private World _world;
    private RoostScroller _scroller;
    private RoostCharacter _dragon;

    /// <summary>
    /// Either _tooltipL or _tooltipR, chosen in PostInitialize by which side the roost is on.
    /// </summary>
    private RoostDragonTooltip _tooltip;
    private Animator _tooltipAnim;

    /// <summary>
    /// Set while a reward is waiting, so a dragon tap collects it instead of toggling the tooltip.
    /// </summary>
    private bool _isReadyToCollect;
    /// <summary>
    /// True from the start of a collection until the repeater reports completion; takeoff waits on
    /// it.
    /// </summary>
    private bool _isCollecting;
    /// <summary>
    /// Non-null while the tooltip's Disappear animation runs, so a second hide is not started.
    /// </summary>
    private Coroutine _tooltipHideRoutine;
    
    public GameObject ui { get { return _ui; } }
    public RoostRepeaterDisplay repeaterDisplay { get { return _repeaterDisplay; } }
    public RoostCharacter dragon { get { return _dragon; } }

    /// <summary>
    /// True when the world is playable and is the last entry of the player's accessible worlds.
    /// </summary>
    private bool _isLastRoost { get { return _world.isPlayable && Enumerable.Last(PlayerProgress.instance.accessibleWorlds) == _world; } }

    //--------------------------------------------------------------------------------

    public void Initialize(World world, RoostScroller scroller)
    {
        _world = world;
        _scroller = scroller;

        // Instantiate and orient dragon
        _dragon = new GameObject().AddComponent<RoostCharacter>();
        // The dragon gets its own new GameObject and is set up inside _dragonContainer.
        _dragon.Initialize(world.LoadWorldBundle(), _dragonContainer);
        _dragon.Play(RoostCharacter.animIdle);
        // Powerup dragons are moved by _powerupDragonOffset instead of being scaled.
        if (_dragon.isPowerupDragon)
            _dragon.transform.Translate(_powerupDragonOffset);
        else
            // can't scale powerup dragon, it'll mess up the animation.
            _dragon.transform.localScale *= _roostDragonScaling;

        // Populate initial information
        _dragonName.text = world.LoadWorldBundle().roostDragonName;
    }

    /// <summary>
    /// Must run after the scroller sets the roost's x scale, because the flip test reads the UI's
    /// lossy scale.
    /// </summary>
    public void PostInitialize()
    {
        
        // Flip tooltip if placed on opposite side of screen
        bool isFlipped = _ui.transform.lossyScale.x < 0;
        _tooltip = isFlipped ? _tooltipL : _tooltipR;
        _tooltipAnim = _tooltip.GetComponent<Animator>();
        if (isFlipped)
        {
            // Negating the UI's local x scale cancels the parent mirror so the UI reads normally,
            // and _flippedOffset then shifts it sideways.
            _ui.transform.localScale = new Vector3(-_ui.transform.localScale.x, _ui.transform.localScale.y, 1.0f);
            _ui.GetComponent<RectTransform>().anchoredPosition += new Vector2(_flippedOffset, 0);
        }


        // Setup new world highlight
        _newWorldHighlightAnim.gameObject.SetActive(_isLastRoost && _world.isPlayable);
        
        // Initialize repeating rewards
        _rewardName.text = _world.repeaterSetting.overrideRewardText;
        // A valid repeater type shows the repeater. The override reward text set above is replaced
        // by the type's display text only when it is empty.
        if (_world.repeaterSetting.type.IsValid())
        {
            _repeaterContainer.SetActive(true);
            _repeaterDisplay.Initialize(_world);

            // Show repeater, but don't animate the transition
            _repeaterDisplay.Show(true);
            
            // The repeater's events drive the dragon: ready shows the barf-ready pose, collect
            // plays the barf, and completion clears _isCollecting.
            _repeaterDisplay.onReadyToCollect += ReadyToBarf;
            _repeaterDisplay.onCollect += CollectFromBarf;
            _repeaterDisplay.onCollectionComplete += CollectionComplete;

            _repeaterDisplay.SetCollectionSource(_dragon.barfMarker);

            if (string.IsNullOrEmpty(_world.repeaterSetting.overrideRewardText))
                _rewardName.text = _world.repeaterSetting.type.ToRepeaterDisplayText();
            // Tooltip text priority is the override text first, then the repeater description.
            if (!string.IsNullOrEmpty(_world.repeaterSetting.overrideTooltipText))
                _tooltip.InitializeText(_world.repeaterSetting.overrideTooltipText);
            else
                _tooltip.InitializeRepeater(_world.repeaterSetting);
        }
        else
        {
            _repeaterContainer.SetActive(false);
            // Without a repeater, the tooltip stays uninitialized unless there is override text or
            // a powerup dragon, and taps then only bounce the dragon.
            if (!string.IsNullOrEmpty(_world.repeaterSetting.overrideTooltipText))
                _tooltip.InitializeText(_world.repeaterSetting.overrideTooltipText);
            else if (_dragon.isPowerupDragon)
                _tooltip.InitializePowerup(_dragon.powerupType);
        }
        
        // Setup for path into the cave
        if (_world == World.firstWorld)
            _cloudPathAnim.gameObject.SetActive(false);
        else
            _cloudPathAnim.Play("Idle");
    }

    //--------------------------------------------------------------------------------

    private void ReadyToBarf()
    {
        // Show barfing ready dragon
        _dragon.Play(RoostCharacter.animBarfReady);

        // Taps now collect, so the tooltip is hidden.
        _isReadyToCollect = true;
        HideTooltip();
    }

    /// <summary>
    /// Starts the barf animation and asks the scroller to close all tooltips.
    /// </summary>
    private void CollectFromBarf()
    {
        _isReadyToCollect = false;
        _isCollecting = true;
        _dragon.Play(RoostCharacter.animBarf); // on complete dragon will be idle
        
        if (onTooltipClosingInteraction != null)
            onTooltipClosingInteraction();

    }

    private void CollectionComplete()
    {
        _isCollecting = false;
    }
    
    public void HideTooltip()
    {
        // Returns when the tooltip is uninitialized, already hidden or already hiding. The
        // callback deactivates it and clears the routine at the end of Disappear.
        if (!_tooltip.isInitialized || !_tooltip.gameObject.activeSelf || _tooltipHideRoutine != null)
            return;

        _tooltipHideRoutine = StartCoroutine(_tooltipAnim.PlayToCompletion("Disappear", 0, () =>
        {
            _tooltip.gameObject.SetActive(false);
            _tooltipHideRoutine = null;
        }));
    }

    /// <summary>
    /// Taps resolve in order: with no tooltip, the dragon bounces and tooltips close; a ready
    /// reward is collected; a hidden tooltip opens with Appear; an open tooltip in its Idle state
    /// is hidden. Taps during Appear or Disappear do nothing. The bounce is skipped while the barf
    /// animation plays so the barf is not cut off.
    /// </summary>
    public void OnDragonPressed()
    {
        if (_tooltip.isInitialized)
        {
            if (!_isReadyToCollect)
            {

                if (!_tooltip.gameObject.activeSelf)
                {
                    if (onTooltipOpened != null)
                        onTooltipOpened(this);

                    _tooltip.gameObject.SetActive(true);
                    _tooltipAnim.Play("Appear");
                    if (!_dragon.IsPlaying(RoostCharacter.animBarf))
                        _dragon.Play(RoostCharacter.animIdleBounce);
                }
                else if (_tooltipAnim.IsInState("Idle"))
                {
                    if (!_dragon.IsPlaying(RoostCharacter.animBarf))
                        _dragon.Play(RoostCharacter.animIdleBounce);
                    HideTooltip();
                    
                    if (onTooltipClosingInteraction != null)
                        onTooltipClosingInteraction();
                }
            }
            else
            {
                _repeaterDisplay.OnCollectPressed();
            }
        }
        else
        {
            _dragon.Play(RoostCharacter.animIdleBounce);
            
            if (onTooltipClosingInteraction != null)
                onTooltipClosingInteraction();
        }
    }

    public void OnPlayPressed()
    {
        // Treats the press as a tap only if the scroller moved less than 0.05 of the screen
        // height, so releasing a drag over the button does not start play.
        if (Mathf.Abs(_scroller.scrollMagnitude) < 0.05f)
        {
            AudioManager.instance.PlaySound("ui_button_tap");
            HideTooltip();
            
            if (onTooltipClosingInteraction != null)
                onTooltipClosingInteraction();
        
            BundleAccessRequiredAction worldAction = ContentManager.instance.GetRequiredActionForBundle(_world.bundleName);
            // With no next world, its action counts as WaitForUpdate, so the last world ends in
            // the coming-soon dialog unless an earlier branch applies.
            BundleAccessRequiredAction nextWorldAction = _world.nextWorld != null ? ContentManager.instance.GetRequiredActionForBundle(_world.nextWorld.bundleName) : BundleAccessRequiredAction.WaitForUpdate;

            // Branches are checked in order. Needing to come online for either bundle wins, then
            // baked content for this world, then waiting for an update for either. Takeoff happens
            // only when both bundles need no action or a download and the world is playable; other
            // combinations show nothing.
            if ((worldAction == BundleAccessRequiredAction.ComeOnline || nextWorldAction == BundleAccessRequiredAction.ComeOnline)) //Come online
            {
                SimpleDialog dialog = DialogManager.ShowDialog<SimpleDialog>();
                dialog.SetMessage(SystemLocalizationSettings.main.worldNeedsOnline);
                dialog.AddOption(SystemLocalizationSettings.main.okButton);
            }
            else if (worldAction == BundleAccessRequiredAction.DownloadBakedContent) //Restart
            {
                if (_world.isPlayable)
                {
                    SimpleDialog dialog = DialogManager.ShowDialog<SimpleDialog>();
                    dialog.SetMessage(SystemLocalizationSettings.main.worldNeedsRestart);
                    dialog.AddOption(SystemLocalizationSettings.main.restartButton, () => { Main.instance.ReloadGame(HatchedScene.None); });
                    dialog.AddOption(SystemLocalizationSettings.main.cancelButton);
                }
                else
                {
                    SimpleDialog dialog = DialogManager.ShowDialog<SimpleDialog>();
                    dialog.SetMessage(SystemLocalizationSettings.main.worldComingSoon);
                    dialog.AddOption(SystemLocalizationSettings.main.okButton);
                }
            }
            else if (worldAction == BundleAccessRequiredAction.WaitForUpdate || nextWorldAction == BundleAccessRequiredAction.WaitForUpdate) //Come back later
            {
                SimpleDialog dialog = DialogManager.ShowDialog<SimpleDialog>();
                dialog.SetMessage(SystemLocalizationSettings.main.worldComingSoon);
                dialog.AddOption(SystemLocalizationSettings.main.okButton);
            }
            else if (worldAction == BundleAccessRequiredAction.None || worldAction == BundleAccessRequiredAction.Download)
            {
                if (nextWorldAction == BundleAccessRequiredAction.None || nextWorldAction == BundleAccessRequiredAction.Download)
                {
                    if (!_world.isPlayable)
                    {
                        SimpleDialog dialog = DialogManager.ShowDialog<SimpleDialog>();
                        dialog.SetMessage(SystemLocalizationSettings.main.worldComingSoon);
                        dialog.AddOption(SystemLocalizationSettings.main.okButton);
                    }
                    else
                    {
                        Takeoff(() => { Main.instance.GoToWorldScreen(_world); });
                    }
                }
            }
        }
    }

    public void Takeoff(Action onComplete)
    {
         StartCoroutine(TakeoffCoroutine(onComplete));
    }

    /// <summary>
    /// Blocks input and disables dimming first, then collects any pending reward and hides the
    /// repeater. It waits for the collection to finish before playing the highlight and takeoff
    /// animations.
    /// </summary>
    private IEnumerator TakeoffCoroutine(Action onComplete)
    {
        DialogManager.modalDimScreen = false;
        NativeBlocker.Push();

        HideTooltip();
        
        if (_isReadyToCollect)
        {
            _repeaterDisplay.OnCollectPressed();
        }
        _repeaterDisplay.Hide(false);
        
        // Takeoff waits here until CollectionComplete clears _isCollecting.
        yield return new WaitUntil(() => (!_isCollecting));

        if (_newWorldHighlightAnim.gameObject.activeSelf) 
            yield return _newWorldHighlightAnim.PlayToCompletion("Disappear");

        // After takeoff the dragon is deactivated, and the blocker push and dim change from the
        // start are undone before onComplete runs; onComplete must not be null.
        _dragon.Play(RoostCharacter.animTakeoff, () =>
        {
            _dragon.gameObject.SetActive(false);
            NativeBlocker.Pop();
            DialogManager.modalDimScreen = true;

            onComplete();
        });
    }

    /// <summary>
    /// Pushes NativeBlocker and disables dimming; FinishLandSequence undoes both after DragonLand,
    /// so each call needs a matching DragonLand. An unlock sequence hides the banner, cloud path
    /// and UI so DragonLand can reveal them; otherwise the UI stays and the banner rests in Idle.
    /// The repeater is hidden in both cases.
    /// </summary>
    public void PrepForDragonLand(bool unlockSequence)
    {
        DialogManager.modalDimScreen = false;
        NativeBlocker.Push();

        _dragon.Play(RoostCharacter.animHidden);
        _dragon.Hide();

        if (unlockSequence)
        {
            _newWorldHighlightAnim.gameObject.SetActive(false);
            _bannerAnim.gameObject.SetActive(false);
            _cloudPathAnim.gameObject.SetActive(false);
            _ui.SetActive(false);
            _repeaterDisplay.Hide(true);
        }
        else
        {
            _newWorldHighlightAnim.gameObject.SetActive(false);
            _ui.SetActive(true);
            _bannerAnim.Play("Idle");
            _repeaterDisplay.Hide(true);
        }
    }
    
    public void DragonLand(bool unlockSequence)
    {
        _dragon.Show();
        // After the landing animation, an unlock shows the UI, the highlight for a playable world,
        // the banner's Appear, then the cloud path's Appear for worlds other than the first, and
        // finishes only after the last animation. A repeat landing shows the highlight only for
        // the last roost and finishes at once.
        _dragon.Play(RoostCharacter.animLand, () =>
        {
            if (unlockSequence)
            {
                _ui.SetActive(true);
                
                _newWorldHighlightAnim.gameObject.SetActive(_world.isPlayable);
                if (_newWorldHighlightAnim.gameObject.activeSelf)
                    _newWorldHighlightAnim.Play("Appear");
            
                _bannerAnim.gameObject.SetActive(true);
                StartCoroutine(_bannerAnim.PlayToCompletion("Appear", 0, () =>
                {
                    // Handle first world differently because it has a banner that appears on top of its roost
                    if (_world == World.firstWorld)
                    {
                        FinishLandSequence(true);
                    }
                    else
                    {
                        _cloudPathAnim.gameObject.SetActive(true);
                        StartCoroutine(_cloudPathAnim.PlayToCompletion("Appear", 0, () =>
                        {
                            FinishLandSequence(true);
                        }));
                    }
                }));
            }
            else
            {
                _newWorldHighlightAnim.gameObject.SetActive(_isLastRoost && _world.isPlayable);
                if (_newWorldHighlightAnim.gameObject.activeSelf)
                    _newWorldHighlightAnim.Play("Appear");
                
                FinishLandSequence(false);
            }
        });
    }

    /// <summary>
    /// Shows the repeater animated. On unlock its progress is started fresh; otherwise a reward
    /// that is already waiting puts the dragon in its ready pose. Input and dimming are then
    /// restored, matching PrepForDragonLand.
    /// </summary>
    private void FinishLandSequence(bool unlockSequence)
    {
        if (_world.repeaterSetting.type.IsValid())
        {
            if (unlockSequence)
            {
                _repeaterDisplay.Show(false);
                _world.worldState.repeaterState.InitializeProgress();
            }
            else
            {
                _repeaterDisplay.Show(false);
                if (_world.worldState.repeaterState.isReadyToCollect)
                {
                    ReadyToBarf();
                }
            }
        }

        NativeBlocker.Pop();
        DialogManager.modalDimScreen = true;
    }
}
