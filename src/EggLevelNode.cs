/*
 * Drives an egg-shaped world node whose look follows a state computed from three break-at levels,
 * the world's remaining star need and the completion of its own level. Initialize reads the break
 * nodes from a parent EggBreakProgression and tints the egg from the next world's bundle. It then
 * idles in the state stored from earlier completions. ShowNodeFeedback from the base class later
 * steps the animation up to the current state and fills any newly earned stars. The intro hides
 * the node, then shows it and plays the EggLand clip with a landing sound.
 */
using Hatched;
using System;
using System.Collections;
using TMPro;
using UnityEngine;

public class EggLevelNode : LevelNodeBase
{
	[Serializable]
	private class AnimationSet
	{
		public string idle;
		public string progress;
	}
	
	/// <summary>
	/// One idle and one progress animation name per node state, indexed by the state's integer
	/// value.
	/// </summary>
	[SerializeField] private AnimationSet[] _animationSets;
	
	[SerializeField] private Canvas _darkBGCanvas;
	
	[SerializeField] private TextMeshPro _levelNumberText;
	[SerializeField] private TextMeshPro _starCountText;
	
	[SerializeField] private SpriteRenderer _egg;
	
	public EventHandler<EggLevelNode, EventArgs> onEggLanded;
	
	private LevelNode[] _breakAtNodes;
	/// <summary>
	/// The node's level is the world's egg level, not one set on this node.
	/// </summary>
	public override Level level {get{return _world.eggLevelInfo.level;}}
	
	private World _world;
	
	private WorldBundle _nextWorldBundle;
	
	private bool _countChanged;
	
	private EggLevelNodeState _previousState;
	private EggLevelNodeState _completedState;
	
	/// <summary>
	/// Checks the three break levels in order and returns the first stage still incomplete; Egg3
	/// also holds while the world still needs stars. With previousDifficulty true it reads the
	/// stored earlier completions, so the two results bracket what the feedback must animate.
	/// Example: break levels 0, 1 and 2 done but starsNeeded 3 gives Egg3.
	/// </summary>
	private EggLevelNodeState GetNodeStateForDifficulty(bool previousDifficulty)
	{
		Func<Level, Difficulty> forLevel =
			delegate(Level lvl)
			{
				return previousDifficulty ? lvl.levelState.previousCompletedDifficulty : lvl.levelState.completedDifficulty;
			};
		
		//Egg 1
		if (forLevel(_breakAtNodes[0].level) == Difficulty.None){return EggLevelNodeState.Egg1;}
		
		//Egg 2
		if (forLevel(_breakAtNodes[1].level) == Difficulty.None){return EggLevelNodeState.Egg2;}
		
		//Egg 3
		if (forLevel(_breakAtNodes[2].level) == Difficulty.None ||
			_world.worldState.starsNeeded > 0)
		{
			return EggLevelNodeState.Egg3;
		}
		
		//Unlocked
		if (forLevel(this.level) == Difficulty.None){return EggLevelNodeState.Unlocked;}
		
		//Hatched
		if (forLevel(this.level) < Difficulty.Hard){return EggLevelNodeState.Hatched;}
		
		//Perfected
		return EggLevelNodeState.Perfected;
	}
	
	public void Initialize(World world, Camera worldCamera, bool countChanged)
	{
		//Level Number
		_levelNumberText.text = (world.levels.Count + 1).ZeroPad(2);
		
		// Requires an EggBreakProgression on a parent with at least three entries, since the state
		// checks read indexes 0 to 2.
		_breakAtNodes = GetComponentInParent<EggBreakProgression>().breakNodes;
		
		_world = world;
		if (_world.nextWorld != null)
		{
			// The tint only changes when a next world exists; otherwise the egg keeps its
			// serialized color.
			_nextWorldBundle = _world.nextWorld.LoadWorldBundle();
			_egg.color = _nextWorldBundle.eggTint;
		}
		
		_darkBGCanvas.worldCamera = worldCamera;
		
		//INitialize
		Initialize();
		
		// Previous and completed states are kept apart so the feedback coroutine can animate from
		// one to the other.
		_previousState = GetNodeStateForDifficulty(true);
		_completedState = GetNodeStateForDifficulty(false);
		
		// Idles in the earlier state; the advance to the completed state is shown later by the
		// feedback coroutine.
		PlayIdle(_previousState != _completedState ? _previousState : _completedState);
		UpdateStarCount();
		// Read at the end of the state feedback to decide whether the UpdateCount clip plays on
		// layer 1.
		_countChanged = countChanged;
	}
	
