/*
 * Approximates a definite integral with the composite Simpson's rule, fitting one parabola over
 * each pair of steps.
 */
using System;

public static class NumericalIntegration
{
    /// <summary>
    /// See http://en.wikipedia.org/wiki/Simpson%27s_rule
    /// </summary>
    public static double Simpson(Func<double, double> f, double rangeStart = 0.0, double rangeEnd = 1.0, int steps = 20)
    {
        double sum = 0.0;

        double h = (rangeEnd - rangeStart) / steps;

        // With the defaults, h is 0.05 and i takes 0, 2, …, 18: ten pairs, each adding h/3 times
        // (f0 + 4·f1 + f2).
        for (int i = 0; i < steps; i += 2)
        {
            sum += (f(rangeStart + i * h) + 4 * f(rangeStart + (i + 1) * h) + f(rangeStart + (i + 2) * h)) * h / 3;
        }

        return sum;
    }
}
