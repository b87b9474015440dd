using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Watches the device's network reachability and tells listeners (BackendManager) whenever the
/// device goes on or off line. Lives on an object of the Main scene.
/// </summary>
public class ConnectionTester : MonoBehaviour
{
    /// <summary>
    /// Called with true when the device can reach a network, false when it can't; once at start and
    /// then on every change.
    /// </summary>
    public static event Action<bool> OnConnectionStatusUpdate;

    [SerializeField] private float _secondsBetweenTests = 1f;

    private IEnumerator Start()
    {
        bool? wasConnected = null;

        while (true)
        {
            bool isConnected = Application.internetReachability != NetworkReachability.NotReachable;
            if (isConnected != wasConnected)
            {
                wasConnected = isConnected;
                if (OnConnectionStatusUpdate != null)
                    OnConnectionStatusUpdate(isConnected);
            }

            yield return new WaitForSeconds(_secondsBetweenTests);
        }
    }
}
