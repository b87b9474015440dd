/*
 * Runs once per play session to steer startup into a fixed launch scene. The first launcher to be
 * enabled persists across scene loads and records its settings in static fields, and any later
 * launcher destroys itself. Scene choice follows a priority: a forced scene name, then staying
 * put, then loading the launch scene. isLaunching stays true from that first enable until the next
 * level load, or is cleared at once when no scene change happens.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class GameLauncher : MonoBehaviour 
{
    // Set this to autoload a specific scene
    [Tooltip( "Immediately switch to another scene. This overrides all other settings." )]
    [SerializeField] private string _forceSwitchScene = string.Empty;

    // Turn this on to change remain in your current scene
    [Tooltip( "If this is true, override the hard-coded launch scene by staying here." )]
	[SerializeField] private bool _ignoreLaunchScene;

    [SerializeField] private bool _allowDelegateToLaunchers;

    private const string launchScene = "Main";

    private static bool _shouldDelegateToLaunchers = false;
    private static bool _hasLoaded = false;
    private static bool _isLaunching = false;

    #region accessors

    public static bool isLaunching
    {
        get{ return _isLaunching; }
    }
    #endregion

    private void OnEnable()
    {
        // Static flags outlive scene loads, so this branch runs only for the first launcher in the
        // session.
        if( !_hasLoaded )
	    {
	        DontDestroyOnLoad( gameObject );
	        _hasLoaded = true;
        	_isLaunching = true;

        	// Only the first launcher's inspector value is kept; settings on later launchers are
        	// discarded along with their objects.
        	_shouldDelegateToLaunchers = _allowDelegateToLaunchers;

            if( _forceSwitchScene != string.Empty )
            {
                Debug.Log( "GameLauncher is forcing scene switch to: " + _forceSwitchScene );
                SceneManager.LoadScene( _forceSwitchScene );
            }
	        else if( _ignoreLaunchScene || SceneManager.GetActiveScene().name == launchScene )
	        {
	            Debug.Log( "GameLauncher is not changing scenes." );
	            _isLaunching = false; 
	        } 
	        else 
	        {
	            Debug.Log( "GameLauncher is defaulting to launch scene: " + launchScene );
	            SceneManager.LoadScene( launchScene );
	        }
	    }
	    else
	    {
	        // Duplicates arrive when a scene holding a launcher loads again.
	        Destroy( gameObject );
	    }
	}

    public static bool DelegateToLaunchers()
    {
        return _shouldDelegateToLaunchers ? true : false;
    }

    void OnLevelWasLoaded( int level )
    {
        // The scene load requested in OnEnable has finished, so startup is over.
        _isLaunching = false;
    }
}
