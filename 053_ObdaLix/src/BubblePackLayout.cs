using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace ObdaLix
{
  /// <summary>
  /// A simple bubble to layout by <see cref="BubblePackLayouter"/>.
  /// </summary>
  public class Bubble
  {
    /// <summary>
    /// One counter is shared by all bubbles. Interlocked.Increment keeps ids unique even when
    /// bubbles are created on several threads, and the first id handed out is 1.
    /// </summary>
    static private long _currentId;
    /// <summary>
    /// Gets a unique id for this bubble.
    /// </summary>
    public long Id { get; private set; } = Interlocked.Increment(ref _currentId);
    /// <summary>
    /// Gets / sets the radius by <see cref="BubblePackLayouter"/>.
    /// </summary>
    public double Radius { get; set; }
    /// <summary>
    /// Gets / sets the X coordinate by <see cref="BubblePackLayouter"/>.
    /// </summary>
    public double X { get; set; }
    /// <summary>
    /// Gets / sets the Y coordinate by <see cref="BubblePackLayouter"/>.
    /// </summary>
    public double Y { get; set; }
  }

  /// <summary>
  /// Translated (into C#) JavaScript layout based on the paper
  /// "Visualization of Large Hierarchical Data by Circle Packing",
  /// Weixin Wang, Hui Wang, Guozhong Dai, and Hongan Wang
  /// Proc. ACM CHI2006 (SIGCHI Conf. on Human Factors in Computing Systems),
  /// 22-27 April 2006, v. 1, p. 517-520.
  /// </summary>
  public class BubblePackLayouter
  {
    private class Node
    {
      internal Node Next;
      internal Node Previous;
      internal Bubble B;

      internal Node(Bubble aBubble)
      {
        this.B = aBubble;
      }
    }

    private const double tolerance = 1e-6;

    /// <summary>
    /// Wrapper method for the invocation of <see cref="LayoutBubbles"/>.
    /// </summary>
    /// <param name="aBubbles">List of <see cref="Bubble"/>'s without their X and Y
    /// coordinates being set.</param>
    /// <returns>The radius of the enveloping circle containing all <paramref name="aBubbles"/>.
    /// The coordinates of the enveloping circle's center will always be (0, 0).</returns>
    /// <remarks>In order to get or set the node positions relative to the enveloping
    /// circle's rectangular bounding box, use the <see cref="Radius"/> to create this
    /// rectangular representation.</remarks>
    public static double LayoutBubbles(IList<Bubble> aBubbles)
    {
      // Empty input returns radius 0 and touches no bubble. Otherwise SurroundingCircle.Find would
      // get an empty list and return null.
      if (!aBubbles.Any())
      {
        return 0;
      }
      // compute the minimal enveloping circle
      var result = SurroundingCircle.Find(LayoutInternal(aBubbles));

      // Position the bubbles so the minimal, enveloping circle has origin (0, 0) as center
      foreach (var b in aBubbles)
      {
        // Every input bubble is shifted, not only the outer chain the enclosing circle was
        // computed from, so the whole pack moves as one.
        b.X -= result.X;
        b.Y -= result.Y;
      }
      return result.Radius;
    }

    /// <summary>
    /// Places c so that it touches both a and b, on one side of the line from a to b. The larger
    /// radius sum is used as the base. Example: a at (0,0) and b at (2,0), all radii 1, give c at
    /// (1, 1.732). Math.Max(0, ...) keeps rounding from producing a negative square root. When a
    /// and b coincide, c is put beside a.
    /// </summary>
    private static void Fit(Bubble b, Bubble a, Bubble c)
    {
      double dx = b.X - a.X,
             x, ab;
      double dy = b.Y - a.Y,
             y;
      double d2 = dx * dx + dy * dy;
      if (d2 > 0)
      {
        double a2 = a.Radius + c.Radius;
        a2 *= a2;
        double b2 = b.Radius + c.Radius;
        b2 *= b2;
        if (a2 > b2)
        {
          x = (d2 + b2 - a2) / (2 * d2);
          y = Math.Sqrt(Math.Max(0, b2 / d2 - x * x));
          c.X = b.X - x * dx - y * dy;
          c.Y = b.Y - x * dy + y * dx;
        }
        else
        {
          ab = (d2 + a2 - b2) / (2 * d2);
          y = Math.Sqrt(Math.Max(0, a2 / d2 - ab * ab));
          c.X = a.X + ab * dx - y * dy;
          c.Y = a.Y + ab * dy + y * dx;
        }
      }
      else
      {
        c.X = a.X + c.Radius;
        c.Y = a.Y;
      }
    }

    /// <summary>
    /// Touching circles, as Fit produces them, do not count. Only overlaps deeper than the
    /// tolerance do.
    /// </summary>
    private static bool Intersects(Bubble a, Bubble b)
    {
      var r = a.Radius + b.Radius - tolerance;
      double dx = b.X - a.X;
      double dy = b.Y - a.Y;
      return r > 0 && r * r > dx * dx + dy * dy;
    }

    /// <summary>
    /// Returns the squared distance from the origin of the contact point between this bubble and
    /// the next one. The contact point divides the centre segment in the ratio of the radii.
    /// </summary>
    private static double DistanceIndexFromNext(Node aNode)
    {
      var a = aNode.B;
      var b = aNode.Next.B;
      var aba = a.Radius + b.Radius;
      var dx = (a.X * b.Radius + b.X * a.Radius) / aba;
      var dy = (a.Y * b.Radius + b.Y * a.Radius) / aba;
      return dx * dx + dy * dy;
    }

    private static IList<Bubble> LayoutInternal(IList<Bubble> aBubbles)
    {
      var n = aBubbles.Count;
      if (n == 0) { return new Bubble[0]; }

      Bubble a = aBubbles[0];
      a.X = 0;
      a.Y = 0;

      if (n == 1) { return new[] { a }; }

      Bubble b = aBubbles[1];
      // The first two bubbles touch at the origin: a's centre sits at -b.Radius and b's at
      // a.Radius.
      a.X = -b.Radius;
      b.X = a.Radius;
      b.Y = 0;

      if (n == 2) { return new[] { a, b }; }

      // .. starting with the third bubble, apply the incremental bubble packing algorithm..
      var c = aBubbles[2];
      Fit(b, a, c);

      // Create a node for the first "three bubbles".
      Node na = new Node(a);
      Node nb = new Node(b);
      Node nc = new Node(c);
      // The front chain is a circular doubly linked list a → b → c → a. New bubbles are always
      // fitted against the pair na, nb.
      na.Next = nc.Previous = nb;
      nb.Next = na.Previous = nc;
      nc.Next = nb.Previous = na;

      for (var i = 3; i < n; i++)
      {
        // Create a node for the next new bubble.
        c = aBubbles[i];
        nc = new Node(c);

        // Relocate new "bubble" at the best possible position
        Fit(na.B, nb.B, c);

        // Search for the "best bubble" that intersects the new bubble position..

        // two candidates to start the search:
        Node j = nb.Next, k = na.Previous;
        // The search walks outward in both directions from the new bubble and advances the side
        // with the smaller radius sum. It ends when the two walkers meet.
        double sjSum = nb.B.Radius,  // sum of the bubbles' radii for continuing into one direction relativly to the new bubble
               skSum = na.B.Radius;  // sum of the bubbles' radii for continuing into the other direction relativly to the new bubble
        bool retry = false;

        // the candidates jumping clockwise and counter-clockwise..
        do
        {
          if (sjSum <= skSum)
          {
            if (Intersects(j.B, nc.B))
            {
              // On overlap, the nodes between na and j are dropped from the chain. --i with
              // continue then refits the same bubble against the shortened pair.
              nb = j;
              na.Next = nb;
              nb.Previous = na;
              --i; // Nothing yet added, try again !
              retry = true;
              break;
            }
            sjSum += j.B.Radius;
            j = j.Next;
          }
          else
          {
            if (Intersects(k.B, nc.B))
            {
              na = k;
              na.Next = nb;
              nb.Previous = na;
              --i; // Nothing yet added, try again !
              retry = true;
              break;
            }
            skSum += k.B.Radius; // Distance in visiting direction !?
            k = k.Previous;
          }
        } while (j != k.Next);

        if (retry)
        {
          continue;
        }

        // Add the new bubble between nodes na and nb
        nc.Previous = na;
        nc.Next = nb;
        na.Next = nb.Previous = nc;
        // A good start for continuing with the next new bubble!
        nb = nc;

        // We have a valid insertion. Now check if there is a better place for
        // subsequently inserting the next new bubble by finding a node with least
        // "distance index" from the new bubble..
        double mindist = DistanceIndexFromNext(na);
        while ((nc = nc.Next) != nb)
        {
          var distance = DistanceIndexFromNext(nc);
          if (distance < mindist)
          {
            na = nc;
            mindist = distance;
          }
        }
        // We got our new bubble position !
        nb = na.Next;
      }

      // The layout is completed now.
      // Return a list of all bubbles that form our "caravan of bubbles"
      // - not for caclucating distances, but for dealing with coordinates!

      var circle = new List<Bubble>();
      circle.Add(nb.B);
      nc = nb;
      while ((nc = nc.Next) != nb)
      {
        circle.Add(nc.B);
      }

      return circle;
    }
  }
}
