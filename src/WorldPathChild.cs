/*
 * Keeps an object at a distance along its parent WorldPath plus a fixed offset. It updates every
 * frame, in the editor too, and whenever that path announces a rebuild.
 */
using UnityEngine;

[ExecuteInEditMode]
public class WorldPathChild : MonoBehaviour {
	[SerializeField] float _distance;
	[SerializeField] Vector2 _offset;

	WorldPath _pathCache;
	WorldPath _path => _pathCache ?? (_pathCache = GetComponentInParent<WorldPath>());

	public float distance {
		get { return _distance; }
		set {
			_distance = value;
			UpdatePosition();
		}
	}

	public float rotation {
		get {
			var derivative = _path.EvaluateDerivative(_distance);
			// Gives the signed angle from up to the tangent, positive counterclockwise. A tangent
			// pointing right has an angle of 90 and a cross z of -1, so the result is -90.
			return Vector2.Angle(Vector2.up, derivative) * Mathf.Sign(Vector3.Cross(Vector2.up, derivative).z);
		}
	}

	void Update() {
		UpdatePosition();
	}

	void OnEnable() {
		WorldPath.onPathChanged += HandlePathChanged;
	}

	void OnDisable() {
		WorldPath.onPathChanged -= HandlePathChanged;
	}

	void HandlePathChanged(WorldPath path) {
		if (path == _path) {
			UpdatePosition();
		}
	}

	void UpdatePosition() {
		if (_path != null) {
			transform.position = _path.Evaluate(_distance) + _offset;
		}
	}

	void OnValidate() {
		if (_path != null) {
			_distance = Mathf.Clamp(_distance, 0, _path.length);
			UpdatePosition();
		}
	}
}
