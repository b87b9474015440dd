/*
 * Drives the UI for a timed repeater reward: a fill bar and countdown read from the world's
 * RepeaterState, a ready animation once the timer completes, and a burst of pooled reward icons
 * that fly toward the wallet when collected. Initialize must run first, because it binds the state
 * that LateUpdate reads every frame and registers it with TimeController; OnDestroy undoes that
 * registration. OnCollectPressed resets progress, spawns one icon per reward unit and starts
 * RewardCollectionRoutine, which credits one unit per arriving icon, saves, then raises
 * onCollectionComplete. Hide and Show share the _hidden flag that gates the timer animations.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using SoltaVex.Services.Mentor;

public class RoostRepeaterDisplay : MonoBehaviour
{
    public Action onReadyToCollect;
    public Action onCollect;
    public Action onCollectionComplete;
    
    /// <summary>
    /// Per-icon simulation values, kept in a list indexed in parallel with the rewards list.
    /// </summary>
    private class RewardState
    {
        public Vector3 velocity;
        public float gravity;
        public float time;
    }
    
    [SerializeField]
    private Image _rewardFill;
    [SerializeField]
    private Animator _timerAnim;
    [SerializeField]
    private TextMeshProUGUI _timerText;
    [SerializeField]
    private Vector3 _initialDirection = new Vector3(1.0f, 0.0f, 0.0f);
    [SerializeField]
    private float _initialSpeed = 10.0f;
    [SerializeField]
    private float _initialSpeedRandomess = 2.0f;
    [SerializeField]
    private float _speedFalloff = 0.95f;
    [SerializeField, Space]
    private float _initialGravityStrength = 5.0f;
    [SerializeField]
    private float _gravityFalloff = 0.95f;
    [SerializeField, Space]
    private float _acceleration = 1.0f;
    [SerializeField]
    private float _accelRampUpDuration = 1.0f;
    [SerializeField]
    private Animator _rewardReadyAnim;
    [SerializeField]
    private GameObject _qaButton;

    /// <summary>
    /// Icons start launching after _rewardFlowStartTime and are spread evenly until
    /// _rewardFlowEndTime, with each gap capped by _maxTimeBetweenRewards; _initialOffset is the
    /// local offset applied when an icon becomes active.
    /// </summary>
    [SerializeField, Header("Reward Effect"), Space]
    private float _rewardFlowStartTime;
    [SerializeField]
    private float _rewardFlowEndTime;
    [SerializeField]
    private float _maxTimeBetweenRewards;
    [SerializeField, Space]
    private Vector3 _initialOffset;
    
    private Transform _rewardSource;
    private World _world;
    private RepeaterState _state;
    private bool _hidden;

    public void Initialize(World world)
    {
        enabled = true;
        
        _world = world;
        _state = _world.worldState.repeaterState;
        TimeController.instance.RegisterPersistentObject(_state);
        UpdateTimerDisplay();
        _qaButton.SetActive(Debug.isDebugBuild);
    }

    private void OnDestroy()
    {
        TimeController.instance.UnregisterPersistentObject(_state);
    }

    public void SetCollectionSource(Transform marker)
    {
        _rewardSource = marker;
    }

    public void OnCollectPressed()
    {
        if (onCollect != null)
            onCollect();
        
        // Progress is reset and the countdown redrawn before the reward animation starts, so the
        // timer display restarts while the icons are still in flight.
        _state.InitializeProgress();
        UpdateTimerDisplay();
        
        StartCoroutine(_rewardReadyAnim.PlayToCompletion("Disappear", onComplete: () => _rewardReadyAnim.gameObject.SetActive(false)));
        
        List<GameObject> rewards = new List<GameObject>();
        
        // Creates one pooled object per currency unit; only its Icon child is animated, starting
        // hidden at the source's origin, and the parents are deactivated at the end of the
        // routine.
        for (int i = 0; i < _state.setting.amount; i++)
        {
            GameObject newReward = GameObjectPooler.instance.GetObject("POOL_BarfReward");
            newReward.transform.SetParent(_rewardSource, false);
            newReward.transform.localPosition = Vector3.zero;
            newReward.name = "BarfReward" + i;
            GameObject icon = newReward.transform.Find("Icon").gameObject;
            icon.transform.localPosition = Vector3.zero;
            icon.SetActive(false);
            rewards.Add(icon);
        }
        // Use Task util as there's no way to interupt Unity coroutines.
        new Task(RewardCollectionRoutine(rewards));
    }

    private IEnumerator RewardCollectionRoutine(List<GameObject> rewards)
    {
        // The target is a world-space position, so icon positions are compared against it in world
        // space.
        WalletDisplay targetWallet = GameObject.FindObjectOfType<WalletDisplay>();
        Vector3 target = targetWallet.premiumCollectionTarget.position; // World space

        Currency currency = Inventory.instance.GetCurrency(_state.setting.type);
        
        List<RewardState> states = new List<RewardState>(rewards.Count);
        for (int i = 0; i < rewards.Count; i++)
        {
            RewardState state = new RewardState();
            state.gravity = _initialGravityStrength;
            state.velocity = _initialDirection.normalized * (_initialSpeed + UnityEngine.Random.Range(-_initialSpeedRandomess, _initialSpeedRandomess));
            states.Add(state);
        }

        // Example: start 0.5 s and end 2.0 s with 10 icons gives 0.15 s gaps; 1000 icons would
        // give 0.0015 s, which is raised to the 0.01 floor.
        float timeBetweenRewards = (_rewardFlowEndTime - _rewardFlowStartTime) / rewards.Count;
        timeBetweenRewards = Mathf.Clamp(timeBetweenRewards, 0.01f, _maxTimeBetweenRewards);
        
        yield return new WaitForSeconds(_rewardFlowStartTime);
        
        int latestActiveReward = -1;
        bool allComplete = false;
        float activationProgress = 0.0f;
        
        while (!allComplete)
        {
            activationProgress += Time.deltaTime;
            // Several icons can be activated in one long frame, so launches keep pace with elapsed
            // time; once every icon is active the loop breaks and the leftover progress stays
            // unused.
            while (activationProgress > timeBetweenRewards)
            {
                if (latestActiveReward < rewards.Count - 1)
                {
                    latestActiveReward++;
                    rewards[latestActiveReward].SetActive(true);
                    rewards[latestActiveReward].transform.Translate(_initialOffset);
                    activationProgress -= timeBetweenRewards;
                }
                else
                    break;
            }
            
            // Expressing elapsed time as 60 fps frames keeps the per-frame falloffs independent of
            // frame rate: at 30 fps framesPassed is 2, so the velocity is multiplied by 0.95
            // squared, about 0.9025.
            float framesPassed = Time.deltaTime / (1.0f/60.0f); // Deltas should be based on 60 frames/sec.
            
            for (int i = 0; i <= latestActiveReward; i++)
            {
                GameObject reward = rewards[i];
                RewardState state = states[i];
                
                if(!reward.activeSelf)
                    continue;
                
                state.velocity *= Mathf.Pow(_speedFalloff, framesPassed); // Speed
                state.velocity += new Vector3(0.0f, -state.gravity * Time.deltaTime, 0.0f); // Gravity
                state.gravity *= Mathf.Pow(_gravityFalloff, framesPassed);
                state.time += Time.deltaTime;
                // Homing acceleration ramps linearly from zero to _acceleration over
                // _accelRampUpDuration seconds, so early motion is dominated by the launch
                // velocity and gravity.
                float accelFactor = (_acceleration * (Mathf.Clamp01(state.time/_accelRampUpDuration)));
                Vector3 accel = (target - reward.transform.position).normalized * (accelFactor * Time.deltaTime);

                // If the sprite is flipped, scale the acceleration so it still goes in its original direction
                if (reward.transform.lossyScale.x < 0f)
                {
                    accel.Scale(new Vector3(-1, 1, 1));
                }

                state.velocity += accel;
                
                // Apply movement.
                reward.transform.Translate(state.velocity * Time.deltaTime);
                
                // As soon as one reward element makes it to the end point, mark it as complete and award.
                if (reward.transform.position.y > target.y)
                {
                    // Arrival is judged only by rising above the target's y, so each icon credits
                    // one unit on the first frame it crosses that height and is then skipped by
                    // the activeSelf check.
                    currency.Adjust(1, false);
                    reward.SetActive(false);
                    
                    // Completion needs every icon to have been launched and none to remain active.
                    if (latestActiveReward == rewards.Count - 1 && !rewards.Any(x => x.activeSelf))
                    {
                        allComplete = true;
                    }
                }
            }
            yield return null;
        }

        for (int i = 0; i < rewards.Count; i++)
        {
            rewards[i].transform.parent.gameObject.SetActive(false);
        }
            
        // A single currency event records all rewards.Count units at once, and then inventory and
        // progress are written to persistent storage.
        CurrencyEvent ce = new CurrencyEvent();
        ce.AddCurrencyIn(_state.setting.type.ToString().ToLower(), rewards.Count, "repeater", _world.name, null, null, null, 0, 0, _state.setting.type.ToString());
        Mentor.Instance.SendEvent(ce);

        PersistentStore.instance.UpdateTrackedObject(Inventory.instance);
        PersistentStore.instance.UpdateTrackedObject(PlayerProgress.instance);
        PersistentStore.instance.WriteAll();

        // Waits one frame; while the display is hidden, the timer's appear animation is skipped,
        // but onCollectionComplete still fires.
        yield return null;
        if (!_hidden)
        {
            yield return _timerAnim.PlayToCompletion("Appear");
        }
        
        if (onCollectionComplete != null)
            onCollectionComplete();
    }
	
	public void OnQAPressed()
	{
	    // A debug-only shortcut that completes the timer only while left Control is held or three
	    // or more touches are down.
	    if (Debug.isDebugBuild)
	    {
    	    if (Input.GetKey(KeyCode.LeftControl) || Input.touchCount >= 3)
    	    {
    	        _state.Complete();
    	    }
	    }
	}
	
	private void LateUpdate()
	{
		// Runs every frame, so Initialize must have set _state before this component updates.
		_rewardFill.fillAmount = _state.progressPercentage;
		
		if (!_hidden && _state.isReadyToCollect)
		{
		    // Checking for the Idle state starts the Disappear transition once; while it plays the
		    // animator is no longer in Idle, so it is not restarted each frame.
		    if (_timerAnim.GetCurrentAnimatorStateInfo(0).IsName("Idle"))
		    {
    		    StartCoroutine(_timerAnim.PlayToCompletion("Disappear", onComplete: () => 
    		    {
                    if (onReadyToCollect != null)
                        onReadyToCollect();
            	    
            	    _rewardReadyAnim.gameObject.SetActive(true);
            	    _rewardReadyAnim.Play("Appear");
    		    }));
		    }
		}
	}

	public void Hide(bool skipTransitions = false)
	{
	    _hidden = true;
	    
	    // Acts only on an active timer: skipTransitions jumps straight to Hidden and deactivates
	    // it, otherwise deactivation waits for Disappear to finish.
	    if (_timerAnim.gameObject.activeSelf)
	    {
    	    if (skipTransitions)
    	    {
        	    _timerAnim.Play("Hidden");
        	    _timerAnim.gameObject.SetActive(false);
    	    }
    	    else
    	    {
        	    StartCoroutine(_timerAnim.PlayToCompletion("Disappear", onComplete: () => 
        	    {
            	    _timerAnim.gameObject.SetActive(false);
        	    }));
    	    }
	    }
	}
	
	public void Show(bool skipTransitions = false)
	{
	    _hidden = false;
	    _timerAnim.gameObject.SetActive(true);
	    _timerAnim.Play(skipTransitions ? "Idle" : "Appear");
	}
	
	/// <summary>
	/// The text is updated only while the timer object is active, and Hours wraps at 24, so 90000
	/// seconds shows as 01h 00m 00s.
	/// </summary>
	public void UpdateTimerDisplay()
	{
	    if (_timerAnim.gameObject.activeSelf)
	    {
	        TimeSpan t = TimeSpan.FromSeconds(_state.secondsRemaining);
	        _timerText.text = string.Format("{0:00}h {1:00}m {2:00}s", t.Hours, t.Minutes, t.Seconds);
	    }
	}
}
