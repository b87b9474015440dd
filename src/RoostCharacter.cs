/*
 * Wraps one of two dragon visuals behind a single interface: either a powerup dragon prefab or a
 * RoostDragon body built from the world bundle. Initialize picks the variant from
 * bundle.powerupDragon and records the choice in _isPowerupDragon. The other members branch on
 * that flag and forward to _powerupDragon/_powerupDragonObject or to _roostDragon. Initialize must
 * run before any other call, because until then the reference for the chosen branch is null.
 * Members that have no powerup-dragon counterpart return null for that variant.
 */
using UnityEngine;

public class RoostCharacter : MonoBehaviour {
	public const string animIdle = "Idle";
	public const string animIdleBounce = "IdleBounce";
	public const string animBarfReady = "BarfReady";
	public const string animBarf = "Barf";
	public const string animTakeoff = "Takeoff";
	public const string animLand = "Landing";
	public const string animHidden = "Hidden";

	/// <summary>
	/// Null when this wraps a powerup dragon, because _roostDragon is never created on that path.
	/// </summary>
	public AnimEventHandler animEventHandler {
		get { return _roostDragon != null ? _roostDragon.animEventHandler : null; }
	}

	public bool isPowerupDragon {         
        get { return _isPowerupDragon; }
    }

	public int orderInLayer {
		get;
		set;
	}

	/// <summary>
	/// Null for powerup dragons; for the roost dragon this is the marker found inside its face
	/// object.
	/// </summary>
	public Transform barfMarker {
		get { return _isPowerupDragon ? null : _roostDragon.barfMarker; }
	}

	public PowerupType powerupType {
		get { return _powerupType; }
	}

	/// <summary>
	/// For a powerup dragon, body and face both return the one instantiated prefab.
	/// </summary>
	public GameObject body {
		get { return _isPowerupDragon ? _powerupDragonObject : _roostDragon.gameObject; }
	}

	public GameObject face {
		get { return _isPowerupDragon ? _powerupDragonObject : _roostDragon.face; }
	}

	public GameObject fx {
		get { return _isPowerupDragon ? null : _roostDragon.fx; }
	}

    /// <summary>
    /// Serialized, but Initialize overwrites it, so the inspector value does not decide which
    /// variant is built.
    /// </summary>
    [SerializeField] private bool _isPowerupDragon;

    private GameObject _powerupDragonObject;
    private PowerupDragon _powerupDragon;
    private PowerupType _powerupType;
    private RoostDragon _roostDragon;

    public void Initialize(WorldBundle bundle, Transform container) {        
		name = "RoostCharacter";
        transform.SetParent(container, false);

        // Initialize the roost dragon
        if (bundle.powerupDragon != PowerupType.Error) {
            _isPowerupDragon = true;
			_powerupType = bundle.powerupDragon;

			switch (bundle.powerupDragon) {
            	case PowerupType.Destroy: _powerupDragonObject = GameObject.Instantiate(Main.instance.assetLookup.GetAsset("DestroyerDragon") as GameObject); break;
            	case PowerupType.Swap: _powerupDragonObject = GameObject.Instantiate(Main.instance.assetLookup.GetAsset("SwapperDragon") as GameObject); break;
            	case PowerupType.Upgrade: _powerupDragonObject = GameObject.Instantiate(Main.instance.assetLookup.GetAsset("UpgraderDragon") as GameObject); break;
            	default: Debug.LogError("RoostDragon does not know how to handle powerup dragon type: " + bundle.powerupDragon); break;
            }

            _powerupDragonObject.transform.SetParent(transform, false); 
            // Flipped types are mirrored horizontally by negating the local x scale while keeping
            // y and z.
            if (bundle.powerupDragon.IsFlipped()) {
                _powerupDragonObject.transform.localScale = new Vector3(-_powerupDragonObject.transform.localScale.x, _powerupDragonObject.transform.localScale.y, _powerupDragonObject.transform.localScale.z);
            }

            _powerupDragon = _powerupDragonObject.GetComponent<PowerupDragon>();
            _powerupDragon.UpdateUseCount(1);
        }
        else {
            _isPowerupDragon = false;      

			_roostDragon = GameObject.Instantiate(Main.instance.assetLookup.GetAsset("RoostDragonBody") as GameObject).GetComponent<RoostDragon>();
            // The RoostDragon parents itself under this transform and builds its face and effect
            // attachments. Initialize leaves the face inactive, and Show activates both body and
            // face.
            _roostDragon.Initialize(bundle, transform);      
			_roostDragon.Show();
        }
    }

    /// <summary>
    /// Destroys whichever visual Initialize created, choosing the branch by the same flag.
    /// </summary>
    private void OnDestroy() {
		if (_isPowerupDragon) {
			Destroy(_powerupDragonObject);
		}
		else {
			Destroy(_roostDragon.gameObject);
		}
    }
		
	public void Show() {
		if (_isPowerupDragon) {
			_powerupDragonObject.SetActive(true);
		}
		else {
			_roostDragon.Show();
		}
	}

	public void Hide() {
		if (_isPowerupDragon) {
			_powerupDragonObject.SetActive(false);
		}
		else {
			_roostDragon.Hide();
		}
	}

    public void Play(string animStateName, System.Action onComplete = null) {     
        if (_isPowerupDragon) {
            // Powerup dragon animators name these two states with a Roost_ prefix, so "Takeoff"
            // becomes "Roost_Takeoff" and "Landing" becomes "Roost_Landing". Other names pass
            // through unchanged, and the roost dragon always gets the name as given.
            if (animStateName == "Takeoff" || animStateName == "Landing") {
                animStateName = "Roost_" + animStateName;
            }

            _powerupDragon.Play(animStateName, onComplete);
        }
        else {     
            _roostDragon.Play(animStateName, onComplete);
        }
    }

    public void Pause() {
        if (_isPowerupDragon) {       
            _powerupDragon.Pause();
        }
        else {
            _roostDragon.Pause();
        }
    }

    public void Resume() {
        if (_isPowerupDragon) {
            _powerupDragon.Resume();
        }
        else {
            _roostDragon.Resume();
        }
    }
		
    /// <summary>
    /// Sets the color of every SpriteRenderer below this object, including inactive ones, so parts
    /// hidden at the time are tinted too.
    /// </summary>
    public void TintSprites(Color tint) {     
        var renderers = GetComponentsInChildren<SpriteRenderer>(true);
        foreach (var rend in renderers) {
            rend.color = tint;
        }
    }
	
	public bool IsPlaying(string animStateName) {
		return _isPowerupDragon ? _powerupDragon.IsPlaying(animStateName) : _roostDragon.IsPlaying(animStateName);
	}
}
