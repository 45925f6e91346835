using System;

namespace QuanoLix
{
	/// <summary>
	/// The attributes of one diagram: the editor options (grid, connections, margins, page format,
	/// autosave ...) that are stored with it, plus the length over which line corners are smoothed.
	/// </summary>
	public class AlfaDiagramAttributes : AlfaDiagramOptions
	{
		private double smoothingLength = 0;
		private bool bBringToFrontSelected = false;

		public AlfaDiagramAttributes()
		{}

		/// <summary>
		/// Length of the rounded part at each corner of a line; 0 draws sharp corners.
		/// </summary>
		public double SmoothingLength
		{
			get
			{
				return smoothingLength;
			}
			set
			{
				smoothingLength = value < 0 ? 0 : value;
			}
		}

		/// <summary>
		/// Selected objects are drawn in front of the others while they are selected.
		/// </summary>
		public bool BringToFrontSelected
		{
			get
			{
				return bBringToFrontSelected;
			}
			set
			{
				bBringToFrontSelected = value;
			}
		}

		/// <summary>
		/// The size unit of the page that the page split shows (the print page Format and Landscape).
		/// </summary>
		public AlfaDiagramFormatSizeUnit PageSizeUnit { get; set; } = AlfaDiagramFormatSizeUnit.Millimeter;

		/// <summary>
		/// The width of the page that the page split shows, in PageSizeUnit.
		/// </summary>
		public double PageWidth { get; set; }

		/// <summary>
		/// The height of the page that the page split shows, in PageSizeUnit.
		/// </summary>
		public double PageHeight { get; set; }

		/// <summary>
		/// Copies every option and the smoothing length from anAttributes, which must not be null.
		/// </summary>
		public void Set(AlfaDiagramAttributes anAttributes)
		{
			base.Set(anAttributes);
			smoothingLength = anAttributes.smoothingLength;
			bBringToFrontSelected = anAttributes.bBringToFrontSelected;
			PageSizeUnit = anAttributes.PageSizeUnit;
			PageWidth = anAttributes.PageWidth;
			PageHeight = anAttributes.PageHeight;
		}
	}
}
