using UnityEngine;

/// <summary>
/// Empty component added to an object so that extension methods can run coroutines on it.
/// </summary>
public class SurrogateMonoBehaviour : MonoBehaviour
{
}
