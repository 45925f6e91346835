/*
 * Computes cubic Bezier control points for a smooth curve through a sequence of points and writes
 * them as SVG path markup. AlfaBSpline.CalculateSegments solves a tridiagonal system for a tangent
 * offset at each through-point, with the end tangents fixed by ControlPoint0 and ControlPointN. It
 * returns the start point followed by two control points and an end point per segment.
 * ToBezierPoints splits a curve definition into through-points and end controls before calling it.
 * BuildNewCurve moves a copy of the default curve vertically into a free band among the starting Y
 * values of existing curves.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using QuanoLix;
using AlfaCore;

namespace PrideRen;

public class AlfaBSpline
{
    public AlfaDPoint ControlPoint0 { get; set; }
    public AlfaDPoint ControlPointN { get; set; }
    public IList<AlfaDPoint> CurvePoints { get; set; }

    public AlfaDPoint[] CalculateSegments()
    {
        if (CurvePoints == null)
            throw new AlfaSolutionException(Tr.Translate("No curve defined."));

        var n = CurvePoints.Count;
        // Fewer than two points leave no segment to build.
        if (n < 2)
            throw new AlfaSolutionException(Tr.Translate("At least two points must be defined."));

        var x = new double[n];
        var y = new double[n];
        double min_x = 0;
        for (var i = 0; i < n; i++)
        {
            var point = CurvePoints[i];
            var xi = point.X;
            if (i == 0)
                min_x = xi;
            else if (xi < min_x)
                throw new AlfaSolutionException(
                    Tr.Translate("The points sequence must steadily increase by X."));
            x[i] = xi;
            y[i] = point.Y;
        }

        var nseg = n - 1;
        //Solve the system of equations
        var a = new double[n];
        var b = new double[n];
        var d = new double[nseg];
        var h = new double[nseg];
        var g = new double[nseg];

        // a/b hold the X/Y tangent offsets; the two ends are known from the control points, and
        // the interior ones satisfy a[i-1] + 4a[i] + a[i+1] = x[i+1] - x[i-1].
        a[0] = (ControlPoint0.X - x[0]);
        b[0] = (ControlPoint0.Y - y[0]);
        a[nseg] = (ControlPointN.X - x[nseg]);
        b[nseg] = (ControlPointN.Y - y[nseg]);
        // With two points there are no interior unknowns, and both the forward loop and the back
        // substitution run zero times.
        if (n > 2)
        {
            // Forward elimination writes each interior unknown as a[j] = h[j] + d[j]*a[j+1]; for
            // three points this gives a[1] = ((x2 - x0) - a0 - a2) / 4.
            d[1] = -0.25;
            h[1] = ((x[2] - x[0]) - a[0]) / 4;
            g[1] = ((y[2] - y[0]) - b[0]) / 4;
        }
        for (var j = 2; j < nseg; ++j)
        {
            var k = d[j] = ((-1.0)) / (4.0 + d[j - 1]);
            h[j] = (-((x[j + 1] - x[j - 1]) - h[j - 1]) * k);
            g[j] = (-((y[j + 1] - y[j - 1]) - g[j - 1]) * k);
        }
        var m = n - 2;
        // Back substitution runs from the last interior point down to index 1, starting from the
        // known a[nseg].
        while (m > 0)
        {
            a[m] = h[m] + a[m + 1] * d[m];
            b[m] = g[m] + b[m + 1] * d[m];
            --m;
        }

        //Build the points
        var res = new AlfaDPoint[0 + 3 * (n - 1) + 1];
        var xp = x[0];
        var yp = y[0];
        var bpp = a[0];
        var bqp = b[0];

        res[0] = new AlfaDPoint(xp, yp);

        for (var i = 1; i < n; i++)
        {
            var xc = x[i];
            var yc = y[i];
            var bp = a[i];
            var bq = b[i];
            // Segment i fills indices 3i-2 to 3i; for i = 1 that is 1, 2 and 3.
            var i0 = 0 + 3 * (i - 1) + 1;
            // The first control is the previous point plus its tangent and the second is the
            // current point minus its tangent. Adjacent segments therefore share a tangent line at
            // each through-point.
            res[i0 + 0] = new AlfaDPoint(xp + bpp, yp + bqp);
            res[i0 + 1] = new AlfaDPoint(xc - bp, yc - bq);
            res[i0 + 2] = new AlfaDPoint(xc, yc);
            xp = xc;
            yp = yc;
            bpp = bp;
            bqp = bq;
        }

        return res;

    }


}

public static class AlfaBSplineManager
{
    public const double maxY = 100;

    public static IList<AlfaDPoint> ToBezierPoints(IList<AlfaDPoint> curve)
    {
        // n is the last index, so n < 3 means fewer than four entries.
        var n = curve.Count - 1;
        if (n < 3)
            throw new AlfaSolutionException(Tr.Translate(
                "Curve definition must have at least 4 points."));
        var c0 = n - 1;
        var a = curve[n];
        var b = curve[c0 - 1];
        // The end control is the last entry reflected through the last through-point. For the
        // default curve, a = (90,50) and b = (99,80) give c = (108,110), so the final tangent is
        // (9,30).
        var c = new AlfaDPoint(b.X + b.X - a.X, b.Y + b.Y - a.Y);
        var n2i = new AlfaBSpline
        {
            CurvePoints = curve.Take(c0).ToArray(), 
            ControlPoint0= curve[c0], 
            ControlPointN= c
        }.CalculateSegments();
        return n2i;
    }

    /// <summary>
    /// Has five entries, one more than ToBezierPoints' minimum of four.
    /// </summary>
    private static AlfaDPoint[] _defaultCurve =
    {
        new(1, 10),
        new(50, 50),
        new(99, 80),
        new(20, 50),
        new(90, 50)
    };

    private static readonly double[] _range = { 0, maxY };
    public static IEnumerable<double> Range => _range.AsEnumerable();

    /// <summary>
    /// Yields each element paired with the one before it, so 1,2,3 gives (1,2),(2,3); a source with
    /// fewer than two elements yields nothing.
    /// </summary>
    private static IEnumerable<Tuple<T, T>> PairSubsequent<T>(this IEnumerable<T> aSource)
    {
        T previous = default(T);
        var initialized = false;
        foreach (var x in aSource)
        {
            if (initialized == false)
            {
                previous = x;
                initialized = true;
                continue;
            }
            var pair = Tuple.Create(previous, x);
            previous = x;
            yield return pair;
        }
    }

    public static IList<AlfaDPoint> BuildNewCurve(IEnumerable<ICollection<AlfaDPoint>> allCurves)
    {
        //copy the default curve to our target curve
        var targetCurves = BuildDefaultCurve();

        //collect the starting Y of every non-empty curve
        var okCurves = (from c in allCurves where c.Count > 0 select (c.First()).Y).ToArray();
        var dY = 0.0;
        const double minDist = 3;
        var y0 = targetCurves[0].Y;
        if (okCurves.Length != 0)
        {
            //take the first gap wider than minDist, preferring gaps at or above y0,
            //and place the curve just above its lower bound
            var nearestY = okCurves.Concat(Range).OrderBy(yy => yy)
                .PairSubsequent()
                .Where(t => Math.Abs(t.Item1 - t.Item2) > minDist)
                .OrderBy(t => t.Item1 < y0 ? 2 : 1)
                .Select(t => t.Item1 + minDist)
                .DefaultIfEmpty(y0)
                .First();
            // With y0 = 10 and existing starts {10, 12}, the pairs are (0,10), (10,12) and
            // (12,100). (10,12) is too narrow, and (12,100) sorts ahead of (0,10), so nearestY =
            // 15 and dY = 5. If no gap qualifies, DefaultIfEmpty gives y0 and dY = 0.
            dY = (nearestY - y0);
        }

        //shift the curve by dY, capping at 0 and 100
        targetCurves = targetCurves.Select(p => new AlfaDPoint(p.X, Math.Max(0, Math.Min(maxY, p.Y + dY)))).ToList();

        return targetCurves;
    }

    public static IList<AlfaDPoint> BuildDefaultCurve()
    {
        // Builds a new list of new points, so callers get a list that is separate from the static
        // array.
        return _defaultCurve.Select(p => new AlfaDPoint(p)).ToList();
    }

    public static string CreateCurvePathMarkup(IList<AlfaDPoint> aBezierPoints)
    {
        var sb = new StringBuilder($"M {aBezierPoints[0].X},{aBezierPoints[0].Y}"); // initial point only
        string cmd = "C";
        // The first segment is written as a full C command. Later ones use S, which in SVG
        // reflects the previous second control point as the first one. That matches
        // CalculateSegments, whose controls are symmetric around each through-point. Seven points
        // give "M p0 C p1 p2 p3 S p5 p6".
        for (var i = 1; i <= aBezierPoints.Count - 3; i += 3)
        {
            if (cmd == "C")
            {
                sb.Append(" C");
                for (var j = 0; j < 3; j++)
                    sb.Append($" {aBezierPoints[i + j].X},{aBezierPoints[i + j].Y}");
                cmd = "S";
            }
            else
            {
                sb.Append(" S");
                for (var j = 1; j < 3; j++)
                    sb.Append($" {aBezierPoints[i + j].X},{aBezierPoints[i + j].Y}");
            }
        }

        return sb.ToString();
    }
}
