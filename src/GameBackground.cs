/*
 * Hosts the level background under a root transform, fades a darkening overlay in or out, and
 * starts the egg-hatch cutscene. HatchEgg slides the board and bottom HUD down and the top HUD up
 * while the egg sequence hatches. HatchedDragonFlyoff then forwards to the egg's flyoff. Unless
 * InitializeEgg has run, both only call back at once. Darken keeps up to two Task coroutines and
 * stops any that are running before starting new ones.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;

public class GameBackground : MonoBehaviour
{
	[SerializeField] private RectTransform _prefabRoot;
	[SerializeField] private GameObject _defaultBGPrefab;
	[SerializeField] private Image _darkenOverlay;
	[SerializeField] private GameObject _eggHatchSequencePrefab;

	private GameObject _instantiatedBackground;
	private EggHatchSequence _eggHatcher;

	private Task _darkenRoutine;
	private Task _darkenCompleteRoutine;

	public void Initialize( GameObject bgPrefab = null, string overrideBackground = null )
	{
		// An override name found in the asset lookup wins. Otherwise the passed prefab is used, or
		// the default prefab if none is passed.
		if( !string.IsNullOrEmpty( overrideBackground ) )
		{
			var levelbg = Main.instance.assetLookup.GetAsset( overrideBackground );

			if( levelbg != null )
			{
				_instantiatedBackground = Instantiate( levelbg as GameObject );
			}
		}

		if( _instantiatedBackground == null )
		{
			_instantiatedBackground = Instantiate( bgPrefab != null ? bgPrefab : _defaultBGPrefab );
		}

		// With worldPositionStays set to false, the background takes its local layout relative to
		// the root.
		_instantiatedBackground.GetComponent<RectTransform>().SetParent( _prefabRoot, false );
	}

	public void Darken( bool yes )
	{
		// stop routines in case we are currently animating
		if( _darkenRoutine != null && _darkenRoutine.Running ) _darkenRoutine.Stop();
		if( _darkenCompleteRoutine != null && _darkenCompleteRoutine.Running ) _darkenCompleteRoutine.Stop();

		if( yes )
		{
			_darkenOverlay.gameObject.SetActive( true );

			_darkenRoutine = new Task(
				Tweens.FadeOverTime(
					_darkenOverlay,
					GameplayConfig.instance.itemScoring.bigMatchBGDarkenAlpha,
					GameplayConfig.instance.itemScoring.bigMatchBGDarkenDuration ) );
		}
		else
		{
			_darkenRoutine = new Task(
				Tweens.FadeOverTime(
					_darkenOverlay,
					0.0f,
					GameplayConfig.instance.itemScoring.bigMatchBGDarkenDuration ) );

			// Fading out also deactivates the overlay once the fade Task stops running. Fading in
			// activates the overlay first so the fade is visible.
			_darkenCompleteRoutine = new Task( DarkenCompletionCheck( false ) );
		}
	}

	IEnumerator DarkenCompletionCheck( bool show )
	{
		while( _darkenRoutine.Running ) yield return null;
		_darkenOverlay.gameObject.SetActive( show );
	}

	public void InitializeEgg( Color nextWorldEggTint )
	{
		var eggSequence = Instantiate( _eggHatchSequencePrefab );
		eggSequence.transform.SetParent( _prefabRoot, false );

		_eggHatcher = eggSequence.GetComponentInChildren<EggHatchSequence>();
		_eggHatcher.eggTint = nextWorldEggTint;
	}

	public void HatchEgg(
		GameObject board,
		RectTransform[] bottomHUD,
		List<Transform> powerupDragons,
		RectTransform[] topHUD,
		World nextWorld,
		Action onComplete )
	{
		// Without an egg sequence, the callback runs at once and nothing slides.
		if( _eggHatcher == null )
		{
			onComplete();
			return;
		}

		StartCoroutine( BoardSlide( board ) );
		StartCoroutine( HUDSlideBottom( bottomHUD, powerupDragons ) );
		StartCoroutine( HUDSlideTop( topHUD ) );
		// onComplete is tied only to the hatch; the slides keep running on their own.
		StartCoroutine( _eggHatcher.Hatch( nextWorld, onComplete ) );
	}

	public void HatchedDragonFlyoff( Action onComplete )
	{
		if( _eggHatcher == null )
		{
			onComplete();
			return;
		}

		StartCoroutine( _eggHatcher.DragonFlyoff( onComplete ) );
	}

	IEnumerator BoardSlide( GameObject board )
	{
		// The board accelerates: it starts at 20 units/s and gains 50 units/s every second until
		// its viewport y is -1 or lower, one screen height below the bottom.
		float speed = 20.0f;
		float speedGain = 50.0f;

		while( Camera.main.WorldToViewportPoint( board.transform.position ).y > -1.0f )
		{
			board.transform.Translate( 0.0f, -Time.deltaTime * speed, 0.0f );

			speed += Time.deltaTime * speedGain;
			yield return null;
		}
	}

	IEnumerator HUDSlideBottom( RectTransform[] bottomHUD, List<Transform> powerupDragons )
	{
		while( true )
		{
			bool allOffScreen = true;

			for( int i = 0; i < bottomHUD.Length; ++i )
			{
				// Bottom items move at a constant 10 units/s. The loop ends on the first pass
				// where every item is at or below viewport y -1, which is immediately for empty
				// lists.
				if( Camera.main.WorldToViewportPoint( bottomHUD[i].position ).y > -1.0f )
				{
					bottomHUD[i].Translate( 0.0f, -Time.deltaTime * 10.0f, 0.0f );
					allOffScreen = false;
				}
			}

			for( int i = 0; i < powerupDragons.Count; ++i )
			{
				if( Camera.main.WorldToViewportPoint( powerupDragons[i].position ).y > -1.0f )
				{
					powerupDragons[i].Translate( 0.0f, -Time.deltaTime * 10.0f, 0.0f );
					allOffScreen = false;
				}
			}

			if( allOffScreen )
			{
				break;
			}

			yield return null;
		}
	}

	IEnumerator HUDSlideTop( RectTransform[] topHUD )
	{
		while( true )
		{
			bool allOffScreen = true;

			for( int i = 0; i < topHUD.Length; ++i )
			{
				// Top items rise until their viewport y reaches 2, one screen height above the top
				// edge.
				if( Camera.main.WorldToViewportPoint( topHUD[i].position ).y < 2.0f )
				{
					topHUD[i].Translate( 0.0f, Time.deltaTime * 10.0f, 0.0f );
					allOffScreen = false;
				}
			}

			if( allOffScreen )
			{
				break;
			}

			yield return null;
		}
	}
}
