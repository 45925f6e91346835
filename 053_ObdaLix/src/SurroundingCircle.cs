/*
 * Finds a smallest circle enclosing a set of circles incrementally: Find walks a shuffled copy,
 * each circle outside the current result is merged into a basis of at most three circles by
 * ExtendSurrounding, GetSurroundingCircle rebuilds the result from that basis, and the walk
 * restarts.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ObdaLix
{
  /// <summary>
  /// Translated (into C#) JavaScript code finding the smallest circle that surrounds
  /// all given bubbles.
  /// </summary>
  class SurroundingCircle
  {
    private const double tolerance = 1e-6;

    internal static Bubble Find(IList<Bubble> aBubbles)
    {
      // Working on a copy leaves the caller's order untouched; a fresh Random drives the order, so
      // the basis found can differ between runs. An empty list returns null.
      var bs = aBubbles.ToArray();
      Shuffle(bs);
      int index = 0;
      int length = bs.Length;
      Bubble[] bubbles = new Bubble[0];
      Bubble result = null;
      while (index < length)
      {
        var current = bs[index];
        if (result != null && SurroundsMaybe(result, current))
        {
          ++index;
          continue;
        }
        bubbles = ExtendSurrounding(bubbles, current);

        result = GetSurroundingCircle(bubbles);
        // Restarting at zero rechecks every circle against the new result, since it may no longer
        // enclose ones passed earlier.
        index = 0;
      }
      return result;
    }

    private static void Shuffle(IList<Bubble> aBubbles)
    {
      var m = aBubbles.Count;
      var rnd = new Random();
      while (m > 1)
      {
        // Fisher–Yates: swaps a random element of the unshuffled prefix into its last slot.
        var i = rnd.Next(m--);
        var t = aBubbles[m]; aBubbles[m] = aBubbles[i]; aBubbles[i] = t;
      }
    }

    private static Bubble[] ExtendSurrounding(Bubble[] aBubbles, Bubble aPerimeter)
    {
      if (SurroundsMaybeAll(aPerimeter, aBubbles))
      {
        return new []{aPerimeter}; // surrounding the new bubble only is surrounding enough!?
      }

      // Extend the circle by one other bubble
      foreach (var b in aBubbles)
      {
        // A pair qualifies only if the new circle is not already inside b and the circle tangent
        // to both encloses the whole basis.
        if (SurroundsNot(aPerimeter, b) && SurroundsMaybeAll(GetSurroundingCircle2(b, aPerimeter), aBubbles))
        {
          return new[] {b, aPerimeter};  // we got a "surrounding pair" !
        }
      }

      // Extend the circle by two other bubbles
      var nBubbles = aBubbles.Length;
      for (var i = 0; i < nBubbles - 1; ++i)
      {
        var bi = aBubbles[i];
        for (var j = i + 1; j < nBubbles; ++j)
        {
          var bj = aBubbles[j];
          if (SurroundsNot(GetSurroundingCircle2(bi, bj), aPerimeter) &&
              SurroundsNot(GetSurroundingCircle2(bi, aPerimeter), bj) &&
              SurroundsNot(GetSurroundingCircle2(bj, aPerimeter), bi) &&
              SurroundsMaybeAll(GetSurroundingCircle3(bi, bj, aPerimeter), aBubbles))
          {
            return new[] { bi, bj, aPerimeter }; // we got a "surrounding triple" because it additionally surrounds all previous bubbles !
          }
        }
      }

      throw new Exception("Unexpected logic error in ExtendSurrounding");
    }

    private static bool SurroundsNot(Bubble a, Bubble b)
    {
      var r = a.Radius - b.Radius;
      var dx = b.X - a.X;
      var dy = b.Y - a.Y;

      // True when b is larger than a or b's center lies farther than the radius difference from
      // a's center; tangent containment counts as surrounded.
      return r < 0 || r * r < dx * dx + dy * dy;
    }

    private static bool SurroundsMaybe(Bubble a, Bubble b)
    {
      // Example: a of radius 5 at the origin, b of radius 2 at (3, 0): r is 3 plus the tolerance,
      // which exceeds the distance 3, so internally tangent b counts as inside.
      var r = a.Radius - b.Radius + tolerance;
      var dx = b.X - a.X;
      var dy = b.Y - a.Y;

      return r > 0 && r * r > dx * dx + dy * dy;
    }

    private static bool SurroundsMaybeAll(Bubble a, Bubble[] aBubbles)
    {
      for (var i = 0; i < aBubbles.Length; ++i)
      {
        if (!SurroundsMaybe(a, aBubbles[i])) { return false; }
      }
      return true;
    }

    private static Bubble GetSurroundingCircle(Bubble[] aBubbles)
    {
      switch (aBubbles.Length)
      {
        case 1: return GetSurroundingCircle1(aBubbles[0]);
        case 2: return GetSurroundingCircle2(aBubbles[0], aBubbles[1]);
        case 3: return GetSurroundingCircle3(aBubbles[0], aBubbles[1], aBubbles[2]);
      }

      throw new Exception($"Incorrect bubbles array size in GetSurroundingCircle: {aBubbles.Length}");
    }

    private static Bubble GetSurroundingCircle1(Bubble a)
    {
      // Returns a copy so LayoutBubbles can shift the input bubbles by the result's center without
      // moving the result itself.
      return new Bubble{Radius = a.Radius, X = a.X, Y = a.Y};
    }

    private static Bubble GetSurroundingCircle2(Bubble a, Bubble b)
    {
      var x1 = a.X;
      var y1 = a.Y;
      var r1 = a.Radius;
      var x2 = b.X;
      var y2 = b.Y;
      var r2 = b.Radius;

      var x21 = x2 - x1;
      var y21 = y2 - y1;
      var r21 = r2 - r1;
      // Example: radius 1 at (0, 0) and radius 3 at (10, 0) give l = 10 and a circle of radius 7
      // centered at (6, 0), spanning -1 to 13.
      var l = Math.Sqrt(x21 * x21 + y21 * y21);

      return new Bubble
      {
        X = (x1 + x2 + x21 / l * r21) / 2,
        Y = (y1 + y2 + y21 / l * r21) / 2,
        Radius = (l + r1 + r2) / 2
      };
    }

    private static Bubble GetSurroundingCircle3(Bubble a, Bubble b, Bubble c)
    {
      var x1 = a.X;
      var y1 = a.Y;
      var r1 = a.Radius;
      var x2 = b.X;
      var y2 = b.Y;
      var r2 = b.Radius;
      var x3 = c.X;
      var y3 = c.Y;
      var r3 = c.Radius;

      var a2 = x1 - x2;
      var a3 = x1 - x3;
      var b2 = y1 - y2;
      var b3 = y1 - y3;
      var c2 = r2 - r1;
      var c3 = r3 - r1;
      var d1 = x1 * x1 + y1 * y1 - r1 * r1;
      var d2 = d1 - x2 * x2 - y2 * y2 + r2 * r2;
      var d3 = d1 - x3 * x3 - y3 * y3 + r3 * r3;
      var ab = a3 * b2 - a2 * b3;
      var xa = (b2 * d3 - b3 * d2) / (ab * 2) - x1;
      var xb = (b3 * c2 - b2 * c3) / ab;
      var ya = (a3 * d2 - a2 * d3) / (ab * 2) - y1;
      var yb = (a2 * c3 - a3 * c2) / ab;
      var A = xb * xb + yb * yb - 1;
      var B = 2 * (r1 + xa * xb + ya * yb);
      var C = xa * xa + ya * ya - r1 * r1;
      // The center is written as linear in r from the differences of the three tangency equations;
      // substituting into the first yields the quadratic with A, B and C solved here, with C / B
      // used when A is zero.
      var r = -(A != 0 ? (B + Math.Sqrt(B * B - 4 * A * C)) / (2 * A) : C / B);

      return new Bubble
      {
        X = x1 + xa + xb * r,
        Y = y1 + ya + yb * r,
        Radius = r
      };

    }
  }
}
