using System.Collections;
using System.Drawing;

namespace QuanoLix
{
	/// <summary>
	/// Hands out the colours of a fixed palette of well distinguishable colours one after the other
	/// (for chart series, diagram objects and the like). After the last colour it starts again
	/// with the first; a new collection always starts with the first colour.
	/// </summary>
	public class ColorCollection
	{
		#region Data members
		private static readonly Color[] palette = new Color[]
		{
			Color.FromArgb (79, 129, 189),
			Color.FromArgb (192, 80, 77),
			Color.FromArgb (155, 187, 89),
			Color.FromArgb (128, 100, 162),
			Color.FromArgb (75, 172, 198),
			Color.FromArgb (247, 150, 70),
			Color.FromArgb (31, 73, 125),
			Color.FromArgb (148, 138, 84),
			Color.FromArgb (255, 192, 0),
			Color.FromArgb (0, 176, 80),
			Color.FromArgb (112, 48, 160),
			Color.FromArgb (0, 112, 192),
			Color.FromArgb (255, 102, 153),
			Color.FromArgb (153, 102, 51),
			Color.FromArgb (102, 204, 204),
			Color.FromArgb (204, 204, 0)
		};
		private int nextIndex;
		#endregion

		//--------------------------------------------------------------------
		/// <summary>
		/// The next colour of the palette, starting again with the first after the last.
		/// </summary>
		public Color NextColor ()
		{
			Color color = palette [nextIndex];
			nextIndex = (nextIndex + 1) % palette.Length;
			return color;
		}
		//--------------------------------------------------------------------
		/// <summary>
		/// The next colour of the palette whose ARGB value (Color.ToArgb) is not a key of
		/// usedColors, or Color.Empty when every colour of the palette is used.
		/// </summary>
		public Color NextColor (Hashtable usedColors)
		{
			if (usedColors == null)
			{
				return NextColor ();
			}
			for (int i = 0; i < palette.Length; i++)
			{
				Color color = NextColor ();
				if (!usedColors.ContainsKey (color.ToArgb ()))
				{
					return color;
				}
			}

			return Color.Empty;
		}
	}
}
