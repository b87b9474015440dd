/*
 * Drives the HUD dragon and the rainbow and sun effects that react to a match combo. ComboPrep
 * stores the level that BillyEat, ComboBegin and ComboEnd branch on, and ComboEnd resets it. At
 * the top level, ComboEnd leaves the effects up. MaxSequenceBegin then raises the dragon above
 * other layers, flies it off and swoops it back behind a score banner. MaxSequenceEnd lands it
 * while the sun and rainbow retract. Animation events from the dragon toggle the ice breath, allow
 * skipping the banner and restore the dragon's layer order. Initialize must run first, because the
 * other methods use the dragon and animators it sets up.
 */
using UnityEngine;
using System;
using System.Collections;

public class ComboDisplay : MonoBehaviour
{
	public Transform particleTarget{ get { return _particleTarget; } }
	public RoostCharacter dragon{ get { return _dragon; } }
	/// <summary>
	/// True from the start of MaxSequenceBegin until one frame after that coroutine stops waiting
	/// for input.
	/// </summary>
	public bool isBlockingInput{ get; private set; }

	[SerializeField] private Transform _billyContainer;
	[SerializeField] private GameObject _billyIceBreath;
	[SerializeField] private FollowTransform _iceFollowsMouth;

	[SerializeField] private GameObject _rainbow;
	private Animator _rainbowAnim;

	[SerializeField] private GameObject _sun;
	private Animator _sunAnim;

	[SerializeField] private Transform _particleTarget;

	[Header("Max Combo Sequence")]
	[SerializeField, SortingLayer] private SortingLayerSetting _raisedBillyLayer;

	[SerializeField] private Animator _bannerAnim;
	[SerializeField] private TMPro.TextMeshProUGUI _bannerAmountText;
	[SerializeField] private float _initialShockwaveDuration;
	[SerializeField] private float _maxIdleDuration;

	/// <summary>
	/// -1 means no combo is prepared. ComboPrep sets this value and ComboEnd resets it.
	/// </summary>
	private int _currentComboLevel = -1;
	private bool _isAnticipatingBigMatch;
	private bool _overrideMult;

	private RoostCharacter _dragon;
	private GameObject _beforeDragonBody;
	/// <summary>
	/// Layer neighbours saved by MaxSequenceBegin, so the landing_layers event can reinsert the
	/// body and face after them.
	/// </summary>
	private GameObject _beforeDragonFace;

	/// <summary>
	/// Set by the allow_skip animation event and cleared once the swoop-in wait of MaxSequenceBegin
	/// ends.
	/// </summary>
	private bool _allowBannerSkip;


	public void Initialize()
	{
		_dragon = new GameObject().AddComponent<RoostCharacter>();
		_dragon.Initialize( World.firstWorld.LoadWorldBundle(), _billyContainer );
		_dragon.Play( "HUD_Idle" );
		_dragon.animEventHandler.onEventReceived += AnimEventReceived;
		// Keeps the ice breath object on the dragon's mouth marker.
		_iceFollowsMouth.following = _dragon.barfMarker;

		_rainbowAnim = _rainbow.GetComponent<Animator>();
		_sunAnim = _sun.GetComponent<Animator>();
	}

	void AnimEventReceived( Animator sender, AnimEventArgs e )
	{
		switch( e.msg )
		{
			case "ice_begin":
				_billyIceBreath.SetActive( true );
				break;
			case "ice_end":
				CancelIceBreath();
				break;
			case "allow_skip":
				_allowBannerSkip = true;
				break;
			case "landing_layers":
				LayerManager.instance.InsertAfter( _beforeDragonBody, _dragon.body );
				LayerManager.instance.InsertAfter( _beforeDragonFace, _dragon.face, true );
				break;
		}
	}

	public void BigMatchSelected( bool yes )
	{
		_isAnticipatingBigMatch = yes;
	}

	void CancelIceBreath()
	{
		_billyIceBreath.SetActive( false );
	}

	public void ComboPrep( int comboLevel, bool multiplierOverride = false )
	{
		_currentComboLevel = comboLevel;
		_overrideMult = multiplierOverride;
	}

	public void BillyEat()
	{
		// With maxComboLevel 4, for example: level 0 freezes, levels 1 and 2 eat, level 3 plays
		// the max eat, and levels above 3 match no branch.
		if( _currentComboLevel == 0 )
		{
			// The ice breath is switched off when the freeze clip completes, as well as by any
			// ice_end event.
			_dragon.Play( "HUD_Freeze", () => CancelIceBreath() );
		}
		else if( _currentComboLevel < GameplayConfig.instance.itemScoring.maxComboLevel - 1 )
		{
			_dragon.Play( "HUD_Eat" );
		}
		else if( _currentComboLevel == GameplayConfig.instance.itemScoring.maxComboLevel - 1 )
		{
			_dragon.Play( "HUD_Eat_Max" );
		}
	}