	public override void IntroSequenceSetup()
	{
		gameObject.SetActive(false);
	}
	
	public override void IntroSequenceActivate(Action onComplete = null)
	{
		gameObject.SetActive(true);
		StartCoroutine(IntroSequenceRoutine(onComplete));
	}
	
	private IEnumerator IntroSequenceRoutine(Action onComplete)
	{
		AudioManager.instance.PlaySound("world_egg_crashdown", -1, 1f);
		
		// Waits for the EggLand clip on layer 0 before reporting completion.
		yield return StartCoroutine(_anim.PlayToCompletion("EggLand", 0));
		
		if (onComplete != null){onComplete();}
	}
	
	//Called by animation event with no args, so no override for ambiguity
	public void IntroSequenceLandingShake()
	{
		// Raised with null args; listeners get this node as sender.
		onEggLanded(this, null);
	}
	
	private void PlayIdle(EggLevelNodeState nodeState)
	{
		// Stars stay hidden while the level was previously locked or the node is still an egg.
		// Otherwise all three show, and those up to the previous completed difficulty fill without
		// animation, leaving newer ones for the gain-star step.
		_anim.Play(_animationSets[(int)nodeState].idle, 0);
		
		//Hides stars
		if (level.levelState.wasPreviouslyLocked || nodeState < EggLevelNodeState.Unlocked)
		{
			for (int i = 0; i <= (int)Difficulty.Hard; i++)
			{
				_stars[i].gameObject.SetActive(false);
			}
		}
		else
		{
			//Show all as wins, but dull the non-completed ones
			
			//Show all
			for (int i = 0; i <= (int)Difficulty.Hard; i++)
			{
				_stars[i].gameObject.SetActive(true);
			}
			
			//Fill the completed ones...
			for (int i = 0; i <= (int)level.levelState.previousCompletedDifficulty; i++)
			{
				_stars[i].Fill(false);
			}
		}
	}
	
	protected override IEnumerator ShowUpdateStateFeedbackCoroutine(Action onComplete)
	{
		EggLevelNodeState incrementingState = _previousState;
		EggLevelNodeState completedState = GetNodeStateForDifficulty(false);
		
		// Each pass plays the progress clip of the current state, then steps it by one, so every
		// stage in between is shown until the completed state is reached; with equal states
		// nothing plays.
		while (completedState > incrementingState)
		{
			//Play progress animation
			if (incrementingState == EggLevelNodeState.Unlocked)
			{
				// Leaving Unlocked plays the unlock sound; earlier stages and Hatched play the
				// breaking sound.
				AudioManager.instance.PlaySound("world_egg_unlocked");
			}
			else if (incrementingState <= EggLevelNodeState.Hatched)
			{
				AudioManager.instance.PlaySound("world_egg_breaking");
			}
			yield return StartCoroutine(_anim.PlayToCompletion(_animationSets[(int)incrementingState].progress, 0));
			
			//Show stars
			if (incrementingState == EggLevelNodeState.Egg3)
			{
				// Started without waiting, so the stars pop in while the next progress clip plays.
				StartCoroutine(AnimateStarsAppearing());
			}
			
			incrementingState += 1;
		}
		
		PlayIdle(completedState);
		
		if (_countChanged){StartCoroutine(_anim.PlayToCompletion("UpdateCount", 1));}
		
		// A star gain that follows calls onComplete itself.
		if (onComplete != null && level.levelState.previousCompletedDifficulty == level.levelState.completedDifficulty){onComplete();}
	}
	
	protected override IEnumerator ShowGainStarFeedbackCoroutine(Action onComplete)
	{
		// Animates only newly earned stars: those above the previous completed difficulty, up to
		// the current one.
		var levelState = level.levelState;
		
		//Fill next stars
		for (int i = (int)levelState.previousCompletedDifficulty + 1; i <= (int)level.levelState.completedDifficulty; i++)
		{
			_stars[i].Fill(true);
		}
		
		// Without this, the base class would run the gain step again on the next feedback, since
		// it checks whether previous and completed differ.
		level.levelState.UpdatePreviousState();
		
		if (onComplete != null){onComplete();}
		
		// Completes without waiting on anything.
		yield break;
	}
	
	public void UpdateStarCount()
	{
		// Shows the world's remaining star need only while the node is at an egg stage; from
		// Unlocked on the text is empty.
		_starCountText.text = GetNodeStateForDifficulty(false) <= EggLevelNodeState.Egg3 ? _world.worldState.starsNeeded.ToString() : string.Empty;
	}
}
