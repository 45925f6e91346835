/*
 * Finds the real roots of polynomials up to degree three and returns them as arrays, empty when
 * there are none. Each solver hands off to the next lower degree when its leading coefficient is
 * within the tolerance of zero.
 */
using System;

namespace QuanoLix;

public static class AlfaPolynominalEquations
{
    private const double tolerance = 1e-10;

    public static double[] LinearRoot(double a, double b)
    {
        // The negated comparison also returns an empty array when a is NaN.
        if (!(Math.Abs(a) > tolerance))
        {
            return [];
        }

        var result = -b / a;

        return [result];
    }

    public static double[] SquareRoots(double a, double b, double c)
    {
        if (Math.Abs(a) <= tolerance)
        {
            return LinearRoot(b, c);
        }

        // Dividing by a makes the quadratic monic. For 1, -3, 2: D is 0.25 and the roots are 1
        // then 2, with the smaller first.
        var bOver2a = b / a / 2.0;
        var cOvera = c / a;
        var D = bOver2a * bOver2a - cOvera;
        if (D < 0) return [];

        var sqrtD = Math.Sqrt(D);
        return [-bOver2a - sqrtD, -bOver2a + sqrtD];
    }

    public static double[] CubicRoots(double a, double b, double c, double d)
    {
        if (Math.Abs(a) <= tolerance)
        {
            return SquareRoots(b, c, d);
        }

        // From here a, b and c hold the monic coefficients, and d is reused as the discriminant of
        // the shifted cubic.
        double ort = a;
        a = b / ort;
        b = c / ort;
        c = d / ort;
        var nenner = -a * a / 3.0 + b;
        var zaehler = a * a * a / 27.0 * 2.0 - a * b / 3.0 + c;
        d = zaehler * zaehler / 4.0 + nenner * nenner * nenner / 27.0;

        // Positive d yields one root, near-zero d two, negative d three.
        if (d > tolerance)
        {
            var t1 = AlfaMath.Xroot(-zaehler / 2.0 + Math.Sqrt(d), 3.0);
            var t2 = AlfaMath.Xroot(-zaehler / 2.0 - Math.Sqrt(d), 3.0);
            var x1 = t1 + t2 - a / 3.0;
            return [x1];
        }

        if (Math.Abs(d) <= tolerance)
        {
            var lan = AlfaMath.Xroot(-zaehler / 2.0, 3.0);
            var x1 = lan;
            var x2 = lan + x1 - a / 3.0;
            var x3 = -(lan + x1) / 2.0 - a / 3.0;
            return [x2, x3];
        }

        double r;
        double u = Math.Sqrt(-nenner * nenner * nenner / 27.0);
        var x = Math.Atan(Math.Sqrt(-d) / zaehler * 2.0);
        // Math.Atan only spans -π/2 to π/2, hence the π shift.
        if (zaehler > 0.0)
        {
            x = x + Math.PI;
        }

        r = AlfaMath.Xroot(u, 3.0);
        var x1a = r * (Math.Cos((6.0 * Math.PI - x) / 3.0) + Math.Cos(x / 3.0)) - a / 3.0;
        var x2a = r * (Math.Cos((2.0 * Math.PI + x) / 3.0) + Math.Cos((4.0 * Math.PI - x) / 3.0)) - a / 3.0;
        var x3a = r * (Math.Cos((4.0 * Math.PI + x) / 3.0) + Math.Cos((2.0 * Math.PI - x) / 3.0)) - a / 3.0;
        return [x1a, x2a,x3a];
    }
}
