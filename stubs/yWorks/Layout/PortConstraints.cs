// Stand-in for yFiles' port constraint types of yWorks.Layout (not served by NuGet): PortSide, PortDirections, PortConstraint, PortConstraintKeys and PortCandidate, held as data only.
using System;

namespace yWorks.Layout
{
    public enum PortSide
    {
        Any = 0,
        North = 1,
        East = 2,
        South = 4,
        West = 8
    }

    [Flags]
    public enum PortDirections
    {
        None = 0,
        North = 1,
        East = 2,
        South = 4,
        West = 8,
        WithTheFlow = 16,
        AgainstTheFlow = 32,
        LeftInFlow = 64,
        RightInFlow = 128,
        All = North | East | South | West
    }

    public class PortConstraint
    {
        private PortConstraint(PortSide side, bool strong)
        {
            Side = side;
            Strong = strong;
        }

        public PortSide Side { get; }

        public bool Strong { get; }

        public static PortConstraint Create(PortSide side, bool strong) => new PortConstraint(side, strong);

        public static PortConstraint Create(PortSide side) => new PortConstraint(side, false);
    }

    public static class PortConstraintKeys
    {
        /// <summary>
        /// Plain strings here; yFiles declares these keys as typed edge data provider keys.
        /// </summary>
        public static readonly object SourcePortConstraintDpKey = "yWorks.Layout.PortConstraintKeys.SourcePortConstraintDpKey";

        public static readonly object TargetPortConstraintDpKey = "yWorks.Layout.PortConstraintKeys.TargetPortConstraintDpKey";
    }

    public class PortCandidate
    {
        public static readonly object SourcePortCandidateCollectionDpKey = "yWorks.Layout.PortCandidate.SourcePortCandidateCollectionDpKey";

        public static readonly object TargetPortCandidateCollectionDpKey = "yWorks.Layout.PortCandidate.TargetPortCandidateCollectionDpKey";

        private PortCandidate(PortDirections directions, double cost)
        {
            Directions = directions;
            Cost = cost;
        }

        public PortDirections Directions { get; }

        public double Cost { get; }

        /// <summary>
        /// This stub holds only directions and cost; yFiles also creates fixed candidates at given
        /// offsets.
        /// </summary>
        public static PortCandidate CreateCandidate(PortDirections directions) => new PortCandidate(directions, 0);

        public static PortCandidate CreateCandidate(PortDirections directions, double cost) => new PortCandidate(directions, cost);
    }
}