	public void ComboBegin()
	{
		if( _currentComboLevel == 0 )
		{
			// Level 0 shows both effects from scratch. Later levels only ripple the rainbow and
			// pick the sun clip by number, e.g. Start2 for level 2.
			_rainbow.SetActive( true );
			_rainbowAnim.Play( "In" );

			_sun.SetActive( true );
			_sunAnim.Play( "Start0" );
			AudioManager.instance.PlaySound( "lvl_combo_start" );
		}
		else if( _currentComboLevel < GameplayConfig.instance.itemScoring.maxComboLevel - 1 )
		{
			_rainbowAnim.Play( "Ripple" );
			_sunAnim.Play( "Start" + _currentComboLevel );
			AudioManager.instance.PlaySound( "lvl_combo_up" );
		}
		else if( _currentComboLevel == GameplayConfig.instance.itemScoring.maxComboLevel - 1 )
		{
			_rainbowAnim.Play( "Ripple" );
			_sunAnim.Play( "StartMax" );
			AudioManager.instance.PlaySound( "lvl_combo_max" );
		}
	}

	public void ComboEnd()
	{
		// Below the top level the effects retract here. At the top level they stay up so that
		// MaxSequenceEnd can retract them.
		if( _currentComboLevel < GameplayConfig.instance.itemScoring.maxComboLevel - 1 )
		{
			_dragon.Play( "HUD_Idle" );

			StartCoroutine( RetractRainbow() );
			StartCoroutine( RetractSun() );
			AudioManager.instance.PlaySound( "lvl_combo_finish" );
		}

		_currentComboLevel = -1;
	}

	IEnumerator RetractRainbow()
	{
		// The object is deactivated only after the Out clip has played through.
		yield return StartCoroutine( _rainbowAnim.PlayToCompletion( "Out" ) );
		_rainbow.SetActive( false );
	}

	IEnumerator RetractSun()
	{
		yield return StartCoroutine( _sunAnim.PlayToCompletion( "Retract" ) );
		_sun.SetActive( false );
	}

	public void HatchSequence()
	{
		_billyContainer.gameObject.SetActive( false );
	}

	public void FlyOffTop( Action onComplete )
	{
		_dragon.Play( "HUD_ComboEnd_Start", onComplete );
	}

	public IEnumerator MaxSequenceBegin( int totalComboScore )
	{
		isBlockingInput = true;

		yield return new WaitForSeconds( _initialShockwaveDuration );

		// Recorded before the dragon moves to the raised layer, so that landing_layers can put the
		// body and face back after these objects.
		_beforeDragonBody = LayerManager.instance.GetObjectBefore( _dragon.body );
		_beforeDragonFace = LayerManager.instance.GetObjectBefore( _dragon.face );
		LayerManager.instance.AddObject( _dragon.body, _raisedBillyLayer.id );
		LayerManager.instance.AddObject( _dragon.face, _raisedBillyLayer.id, true );

		bool skipped = false;
		// The chain is fly off, then swoop in, then idle; the idle is dropped if the banner was
		// skipped during the swoop.
		FlyOffTop( () =>
		{
			_dragon.Play( "HUD_ComboEnd_SwoopIn", () =>
			{
				if( !skipped )
				{
					_dragon.Play( "HUD_ComboEnd_Idle" );
				}
			});
		});

		// The banner opens only once the swoop-in clip has actually started playing.
		yield return new WaitUntil( () => _dragon.IsPlaying( "HUD_ComboEnd_SwoopIn" ) );

		_bannerAnim.enabled = true;
		_bannerAnim.Play( "Open" );

		_bannerAmountText.text = totalComboScore.ToString();

		// A mouse release counts only after the allow_skip event has fired, and it ends the wait
		// for the swoop.
		while( _dragon.IsPlaying( "HUD_ComboEnd_SwoopIn" ) )
		{
			if( _allowBannerSkip && Input.GetMouseButtonUp(0) )
			{
				skipped = true;
				break;
			}

			yield return null;
		}

		_allowBannerSkip = false;

		if( !skipped )
		{
			// Without a skip, an extra idle wait of up to _maxIdleDuration seconds follows, and a
			// mouse release ends it early.
			float timer = 0.0f;

			while( timer < _maxIdleDuration )
			{
				if( Input.GetMouseButtonUp(0) )
				{
					break;
				}

				timer += Time.deltaTime;
				yield return null;
			}
		}

		// One more frame keeps input blocked through the frame of the click that ended the wait.
		yield return null;
		isBlockingInput = false;
	}

	public IEnumerator MaxSequenceEnd()
	{
		// The sun and rainbow retract alongside the banner close rather than before it.
		StartCoroutine( RetractSun() );
		StartCoroutine( RetractRainbow() );

		yield return _bannerAnim.PlayToCompletion( "Close" );

		bool isAnimating = true;
		// Waits for the Land clip's completion callback before the banner animator is disabled.
		_dragon.Play( "HUD_ComboEnd_Land", () => isAnimating = false );

		yield return new WaitWhile( () => isAnimating == true );
		_bannerAnim.enabled = false;
	}
}
