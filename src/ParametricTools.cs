/*
 * Estimates the length of a 2D parametric curve by integrating the magnitude of its derivative,
 * its speed, with Simpson's rule over 20 steps.
 */
using System;
using UnityEngine;

public static class ParametricTools
{
    public static double GetArcLength(Func<double, Vector2> derivativeOfCurveFunction, double rangeStart = 0.0, double rangeEnd = 1.0)
    {
        Func<double, double> integrand = t =>
        {
            return derivativeOfCurveFunction(t).magnitude;
        };

        //r(t) = <x(t), y(t)>
        //||r'(t)|| = s'(t) = sqrt(x'(t)^2+y'(t)^2)
        //a.k.a. "speed"

        return NumericalIntegration.Simpson(integrand, rangeStart, rangeEnd, 20);
    }
}
