/*
 * Builds and runs the standard roost dragon: a reskinned body, a separate face object that follows
 * a marker on the body, and four effect attachments. Initialize swaps in the bundle's animator
 * overrides and atlas for both body and face, and wires the face's animation events to
 * ReceiveAnimEvent. LateUpdate and every public call use objects Initialize creates, so it must
 * run first. Play drives body and face with the same state name and starts rainbow effects for
 * certain states. Face animation events in turn trigger the barf and takeoff effects.
 */
using Hatched;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class RoostDragon : MonoBehaviour {
	public AnimEventHandler animEventHandler {
		get { return _animEventHandler; }
	}

	public GameObject face {
		get { return _face; }
	}

	public Transform barfMarker {
		get { return _barfMarker; }
	}

	public GameObject fx {
		// Requires Initialize, which adds the GeneralRainbow entry; before that the dictionary
		// lookup throws.
		get { return _attachments[Attachment.GeneralRainbow].gameObject; }
	}

	// Common

	[SerializeField] private Animator _anim;
    [SerializeField] private AnimationReskin _reskin;
    [SerializeField] private Transform _faceMarker;
    [SerializeField] private SpriteAtlasAccessor _defaultAtlasAccessor;

    private AnimEventHandler _animEventHandler;

    // Face

    private GameObject _face;
    private Animator _faceAnim;
    private AnimationReskin _faceReskin;
	private GameObject _barf;
	private Transform _barfMarker;

    // Attachments

    private enum Attachment {
        GeneralRainbow,
        TakeoffDust,
        TakeoffRainbow,
        HatchTakeoffRainbow
    }

    /// <summary>
    /// Filled once in Initialize with one entry per Attachment value; Play, ReceiveAnimEvent and fx
    /// look entries up by key.
    /// </summary>
    private Dictionary<Attachment, AttachedGameObject> _attachments = new Dictionary<Attachment, AttachedGameObject>();

	public void Initialize(WorldBundle bundle, Transform container) {
        transform.SetParent(container, false);  

		// Body and face both map sprites from _defaultAtlasAccessor to the bundle's atlas, so the
		// same prefab is re-skinned per bundle.
		_anim.runtimeAnimatorController = bundle.roostDragonBodyAnimOverrides;
		_reskin.sourceAtlas = _defaultAtlasAccessor;
		_reskin.replacementAtlas = bundle.roostDragonAtlas;

		// Face
		_face = GameObject.Instantiate(Main.instance.assetLookup.GetAsset("RoostDragonFace") as GameObject);
        // The face is parented to this object's parent, so it is a sibling of the body rather than
        // its child; LateUpdate keeps it placed on _faceMarker.
        _face.transform.SetParent(transform.parent, false);
        _faceAnim = _face.GetComponent<Animator>();
        _faceAnim.runtimeAnimatorController = bundle.roostDragonFaceAnimOverrides;  
		_faceReskin = _face.GetComponent<AnimationReskin>();
        _faceReskin.sourceAtlas = _defaultAtlasAccessor;
        _faceReskin.replacementAtlas = bundle.roostDragonAtlas;
        _face.GetComponent<AnimatorOffset>().SyncWith(GetComponent<AnimatorOffset>());

        // The barf marker comes from the face hierarchy, so barf effects move with the face.
        _barfMarker = _face.FindChildRecursive("BarfMarker");

        // Event handling
        _animEventHandler = _face.GetComponent<AnimEventHandler>();
        // Animation events come from the face animator, not the body, so barf and takeoff effects
        // are timed by the face clips.
        _animEventHandler.onEventReceived += ReceiveAnimEvent;

        _face.SetActive(false);

        // Initialize attachments
        _attachments.Add(Attachment.GeneralRainbow, new AttachedGameObject(Main.instance.assetLookup.GetAsset("RoostDragon_FX") as GameObject, container, gameObject));
        _attachments.Add(Attachment.TakeoffDust, new AttachedGameObject(Main.instance.assetLookup.GetAsset("TakeoffDust") as GameObject, container, gameObject));
        _attachments.Add(Attachment.TakeoffRainbow, new AttachedGameObject(Main.instance.assetLookup.GetAsset("TakeoffRainbow") as GameObject, container, gameObject));
        _attachments.Add(Attachment.HatchTakeoffRainbow, new AttachedGameObject(Main.instance.assetLookup.GetAsset("EggHatch_Rainbow") as GameObject, container, gameObject));
    }

    void OnDestroy() {
        Destroy(_face);
        _attachments.Values.ForEach<AttachedGameObject>(x => x.Destroy());
    }

    /// <summary>
    /// Runs after the animation update each frame, so the face sits where the marker is in that
    /// same frame; only position is copied, not rotation or scale.
    /// </summary>
    void LateUpdate() {
        _face.transform.position = _faceMarker.transform.position;   
    }

    /// <summary>
    /// Messages other than these three are ignored.
    /// </summary>
    private void ReceiveAnimEvent(Animator sender, AnimEventArgs e) {
		if (e.msg == "barf") {
			Barf();
		}
		else if (e.msg == "dust_fx") {
			_attachments[Attachment.TakeoffDust].Play("Takeoff");
		}
		else if (e.msg == "rainbow_fx") {
			_attachments[Attachment.TakeoffRainbow].Play("Takeoff");
		}
    }

    /// <summary>
    /// Checks only layer 0 of the body animator; the face animator is not consulted.
    /// </summary>
    public bool IsPlaying(string animStateName) {
        return _anim.IsInState(animStateName, 0);
    }

	/// <summary>
	/// With a callback, the coroutine plays the face at once and waits for the body state to
	/// finish; without one, both animators simply switch to the state. Either way the attachment
	/// step below runs immediately, so effects start with the animation rather than after it.
	/// </summary>
	public void Play(string animStateName, System.Action onComplete = null) {
        if (onComplete != null) {
            StartCoroutine(PlayRoutine(animStateName, onComplete));
        }
        else {
            _faceAnim.Play(animStateName);
            _anim.Play(animStateName);
        }
			
		// Only these state names start the general rainbow, which plays the same state name; for
		// example Play("LevelWon_In") also plays "LevelWon_In" on the GeneralRainbow attachment.
		if (animStateName == "Roost_Land" || 
			animStateName == "LevelInfo_In" ||
            animStateName == "LevelInfo_Out" ||
            animStateName == "LevelWon_In" ||
            animStateName == "LevelWon_Out") {
            _attachments[Attachment.GeneralRainbow].Play(animStateName);
        }
        // Dragon entrance sequence is different
        else if (animStateName == "Hatch_Takeoff") {
            // The hatch rainbow uses its own state named with a _Roost suffix: "Hatch_Takeoff"
            // plays "Hatch_Takeoff_Roost".
            _attachments[Attachment.HatchTakeoffRainbow].Play(animStateName + "_Roost");
        }
    }  

    private IEnumerator PlayRoutine(string animStateName, System.Action onComplete = null) {
        _faceAnim.Play(animStateName);      
		// Completion is judged by the body animator alone; the length of the face state does not
		// delay onComplete.
		yield return StartCoroutine(_anim.PlayToCompletion(animStateName));

        if (onComplete != null) {
            onComplete();
        }
    }

    /// <summary>
    /// Only the body animator's speed changes; _faceAnim and the attachments are not touched.
    /// </summary>
    public void Pause() {
        _anim.speed = 0;
    }

    public void Resume() {
        _anim.speed = 1;
    }

    public void Show() {
        gameObject.SetActive(true);
        _face.SetActive(true);
    }

    public void Hide() {
        gameObject.SetActive(false);
        _face.SetActive(false);
    }

    /// <summary>
    /// Takes an object from the pool, attaches it to the barf marker, and inserts it right after
    /// the face in LayerManager's order so it draws relative to the face. When "Barf_Coins" on
    /// layer 0 finishes, the object is removed from the layer list, the face's layer is refreshed,
    /// and the object is deactivated.
    /// </summary>
    private void Barf() {
		_barf = GameObjectPooler.instance.GetObject("POOL_Barf");
        _barf.transform.SetParent(_barfMarker, false);
        LayerManager.instance.InsertAfter(_face, _barf, true);

		StartCoroutine(_barf.GetComponent<Animator>().PlayToCompletion("Barf_Coins", 0, delegate {
			LayerManager.instance.RemoveObject(_barf);
			LayerManager.instance.UpdateLayer(LayerManager.instance.GetLayerId(_face));
			_barf.SetActive(false);
		}));
    }
}
