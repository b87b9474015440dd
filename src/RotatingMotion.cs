using UnityEngine;

/// <summary>
/// Spins its transform about the Z axis while enabled, so turning the component off stops the
/// spin where it is.
/// </summary>
public class RotatingMotion : MonoBehaviour
{
	/// <summary>
	/// Degrees per second; a positive value turns counter-clockwise.
	/// </summary>
	[SerializeField]
	private float _degreesPerSecond = 90f;

	void Update()
	{
		transform.Rotate(0f, 0f, _degreesPerSecond * Time.deltaTime);
	}
}
