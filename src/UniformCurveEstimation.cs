/*
 * Approximates a parametric 2D curve with a chain of straight segments of nearly equal arc length,
 * so points can be looked up by distance along the curve instead of by parameter. The constructor
 * measures the total arc length, picks a segment count, then for each segment searches for the
 * parameter end whose arc length matches the target, adjusting the step and halving it on each
 * change of direction. Evaluate and EvaluateDerivative turn a distance into a segment index and a
 * fraction. The fields are serialized so the result can be stored with its owner.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class UniformCurveEstimation
{
    [Serializable]
    private class Segment
    {
        public Vector2 root;
        public Vector2 line;
    };

    [SerializeField]
    private double _lineSegmentDistance;
    [SerializeField]
    private double _length;
    [SerializeField]
    private List<Segment> _lines = new List<Segment>();

    public UniformCurveEstimation(
        Func<double, Vector2> curveFunction,
        Func<double, Vector2> derivativeOfCurveFunction,
        double rangeStart = 0.0,
        double rangeEnd = 1.0,
        double maxLineSegmentDistance = 0.25,
        double tolerance = 0.0005,
        int maxIterations = 10
        )
    {
        var fullLength = ParametricTools.GetArcLength(derivativeOfCurveFunction, rangeStart, rangeEnd);

        _length = fullLength;
        // Adding one keeps each segment at or below the maximum, e.g. length 1.0 with maximum 0.25
        // gives 5 lines of 0.2.
        var numberOfLines = (int)(_length / maxLineSegmentDistance) + 1;
        _lineSegmentDistance = _length / numberOfLines;
        // The first guess for each segment's parameter span assumes uniform speed along the curve.
        var steps = _length / _lineSegmentDistance;
        var stepSize = (rangeEnd - rangeStart) / steps;

        // Segments start at curveFunction(rangeStart), so the first segment
        // reaches from the curve start to the first sample.
        var rootPosition = curveFunction(rangeStart);
        for (var rangeCursor = rangeStart; rangeCursor < rangeEnd;)
        {
            var stepIteration = stepSize;
            var iterationEndValue = rangeCursor + stepSize;
            var lastDirection = 0;
            for (var iterations = 0; ; iterations++)
            {
                var iterationLength = ParametricTools.GetArcLength(
                    derivativeOfCurveFunction,
                    rangeCursor,
                    iterationEndValue);

                var lengthError = iterationLength - _lineSegmentDistance;
                // A segment is accepted when within tolerance, when the search has reached
                // rangeEnd, which lets the last segment take whatever remains, or when the
                // iteration cap is passed, keeping the current error.
                if (Math.Abs(lengthError) < tolerance || iterationEndValue == rangeEnd || iterations > maxIterations)
                {
                    var rootEndPosition = curveFunction(iterationEndValue);
                    _lines.Add(new Segment
                    {
                        root = rootPosition,
                        line = rootEndPosition - rootPosition
                    });
                    rootPosition = rootEndPosition;
                    break;
                }
                // Too long moves the end back and too short moves it forward. Since lastDirection
                // starts at 0, the step is halved on the first try too, so a 0.2 step first moves
                // by 0.1.
                var direction = -Math.Sign(lengthError);
                if (direction != lastDirection)
                {
                    stepIteration /= 2.0;
                }
                iterationEndValue += stepIteration * direction;
                // The clamp keeps the search inside the range and makes the rangeEnd equality test
                // reachable.
                iterationEndValue = Math.Min(iterationEndValue, rangeEnd);
                lastDirection = direction;
            }
            rangeCursor = iterationEndValue;
        }
    }
    public double length { get { return _length; } }

    public Vector2 Evaluate(double distance)
    {
        var distanceAsSegments = distance / _lineSegmentDistance;
        // Distances before the start or past the end fall on the first or last segment.
        var segmentNumber = Mathf.Clamp((int)distanceAsSegments, 0, _lines.Count - 1);
        // Distance 0.5 with segments of 0.2 gives 2.5, so segment 2 at fraction 0.5. The fraction
        // is clamped to 0..1, so points outside the curve stay at its ends.
        var incompleteSegment = Math.Max(Math.Min(distanceAsSegments - segmentNumber, 1.0), 0.0);

        return _lines[segmentNumber].root + _lines[segmentNumber].line * (float)incompleteSegment;
    }

    public Vector2 EvaluateDerivative(double distance)
    {
        var distanceAsSegments = distance / _lineSegmentDistance;
        var segmentNumber = Mathf.Clamp((int)distanceAsSegments, 0, _lines.Count - 1);

        // The result is a unit direction, constant within a segment, not a scaled derivative.
        return _lines[segmentNumber].line.normalized;
    }
}
