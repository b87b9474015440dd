/*
 * Runs the egg-hatch cutscene for the next world's dragon. Hatch builds and hides the dragon and
 * puts it and the banner on a sorting layer. It then waits for the player's taps, cracks the egg,
 * reveals the dragon and calls back. DragonFlyoff waits for a click and plays the takeoff. Once
 * SequenceComplete is called, it removes the dragon's layers and destroys it. LateUpdate reapplies
 * the egg tint every frame and keeps the dragon on its marker.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class EggHatchSequence : MonoBehaviour
{
	public Color eggTint
	{
		get{ return _eggTint; }
		set{ _eggTint = value; }
	}

	[SerializeField] private Animator _mainAnim;
	[SerializeField] private Animator _rainbowAnim;

	[SerializeField] private AdditiveImage[] _eggPieces;
	[SerializeField] private Color _eggTint;
	[SerializeField] private int _tapsRequiredToHatch;

	[SerializeField] private GameObject _dragonMarker;
	[SerializeField] private Image _dragonNameText;

	[SerializeField, SortingLayer] private SortingLayerSetting _dragonLayer;
	[SerializeField] private GameObject _bannerContainer;

	[SerializeField] private Sprite[] _dragonNames;

	private bool _shouldFlyOff;
	private bool _shouldComplete;

	private WorldBundle _nextWorldBundle;
	private RoostCharacter _dragon;

	void OnDestroy()
	{
		// Handles destruction while the dragon from Hatch still exists. The face is registered
		// only for non-powerup dragons, so it is removed only for them.
		if( _dragon != null )
		{
			LayerManager.instance.RemoveObject( _dragon.body );
			if( !_dragon.isPowerupDragon )
			{
				LayerManager.instance.RemoveObject( _dragon.face );
			}
			Destroy( _dragon.gameObject );
		}
	}

	public IEnumerator Hatch( World nextWorld, Action onComplete )
	{
		AudioManager.instance.PlayMusic( "HatchStart" );

		// A null world falls back to the first world.
		if( nextWorld == null ) nextWorld = World.firstWorld;

		_nextWorldBundle = nextWorld.LoadWorldBundle();
		_eggTint = _nextWorldBundle.eggTint;
		// _dragonNames needs an entry for every campaign index that reaches this line.
		_dragonNameText.sprite = _dragonNames[ nextWorld.indexInCampaign ];

		_dragon = new GameObject().AddComponent<RoostCharacter>();
		_dragon.Initialize( _nextWorldBundle, _dragon.transform );
		// Powerup dragons are scaled 2x and other dragons 1.5x.
		_dragon.transform.localScale = Vector3.one * ( _dragon.isPowerupDragon ? 2.0f : 1.5f );
		_dragon.Hide();

		LayerManager.instance.AddObject( _dragon.body, _dragonLayer.id );
		if( !_dragon.isPowerupDragon )
		{
			LayerManager.instance.AddObject( _dragon.face, _dragonLayer.id );
		}
		LayerManager.instance.AddObject( _bannerContainer, _dragonLayer.id );
		LayerManager.instance.UpdateLayer( _dragonLayer.id );

		yield return _mainAnim.PlayToCompletion( "EggFocus" );

		_rainbowAnim.Play( "Pulse" );
		int eggTaps = 0;

		// Each tap before the last restarts EggBounce from time 0. With 3 taps required, for
		// example, taps 1 and 2 bounce and tap 3 leaves the loop.
		while( eggTaps < _tapsRequiredToHatch )
		{
			if( Input.GetMouseButtonDown(0) )
			{
				AudioManager.instance.PlaySound( "hatching_tap" );

				if( ++eggTaps == _tapsRequiredToHatch )
				{
					break;
				}

				_mainAnim.Play( "EggBounce", 0, 0.0f );
			}

			yield return null;
		}

		_rainbowAnim.Play( "Empty" );
		AudioManager.instance.Silence( 0.25f );

		AudioManager.instance.PlaySound( "hatching_dragon_reveal" );
		StartCoroutine( TimeHatchEndMusic() );

		yield return StartCoroutine( _mainAnim.PlayToCompletion( "EggCrack" ) );

		_dragon.Show();
		_dragon.Play( "Hatch" );

		// Waits until the main animator reaches its EggHatched state, then calls back.
		yield return new WaitWhile( () => !_mainAnim.GetCurrentAnimatorStateInfo(0).IsName( "EggHatched" ) );

		onComplete();
	}

	IEnumerator TimeHatchEndMusic()
	{
		yield return new WaitForSeconds( 0.685f );
		AudioManager.instance.PlayMusic( "HatchEnd" );
	}

	public IEnumerator DragonFlyoff( Action onComplete )
	{
		while( true )
		{
			// Yields before checking, so a click in the frame this coroutine starts is not
			// counted.
			yield return null;
			if( Input.GetMouseButtonDown( 0 ) )
			{
				break;
			}
		}

		AudioManager.instance.PlaySound( "hatching_dragon_away" );

		_mainAnim.Play( "EggFlyOff" );
		_dragon.Play( "Hatch_Takeoff" );

		// Blocks until SequenceComplete sets the flag.
		yield return new WaitWhile( () => !_shouldComplete );

		if( !_dragon.isPowerupDragon )
		{
			LayerManager.instance.RemoveObject( _dragon.face );
		}
		LayerManager.instance.RemoveObject( _dragon.body );

		Destroy( _dragon.gameObject );
		LayerManager.instance.RemoveObject( _bannerContainer );

		onComplete();
	}

	public void SequenceComplete()
	{
		_shouldComplete = true;
	}

	public void LateUpdate()
	{
		// LateUpdate runs after animation each frame, so the tint field wins over any colour set
		// on the pieces earlier in the frame.
		for( int i = 0; i < _eggPieces.Length; ++i )
		{
			_eggPieces[ i ].color = _eggTint;
		}

		// While the marker is active, the dragon is shown and pinned to the marker's position.
		if( _dragonMarker.activeSelf )
		{
			if( !_dragon.gameObject.activeSelf )
			{
				_dragon.Show();
			}

			_dragon.transform.position = _dragonMarker.transform.position;
		}
	}
}
