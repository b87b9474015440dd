/*
 * Holds two hint delays, set in seconds in the inspector, as WaitForSeconds objects that
 * coroutines can yield.
 */
using UnityEngine;

[CreateAssetMenu]
public class HintSettings : ScriptableObject
{
    public WaitForSeconds delayBeforeHintAppears;
    public WaitForSeconds delayAfterHintAppears;

    [SerializeField] private float _delayBeforeHintAppears = 2f; // In seconds
    [SerializeField] private float _delayAfterHintAppears = 5f; // In seconds

    /// <summary>
    /// Both objects are built once here and then reused, so the float fields are read only when the
    /// asset is enabled.
    /// </summary>
    private void OnEnable()
    {
        delayBeforeHintAppears = new WaitForSeconds( _delayBeforeHintAppears );
        delayAfterHintAppears = new WaitForSeconds( _delayAfterHintAppears );
    }
}
