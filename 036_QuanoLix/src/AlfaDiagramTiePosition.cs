using System;

namespace QuanoLix
{
	/// <summary>
	/// Where a text box is tied to a line: Position is the index of the line point that starts the
	/// segment, -1 when the box is not tied, or a predefined anchor (-2 start, -3 centre, -4 end).
	/// Distance is the fraction of the segment from that point, Angle the box's angle and
	/// OrtoDistance its distance from the line, at right angles to it.
	/// </summary>
	public class AlfaDiagramTiePosition
	{
		public const int NotTied = -1;
		public const int StartAnchor = -2;
		public const int CenterAnchor = -3;
		public const int EndAnchor = -4;

		public AlfaDiagramTiePosition()
		{
		}

		public AlfaDiagramTiePosition(AlfaDiagramTiePosition anInfo)
		{
			Position = anInfo.Position;
			Distance = anInfo.Distance;
			Angle = anInfo.Angle;
			OrtoDistance = anInfo.OrtoDistance;
		}

		public int Position { get; set; } = NotTied;
		public double Distance { get; set; }
		public double Angle { get; set; }
		public double OrtoDistance { get; set; }

		/// <summary>
		/// True when Position is one of the predefined anchors, which follow the line when its
		/// points are added or removed.
		/// </summary>
		public bool HasPredefinedPosition()
		{
			return Position == StartAnchor || Position == CenterAnchor || Position == EndAnchor;
		}

		/// <summary>
		/// The index of the line point that a position stands for on a line of aPointsCount
		/// points: the first point for the start anchor, the start of the middle segment for the
		/// centre anchor, the last point for the end anchor; other indices are kept within the
		/// line. NotTied stays NotTied.
		/// </summary>
		public static int ToPointIndex(int aPosition, int aPointsCount)
		{
			if (aPosition == NotTied)
				return NotTied;
			int last = Math.Max(aPointsCount - 1, 0);
			switch (aPosition)
			{
				case StartAnchor:
					return 0;
				case CenterAnchor:
					return last / 2;
				case EndAnchor:
					return last;
			}
			if (aPosition < 0)
				return 0;
			return Math.Min(aPosition, last);
		}
	}
}
