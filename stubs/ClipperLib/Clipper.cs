// Part of the stand-in for ClipperLib (Angus Johnson's Clipper 1, not served by NuGet): the
// clipping engine with Clipper 1's calls (AddPath, Execute). It hands the polygon clipping on to
// Clipper2 (Clipper2Lib.Clipper64).
using System;
using System.Collections.Generic;
using C2 = Clipper2Lib;

namespace ClipperLib
{
    /// <summary>
    /// Performs boolean operations (intersection, union, difference, xor) on closed polygons in
    /// integer coordinates. Paths are collected with <see cref="AddPath"/> and kept after
    /// <see cref="Execute"/>, so several operations may run on the same paths.
    /// </summary>
    public class Clipper
    {
        private readonly C2.Paths64 subjects = new C2.Paths64();
        private readonly C2.Paths64 clips = new C2.Paths64();

        /// <summary>
        /// Adds a closed path as subject or clip. Repeated consecutive points are dropped; a path
        /// left with fewer than three points encloses no area and is not added (false, as in
        /// Clipper 1).
        /// </summary>
        /// <param name="pg">The points of the path; the last point joins back to the first.</param>
        /// <param name="polyType">Whether the path is clipped (subject) or clips (clip).</param>
        /// <param name="Closed">Must be true: open paths need Clipper 1's PolyTree output, which
        /// this stand-in does not provide.</param>
        public bool AddPath(List<IntPoint> pg, PolyType polyType, bool Closed)
        {
            if (!Closed)
                throw new NotSupportedException("ClipperLib stand-in: only closed paths are supported.");

            var path = new C2.Path64(pg.Count);
            foreach (var p in pg)
            {
                var q = new C2.Point64(p.X, p.Y);
                if (path.Count == 0 || path[path.Count - 1] != q)
                    path.Add(q);
            }
            // A closing point that repeats the first one adds nothing to a closed path.
            while (path.Count > 1 && path[path.Count - 1] == path[0])
                path.RemoveAt(path.Count - 1);
            if (path.Count < 3)
                return false;

            (polyType == PolyType.ptSubject ? subjects : clips).Add(path);
            return true;
        }

        /// <summary>
        /// Runs the operation on the paths added so far and puts the resulting closed polygons
        /// into <paramref name="solution"/> (cleared first). Outer polygons come out with positive
        /// orientation, holes with negative. Returns false when the clipping fails.
        /// </summary>
        public bool Execute(ClipType clipType, List<List<IntPoint>> solution,
            PolyFillType subjFillType, PolyFillType clipFillType)
        {
            solution.Clear();

            C2.Paths64 subj = subjects;
            C2.Paths64 clip = clips;
            C2.FillRule fillRule = ToFillRule(subjFillType);
            if (subjFillType != clipFillType)
            {
                // Clipper2 takes one fill rule for both sets. Each set is first merged under its
                // own rule into polygons that do not overlap (outer rings positive, holes
                // negative), which NonZero then fills the same way.
                subj = C2.Clipper.Union(subjects, fillRule);
                clip = C2.Clipper.Union(clips, ToFillRule(clipFillType));
                fillRule = C2.FillRule.NonZero;
            }

            var engine = new C2.Clipper64();
            engine.AddSubject(subj);
            engine.AddClip(clip);
            var result = new C2.Paths64();
            if (!engine.Execute(ToClipType(clipType), fillRule, result))
                return false;

            foreach (var path in result)
            {
                var points = new List<IntPoint>(path.Count);
                foreach (var p in path)
                    points.Add(new IntPoint(p.X, p.Y));
                solution.Add(points);
            }
            return true;
        }

        private static C2.ClipType ToClipType(ClipType clipType)
        {
            switch (clipType)
            {
                case ClipType.ctIntersection: return C2.ClipType.Intersection;
                case ClipType.ctUnion: return C2.ClipType.Union;
                case ClipType.ctDifference: return C2.ClipType.Difference;
                case ClipType.ctXor: return C2.ClipType.Xor;
                default: throw new ArgumentOutOfRangeException(nameof(clipType));
            }
        }

        private static C2.FillRule ToFillRule(PolyFillType fillType)
        {
            switch (fillType)
            {
                case PolyFillType.pftEvenOdd: return C2.FillRule.EvenOdd;
                case PolyFillType.pftNonZero: return C2.FillRule.NonZero;
                case PolyFillType.pftPositive: return C2.FillRule.Positive;
                case PolyFillType.pftNegative: return C2.FillRule.Negative;
                default: throw new ArgumentOutOfRangeException(nameof(fillType));
            }
        }
    }
}
