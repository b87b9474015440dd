/*
 * Reports a page's vertical span as one orthographic half-height above and below its centre.
 */
using UnityEngine;

public class WorldPage : MonoBehaviour {
	public float bottomEdge {
		get { return transform.position.y - Camera.main.orthographicSize; }
	}

	public float topEdge {
		get { return transform.position.y + Camera.main.orthographicSize; }
	}
}
