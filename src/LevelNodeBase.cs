/*
 * Base for tappable level nodes. A tap plays a sound and raises onTap with the node's level. Node
 * feedback runs a state-update step and then, if the completed difficulty still differs from the
 * previous one, a star-gain step; isAnimating is true from ShowNodeFeedback until both end.
 * Subclasses supply the level, both feedback steps and the intro sequence.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;

public class LevelCompleteArgs : EventArgs
{
	public LevelCompleteArgs(Difficulty completed)
	{
		difficultyCompleted = completed;
	}
	
	public Difficulty difficultyCompleted {get; private set;}
}

public abstract class LevelNodeBase : MonoBehaviour, IPointerClickHandler
{
	[SerializeField] protected Animator _anim;
	
	[SerializeField] protected SpriteRenderer _base;
	[SerializeField] protected SpriteRenderer _baseOverlay;
	
	[SerializeField] protected StarDisplay[] _stars;
	
	protected bool _wereStarsGained;
	
	public event Action<Level> onTap;
	
	public abstract Level level {get;}
	
	protected Coroutine _feedbackRoutine;
	public bool isAnimating {get{return _feedbackRoutine != null;}}
	
	/// <summary>
	/// Expects at least three entries in _stars and initializes each with this node.
	/// </summary>
	protected void Initialize()
	{
		//Stars
		_stars[0].Initialize(this);
		_stars[1].Initialize(this);
		_stars[2].Initialize(this);
	}
	
	protected virtual void OnDestroy()
	{
		if (GameLauncher.isLaunching){return;}
	}
	
	/// <summary>
	/// After the optional delay the three stars appear staggered 0, 0.15 and 0.3 seconds apart.
	/// </summary>
	protected IEnumerator AnimateStarsAppearing(float delay = 0f)
	{
		if (delay != 0f){yield return new WaitForSeconds(delay);}
		
		_stars[0].Appear(0f);
		_stars[1].Appear(0.15f);
		_stars[2].Appear(0.3f);
	}
	
	
	#region Pointer Interactions
	public void OnPointerClick(PointerEventData eventData)
	{
		AudioManager.instance.PlaySound("ui_button_tap");
		if (onTap != null){onTap(level);}
	}
	#endregion
	
	
	
	#region Node Feedback
	public void ShowNodeFeedback(Action onComplete = null)
	{
		// Overwrites any earlier handle, so isAnimating tracks only the latest run.
		_feedbackRoutine = StartCoroutine(ShowNodeFeedbackCoroutine(onComplete));
	}
	
	private IEnumerator ShowNodeFeedbackCoroutine(Action onComplete = null)
	{
		//Update stars
		yield return StartCoroutine(ShowUpdateStateFeedbackCoroutine(onComplete));
		
		//Gain stars
		if (level.levelState.previousCompletedDifficulty != level.levelState.completedDifficulty)
		{
			yield return StartCoroutine(ShowGainStarFeedbackCoroutine(onComplete));
		}
		
		_feedbackRoutine = null;
	}
	
	protected abstract IEnumerator ShowUpdateStateFeedbackCoroutine(Action onComplete);
	protected abstract IEnumerator ShowGainStarFeedbackCoroutine(Action onComplete);
	#endregion
	
	
	#region Intro Sequence
	public abstract void IntroSequenceSetup();
	
	public abstract void IntroSequenceActivate(Action onComplete = null);
	#endregion
}
