/*
 * Launches by sending Main to the world screen for the world set in the inspector.
 */
using UnityEngine;

public class WorldSceneLauncher : MonoBehaviour, ISceneLauncher {
    [SerializeField]
    private WorldReference _worldReference;

    public void OnGameLaunched() {
        Main.instance.GoToWorldScreenTest(_worldReference.world);
    }
}
