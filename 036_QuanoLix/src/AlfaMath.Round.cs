using System;

namespace QuanoLix
{
	public static partial class AlfaMath
	{
		/// <summary>
		/// The value rounded to the nearest whole number (a half to the even neighbour).
		/// </summary>
		public static double Round(double value)
		{
			return Math.Round(value);
		}
	}
}
