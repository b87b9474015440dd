/*
 * Builds a vertical stack of roost views, one per accessible world of the chosen campaign, and
 * scrolls them with touch drags. Start creates the roosts, registers them and the background egg
 * dragon with sorting layers, and creates reward pools; OnDestroy undoes each of these. The scroll
 * position _scroll is measured in roosts. A drag changes it, UpdateRoosts turns it into positions
 * every frame with elastic flex past the ends, and on release a coroutine snaps it to the nearest
 * whole roost. Landings run by calling PrepDragonLandings and then DragonLandings, both of which
 * rely on roost index matching world index.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class RoostScroller : MonoBehaviour
{
    /// <summary>
    /// Sentinel stored in _scrollTouchID while no finger owns the scroll.
    /// </summary>
    private const int kInvalidTouchID = -2;

    [SerializeField] private CampaignType _campaignType;
    [SerializeField] [SortingLayer] private SortingLayerSetting _bgEggLayer = null;
    [SortingLayer] [SerializeField] private SortingLayerSetting _roostLayer = null;

    [Header("Prefab References")]
    [SerializeField] private Transform _bgContainer = null;
    [SerializeField] private GameObject _bgEgg = null;
    [SerializeField] private DragonInEgg _bgEggDragon = null;
    [SerializeField] private Transform _fgContainer = null;
    [SerializeField] private GameObject _roostPrefab = null;
    [SerializeField] private GameObject _barfPrefab = null;
    [SerializeField] private GameObject _barfRewardPrefab = null;

    [Header("Roost Positioning")]
    [SerializeField] private float _verticalSpacing;
    [SerializeField] private float _horizontalSpacing;

    [Header("Flex Scroll Past Limits")]
    [SerializeField] private float _flexRange = 2.0f;
    [SerializeField] private AnimationCurve _flexCurve = AnimationCurve.Linear(0, 0, 1, 1);
    [SerializeField] private float _flexParallax = 0.5f;

    /// <summary>
    /// Scroll position in roost units. At rest it is a whole number from 0 to roost count minus 2,
    /// or -1 when there is a single roost.
    /// </summary>
    private float _scroll;
    /// <summary>
    /// Converts world-space drag distance into roost units. Start sets it to 1 / _verticalSpacing,
    /// so dragging by one spacing moves the scroll by one roost.
    /// </summary>
    private float _scrollSpeed;
    
    private List<RoostView> _roosts;
    private Vector3 _initialFGPosition;

    /// <summary>
    /// Unscaled seconds accumulated toward the next once-per-second timer refresh.
    /// </summary>
    private float _timerUpdateProgress;

    private GameObjectPooler.Pool _barfPool;
    private GameObjectPooler.Pool _barfRewardPool;

    // Variables for tracking Android touch scrolls
    private int _scrollTouchID = kInvalidTouchID;
    private Vector3 _scrollStart;
    private Vector3 _scrollLast;
    private Coroutine _slideCoroutine;

    public Campaign campaign { get { return Campaign.GetCampaign(_campaignType); } }

    /// <summary>
    /// Vertical drag distance in viewport units, where 1 is the screen height. DragEnd resets
    /// _scrollLast to _scrollStart, so this reads 0 between drags; RoostView uses it to tell a tap
    /// from a drag.
    /// </summary>
    public float scrollMagnitude { get { return Camera.main.WorldToViewportPoint(_scrollLast).y - Camera.main.WorldToViewportPoint(_scrollStart).y; } }

    //--------------------------------------------------------------------------------

    private void Start()
    {
        // Returning here leaves _roosts null, which Update checks for, and OnDestroy skips its
        // teardown under the same condition.
        if (GameLauncher.isLaunching)
        {
            return;
        }

        // Prepare scrolling
        _scrollSpeed = 1.0f / _verticalSpacing;
        _initialFGPosition = _fgContainer.transform.localPosition;

        InitializeRoosts();

        // Subscribe to credits queue
        PlayerProgress.instance.onCreditsQueued += ShowCreditsDialog;

        _barfPool = GameObjectPooler.instance.CreatePool("POOL_Barf", _barfPrefab, 5);
        _barfRewardPool = GameObjectPooler.instance.CreatePool("POOL_BarfReward", _barfRewardPrefab, 25);
    }

    private void OnDestroy()
    {
        if (GameLauncher.isLaunching)
        {
            return;
        }

        PlayerProgress.instance.onCreditsQueued -= ShowCreditsDialog;

        GameObjectPooler.instance.DestroyPool(_barfPool);
        GameObjectPooler.instance.DestroyPool(_barfRewardPool);

        LayerManager.instance.ClearLayer(_bgEggLayer.id);
        LayerManager.instance.ClearLayer(_roostLayer.id);
    }

    /// <summary>
    /// Handler for queued credits; it only passes null to ConsumeCredits.
    /// </summary>
    private void ShowCreditsDialog()
    {
        PlayerProgress.instance.ConsumeCredits(null);
    }

    /// <summary>
    /// Creates roosts for the leading run of accessible worlds, so _roosts[i] always belongs to
    /// campaign.worlds[i]. The first inaccessible world ends the loop and instead decides whether
    /// the background egg shows that world's dragon.
    /// </summary>
    private void InitializeRoosts()
    {
        // Spawn and initialize Roosts
        _roosts = new List<RoostView>();
        foreach (World world in campaign.worlds)
        {
            // Stop at locked worlds
            if (!world.worldState.isAccessible)
            {
                // Show egg dragon of next world if available and locked world
                if (world.previousWorld.isPlayable 
                    && (world.isBundleLoaded || ContentManager.instance.GetRequiredActionForBundle(world.bundleName) == BundleAccessRequiredAction.None))
                {
                    // Shown only when the previous world is playable and this world's bundle is
                    // loaded or needs no action; in every other case Initialize(null) is called.
                    _bgEggDragon.Initialize(world.LoadWorldBundle());
                    LayerManager.instance.AddObject(_bgEggDragon.dragon.body, _bgEggLayer.id);
                    if (!_bgEggDragon.dragon.isPowerupDragon)
                        LayerManager.instance.AddObject(_bgEggDragon.dragon.face, _bgEggLayer.id);
                }
                else
                    _bgEggDragon.Initialize(null);
                break;
            }

            // Instantiate and initialize roost view
            GameObject roostO = Instantiate(_roostPrefab);
            roostO.transform.SetParent(transform, false);
            // Each new roost becomes the first sibling, so later worlds come earlier in the
            // hierarchy order.
            roostO.transform.SetAsFirstSibling();
            
            RoostView roost = roostO.GetComponent<RoostView>();
            roost.Initialize(world, this);

            // The scroller listens to every roost so that opening one tooltip, or a closing
            // interaction, hides the tooltips of the others.
            roost.onTooltipClosingInteraction += CloseAllTooltips;
            roost.onTooltipOpened += OnTooltipOpened;

            _roosts.Add(roost);
        }

        // Add roost objects to layer
        for (int ii = _roosts.Count - 1; ii >= 0; ii--)
        {
            // Registration runs from the last roost to the first, the reverse of spawn order. The
            // dragon face is skipped for powerup dragons, as it is for the egg dragon.
            LayerManager.instance.AddObject(_roosts[ii].gameObject, _roostLayer.id);
            LayerManager.instance.AddObject(_roosts[ii].dragon.body, _roostLayer.id);
            if (!_roosts[ii].dragon.isPowerupDragon)
                LayerManager.instance.AddObject(_roosts[ii].dragon.face, _roostLayer.id);
            LayerManager.instance.AddObject(_roosts[ii].ui, _roostLayer.id);
        }

        // Update layers
        LayerManager.instance.UpdateLayer(_bgEggLayer.id);
        LayerManager.instance.UpdateLayer(_roostLayer.id);

        // Update roosts' horizontal placement
        for (int ii = 0; ii < _roosts.Count; ++ii)
        {
            // Even indices keep normal scale and odd indices are mirrored, alternating roosts left
            // and right. PostInitialize runs after this because RoostView reads its mirrored lossy
            // scale there.
            _roosts[ii].transform.localScale = new Vector3(ii % 2 == 0 ? 1 : -1, 1, 1);
            _roosts[ii].PostInitialize();
        }

        // The left/right alignment is based on the sibling index, ensure it is counted correctly
        if ((_roosts.Count - 1) % 2 == 1)
        {
            // The roost count is even exactly when the last roost has an odd index and is
            // mirrored, so the background and egg are mirrored too; for example, 4 roosts give (4
            // - 1) % 2 == 1.
            _bgContainer.localScale = new Vector3(-_bgContainer.localScale.x, _bgContainer.localScale.y, 1f);
            _bgEgg.transform.localScale = new Vector3(-_bgEgg.transform.localScale.x, _bgEgg.transform.localScale.y, 1f);
        }

        // Starts the view at the last roost's resting position: 5 roosts give _scroll = 3, and a
        // single roost gives -1.
        _scroll = _roosts.Count == 1 ? -1 : _roosts.Count - 1 - 1;
        UpdateRoosts();
    }

    /// <summary>
    /// Hides the dragon of every accessible world that has not landed yet, plus the one of
    /// fromWorld, so that DragonLandings can animate them in. It must run first and selects the
    /// same roosts, so every NativeBlocker push in PrepForDragonLand is matched by a pop when that
    /// landing finishes.
    /// </summary>
    public void PrepDragonLandings(World fromWorld = null)
    {
        for (int ii = 0; ii < campaign.worlds.Count; ++ii)
        {
            World world = campaign.worlds[ii];
            if (!world.worldState.isAccessible)
            {
                break;
            }

            if (!world.worldState.hasDragonLanded)
            {
                _roosts[ii].PrepForDragonLand(true);
            }
            else
            {
                if (world == fromWorld)
                {
                    _roosts[ii].PrepForDragonLand(false);
                }
            }
        }
    }

    public void DragonLandings(World fromWorld = null)
    {
        // Most recently shown powerup dialog; later unlocks are chained behind it so they appear
        // one at a time.
        PowerupUnlockDialog previousUnlockDialog = null;
        bool hasUnlockedNewWorlds = false;

        for (int ii = 0; ii < campaign.worlds.Count; ++ii)
        {
            World world = campaign.worlds[ii];
            if (!world.worldState.isAccessible)
            {
                break;
            }

            if (!world.worldState.hasDragonLanded)
            {
                RoostView roost = _roosts[ii];
                roost.DragonLand(true);
                // Marks the landing in the world state so the next visit treats this roost as
                // already landed.
                world.worldState.DragonLanded();

                hasUnlockedNewWorlds = true;

                if (roost.dragon.isPowerupDragon)
                {
                    if (previousUnlockDialog == null)
                    {
                        previousUnlockDialog = DialogManager.ShowDialog<PowerupUnlockDialog>();
                        previousUnlockDialog.Initialize(roost.dragon.powerupType);
                    }
                    else
                    {
                        // Each further powerup dialog is created hidden and revealed only when the
                        // previous one closes. Because roost is declared inside the loop, each
                        // closure keeps its own dragon's powerup type.
                        PowerupUnlockDialog newUnlockDialog = DialogManager.ShowDialog<PowerupUnlockDialog>();
                        newUnlockDialog.gameObject.SetActive(false);

                        previousUnlockDialog.onClose += () =>
                        {
                            newUnlockDialog.gameObject.SetActive(true);
                            newUnlockDialog.Initialize(roost.dragon.powerupType);
                        };

                        previousUnlockDialog = newUnlockDialog;
                    }
                }
            }
            else
            {
                if (world == fromWorld)
                {
                    RoostView roost = _roosts[ii];
                    roost.DragonLand(false);
                }
            }
        }

        // Progress is saved only when at least one world landed for the first time.
        if (hasUnlockedNewWorlds)
        {
            PersistentStore.instance.UpdateTrackedObject(PlayerProgress.instance); // needed to track existing worlds
            PersistentStore.instance.WriteAll();
        }
    }

    private void Update()
    {
        // _roosts stays null when Start returned early during launch.
        if (_roosts == null)
            return;

        UpdateRoosts();
    
    }
    
    /// <summary>
    /// Maps _scroll to the displayed position t, used for the roosts and foreground, and to back,
    /// used for the background. Inside the range both equal _scroll. Past an end, the overshoot is
    /// divided by _flexRange and passed through _flexCurve, so dragging further gives diminishing
    /// movement. Example with 4 roosts, _flexRange 2, a linear curve and _flexParallax 0.5: _scroll
    /// 3.5 overshoots by 1.5, giving progress 0.75, so t = 2.75 and back = 2.375.
    /// </summary>
    private void UpdateRoosts()
    {
        float t = _scroll;
        float back = t;
        // Apply sinusoid easing to scrolling progress
        if (_roosts.Count == 1)
        {
            if (_scroll < -1) // pushing past for when there is only one roost
            {
                // Progress uses half of _flexRange and the curve output is halved, so the curve
                // runs twice as fast at half the height. back follows t without parallax.
                float flexed = -_scroll - 1;
                float flexProgress = flexed / (_flexRange * 0.5f);
                
                t = (-1) - _flexCurve.Evaluate(flexProgress) * 0.5f;
                back = t;
            }
            else if (_scroll > -1) // pulling past for when there is only one roost
            {
                float flexed = _scroll + 1;
                float flexProgress = flexed / _flexRange;
                
                t = (-1) + _flexCurve.Evaluate(flexProgress);
                back = (-1) + _flexCurve.Evaluate(flexProgress) * _flexParallax;
            }
        }
        else if (_scroll < 0) // pulling past
        {
            float flexed = -_scroll;
            float flexProgress = flexed / _flexRange;
        
            t = -_flexCurve.Evaluate(flexProgress);
            back = t;
        }
        else if (_scroll > _roosts.Count - 2) // pushing past
        {
            float flexed = _scroll - (_roosts.Count - 2);
            float flexProgress = flexed / _flexRange;

            t = (_roosts.Count - 2) + _flexCurve.Evaluate(flexProgress);
            back = (_roosts.Count - 2) + _flexCurve.Evaluate(flexProgress) * _flexParallax;
        }

        // Update and position Roosts and their dragons
        for (int ii = 0; ii < _roosts.Count; ++ii)
        {
            // Roost ii sits (ii - t) spacings above the scroller, so the roost at index t is
            // centered. Even indices shift left and odd ones right by half _horizontalSpacing, and
            // z = -ii gives each later roost a smaller z.
            _roosts[ii].transform.position = EvaluateCenterPosition(ii - t) + new Vector3((ii % 2 == 0 ? -1 : 1) * _horizontalSpacing / 2, 0, -ii);
        }

        // The background is placed from back, so past an end it moves by only _flexParallax of the
        // foreground's flex.
        _bgContainer.localPosition = EvaluateCenterPosition(_roosts.Count - back);
        _fgContainer.localPosition = _initialFGPosition + EvaluateCenterPosition(-t + 1);
    }

    /// <summary>
    /// Subtracting Vector3.down moves up, so the result lies t * _verticalSpacing above this
    /// transform; for example, t = 2 gives two spacings up.
    /// </summary>
    private Vector3 EvaluateCenterPosition(float t)
    {
        return transform.position - Vector3.down * (t * _verticalSpacing);
    }

    public RoostView GetRoost(int index)
    {
        return _roosts[index];
    }

    /// <summary>
    /// Returns the roost of the last accessible world.
    /// </summary>
    public RoostView GetLatestRoost()
    {
        return _roosts[_roosts.Count - 1];
    }

    //--------------------------------------------------------------------------------

    private void OnDrawGizmos()
    {
        // Draw an arrow for each placed roost
        for (float ii = 0; ii < 10; ++ii)
        {
            // Draws ten guide lines at whole-roost heights 0 to 9 so spacing can be checked in the
            // editor.
            DrawGizmoLine(ii);
        }
    }

    private void DrawGizmoLine(float t)
    {
        Vector3 center = EvaluateCenterPosition(t);
        Vector3 direction = Vector3.right * _horizontalSpacing / 2;

        Gizmos.DrawLine(center - direction, center + direction);
    }

    /// <summary>
    /// Starts a drag for touchID unless another finger already owns the scroll, and stops any
    /// running snap so the finger takes over from the current _scroll. If the raycast hits nothing
    /// at all, the drag still begins.
    /// </summary>
    private void DragBegin(int touchID, Vector2 touchPos)
    {
        // return early if the first hit of raycastresults is not a roost
        List<RaycastResult> raycastResults = EventSystem.current.GetObjectsUnderneath(touchID, touchPos);
        // The drag is ignored unless the first object under the touch has a RoostView.
        if (raycastResults.Count > 0 && raycastResults[0].gameObject.GetComponent<RoostView>() == null)
        {
            return;
        }
        
        if (_scrollTouchID != kInvalidTouchID)
            return;
        
        if (_slideCoroutine != null)
        {
            StopCoroutine(_slideCoroutine);
            _slideCoroutine = null;
        }

        // Positions are taken in world space so their deltas can be scaled by _scrollSpeed.
        _scrollStart = Camera.main.ScreenToWorldPoint(touchPos);
        _scrollLast = _scrollStart;
        _scrollTouchID = touchID;
    }

    private void DragUpdate(int touchID, Vector2 touchPos)
    {
        if (touchID != _scrollTouchID)
            return;

        Vector3 scrollNow = Camera.main.ScreenToWorldPoint(touchPos);
        
        // Moving the finger up lowers _scroll, which raises every roost since each sits (ii - t)
        // spacings up, so the roosts follow the finger.
        _scroll -= (scrollNow - _scrollLast).y * _scrollSpeed;
        
        _scrollLast = scrollNow;
    }

    private void DragEnd(int touchID, Vector2 touchPos)
    {
        if (touchID != _scrollTouchID)
            return;

        SnapToClosestEgg();
        // Resetting _scrollLast to _scrollStart makes scrollMagnitude read 0 until the next drag
        // begins.
        _scrollLast = _scrollStart;

        // Allow this Roost to take control of the scrolling
        if (_scrollTouchID == touchID)
            _scrollTouchID = kInvalidTouchID;
    }

    /// <summary>
    /// A new snap replaces any snap already running.
    /// </summary>
    private void SnapToClosestEgg()
    {
        if (_slideCoroutine != null)
            StopCoroutine(_slideCoroutine);

        _slideCoroutine = StartCoroutine(SnapCoroutine());
    }

    private IEnumerator SnapCoroutine()
    {
        // Smoothly slide current position of scroller to the closest "roostable" position
        float start = _scroll;
        // The target is _scroll rounded and clamped to the resting range, or -1 for one roost.
        // With 4 roosts, _scroll 3.6 gives end 2 and _scroll -0.3 gives end 0.
        float end = _roosts.Count == 1 ? -1 : Mathf.Clamp(Mathf.Round(_scroll), 0, _roosts.Count - 2);

        // Slides over 0.2 seconds of Time.deltaTime. The loop stops once t reaches 1 without
        // assigning at that point, so the final assignment places _scroll exactly on end.
        float time = 0.2f;
        float t = 0;
        while (t < 1)
        {
            _scroll = Mathf.Lerp(start, end, t);

            yield return new WaitForEndOfFrame();

            t += Time.deltaTime / time;
        }

        _scroll = end;
    }

    //--------------------------------------------------------------------------------

    private void LateUpdate()
    {
        // Support Android using touch
        foreach (Touch touch in Input.touches)
        {
            // Each touch is routed by phase; only the finger that began the drag can move or end
            // it.
            if (touch.phase == TouchPhase.Began)
                DragBegin(touch.fingerId, touch.position);
            else if (touch.phase == TouchPhase.Moved)
                DragUpdate(touch.fingerId, touch.position);
            else if (touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled)
                DragEnd(touch.fingerId, touch.position);
        }

        // Update roost timers every second
        _timerUpdateProgress += Time.unscaledDeltaTime;
        // Resetting to zero instead of subtracting a second drops the leftover time, so refreshes
        // come at least one second apart. Unscaled time keeps them running when the time scale
        // changes.
        if (_timerUpdateProgress >= 1.0f)
        {
            _timerUpdateProgress = 0.0f;
            UpdateRoostTimers();
        }
    }

    private void CloseAllTooltips()
    {
        for (int ii = 0; ii < _roosts.Count; ++ii)
        {
            _roosts[ii].HideTooltip();
        }
    }

    /// <summary>
    /// Keeps the tooltip of source and hides every other roost's tooltip, so only source's stays
    /// open.
    /// </summary>
    private void OnTooltipOpened(RoostView source)
    {
        for (int ii = 0; ii < _roosts.Count; ++ii)
        {
            if (_roosts[ii] == source)
                continue;

            _roosts[ii].HideTooltip();
        }
    }

    /// <summary>
    /// Only roosts whose repeater display component is enabled refresh their timer text.
    /// </summary>
    private void UpdateRoostTimers()
    {
        for (int ii = 0; ii < _roosts.Count; ++ii)
        {
            if (_roosts[ii].repeaterDisplay.enabled)
                _roosts[ii].repeaterDisplay.UpdateTimerDisplay();
        }
    }
}
