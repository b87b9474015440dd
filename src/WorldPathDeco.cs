/*
 * Remembers the local scale it had at Awake for later reads.
 */
using UnityEngine;

public class WorldPathDeco : MonoBehaviour {
	Vector3 _initialScale;

	public Vector3 initialScale => _initialScale;

	void Awake() {
		_initialScale = transform.localScale;
	}
}
