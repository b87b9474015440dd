/*
 * Builds a path from chained cubic Bézier segments, each starting where the previous one ends.
 * Position and tangent queries go through a UniformCurveEstimation that OnValidate rebuilds from a
 * path parameter running from 0 to the segment count. Callers query it by distance along the path,
 * and onPathChanged listeners are told after every rebuild.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class WorldPath : MonoBehaviour {
	[SerializeField] List<QuadraticBezier> _curves;

	[SerializeField] UniformCurveEstimation _uniformCurveEstimation;

	public int CurveCount => _curves.Count;
	public float length => (float)_uniformCurveEstimation.length;

	public Vector2 Evaluate(float distanceAlongLine) {
		// Only the object's position is added; the transform's rotation and scale are not applied.
		return (Vector2)transform.position + _uniformCurveEstimation.Evaluate(distanceAlongLine);
	}

	public Vector2 EvaluateDerivative(float distanceAlongLine) {
		return _uniformCurveEstimation.EvaluateDerivative(distanceAlongLine);
	}

	Vector2 CurveEvaluate(double t) {
		// The integer part picks the segment and the fraction is its local t. For example, t =
		// 2.25 samples segment 2 at 0.25, and t equal to the count lands on the last segment at 1.
		t = Math.Min(t, _curves.Count);
		t = Math.Max(t, 0);

		if ((int)t >= _curves.Count) {
			return _curves[_curves.Count - 1].Evaluate(1f);
		}
		return _curves[(int)t].Evaluate(t - (int)t);
	}

	Vector2 DerivativeOfCurveEvaluate(double t) {
		t = Math.Min(t, _curves.Count);
		t = Math.Max(t, 0);

		if ((int)t >= _curves.Count) {
			return _curves[_curves.Count - 1].EvaluateDerivative(1f);
		}
		return _curves[(int)t].EvaluateDerivative(t - (int)t);
	}

	void OnValidate() {
		for (int i = 0; i < _curves.Count; i++) {
			// Links are refreshed before the estimation is rebuilt, because each segment's start
			// is derived from its predecessor.
			_curves[i]._path = this;
			_curves[i]._index = i;
			if (i > 0) {
				_curves[i]._previousCurve = _curves[i - 1];
			}
		}

		_uniformCurveEstimation = new UniformCurveEstimation(CurveEvaluate, DerivativeOfCurveEvaluate, 0, _curves.Count, 0.25, 5E-4, 10);

		onPathChanged?.Invoke(this);
	}

	/// <summary>
	/// A single segment in a worldpath.
	/// </summary>
	[Serializable]
	class QuadraticBezier {
		internal QuadraticBezier _previousCurve;
		internal WorldPath _path;
		internal int _index;

		[SerializeField] Vector2 _b;
		[SerializeField] Vector2 _c;
		[SerializeField] Vector2 _d;
		
		/// <summary>
		/// Resolved recursively through every earlier segment, so the first segment starts at the
		/// path's origin.
		/// </summary>
		Vector2 _start => _previousCurve?._end ?? Vector2.zero;
		Vector2 _end => _start + _d;

		public Vector2 Evaluate(double t) {
			return _start + _Evaluate(t);
		}

		public Vector2 EvaluateDerivative(double t) {
			return _EvaluateDerivative(t);
		}

		Vector2 _Evaluate(double t) {
			t = Math.Max(Math.Min(t, 1), 0);

			var a = 1 - t;
			var asq = a * a;
			var bsq = t * t;
			var cube = t * t * t;

			// Cubic Bernstein form with the start point at zero: 3(1-t)²t·b + 3(1-t)t²·c + t³·d,
			// relative to the segment's start.
			return (float)(3 * asq * t) * _b + (float)(3 * a * bsq) * _c + (float)cube * _d;
		}

		Vector2 _EvaluateDerivative(double t) {
			t = Math.Max(Math.Min(t, 1), 0);

			var a = 1 - t;
			var asq = a * a;
			var bsq = t * t;

			return (float)(3 * asq) * _b + (float)(6 * a * t) * (_c - _b) + (float)(3 * bsq) * (_d - _c);
		}
	}

	internal static event Action<WorldPath> onPathChanged;
}
