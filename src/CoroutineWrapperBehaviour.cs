using UnityEngine;

/// <summary>
/// Empty component that runs coroutines for code that has no MonoBehaviour of its own to run them
/// on, e.g. a store pack or a dialog that is closing.
/// </summary>
public class CoroutineWrapperBehaviour : MonoBehaviour
{
}
