using System;

namespace QuanoLix
{
	/// <summary>
	/// Numeric helpers of the diagram geometry and the equation solvers.
	/// </summary>
	public static partial class AlfaMath
	{
		/// <summary>Tolerance of the coordinate comparisons (rounding of computed points).</summary>
		private const double Tolerance = 1e-9;

		/// <summary>
		/// The real n-th root of x. For a negative x and an odd n the root is negative
		/// (Xroot(-8, 3) = -2); Math.Pow alone gives NaN there.
		/// </summary>
		public static double Xroot(double x, double n)
		{
			if (x < 0)
			{
				return -Math.Pow(-x, 1.0 / n);
			}
			return Math.Pow(x, 1.0 / n);
		}

		/// <summary>
		/// True when point lies in the rectangle spanned by the two ends (both included): for a point
		/// on the line through them, whether it is one of the ends or lies between them.
		/// </summary>
		public static bool IsSameOrBetween(AlfaDPoint point, AlfaDPoint end1, AlfaDPoint end2)
		{
			return IsSameOrBetween(point.X, end1.X, end2.X) && IsSameOrBetween(point.Y, end1.Y, end2.Y);
		}

		private static bool IsSameOrBetween(double value, double bound1, double bound2)
		{
			double min = Math.Min(bound1, bound2);
			double max = Math.Max(bound1, bound2);
			return value >= min - Tolerance && value <= max + Tolerance;
		}

		/// <summary>
		/// Shifts the angle (radians) by whole turns into [0, 2*PI]: -PI/2 becomes 3*PI/2, 5*PI
		/// becomes PI. NaN and infinite angles are returned unchanged.
		/// </summary>
		public static double To2PiInterval(double angle)
		{
			if (double.IsNaN(angle) || double.IsInfinity(angle))
			{
				return angle;
			}
			double turn = 2 * Math.PI;
			if (angle >= 0 && angle <= turn)
			{
				return angle;
			}
			double result = angle % turn;
			if (result < 0)
			{
				result += turn;
			}
			return result;
		}
	}
}
