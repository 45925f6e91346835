using System;

namespace QuanoLix
{
	/// <summary>
	/// Maps logical diagram coordinates onto device coordinates the way a window/viewport pair does:
	/// the logical rectangle (WinOrigin, WinExtent) is shown on the device rectangle (Origin, Extent).
	/// A device value is (logical - WinOrigin) * Extent / WinExtent + Origin.
	/// </summary>
	public class AlfaCoordinateSystem
	{
		public AlfaCoordinateSystem()
		{
		}

		public AlfaCoordinateSystem(AlfaCoordinateSystem aCS)
		{
			Set(aCS);
		}

		/// <summary>Device origin (pixels).</summary>
		public AlfaDPoint Origin { get; set; } = new AlfaDPoint(0, 0);

		/// <summary>Device extent matching WinExtent.</summary>
		public AlfaDSize Extent { get; set; } = new AlfaDSize(100, 100);

		/// <summary>Logical origin.</summary>
		public AlfaDPoint WinOrigin { get; set; } = new AlfaDPoint(0, 0);

		/// <summary>Logical extent matching Extent.</summary>
		public AlfaDSize WinExtent { get; set; } = new AlfaDSize(100, 100);

		/// <summary>Device units per logical unit along X.</summary>
		public double ScaleX
		{
			get { return WinExtent.Width == 0 ? 1.0 : Extent.Width / WinExtent.Width; }
		}

		/// <summary>Device units per logical unit along Y.</summary>
		public double ScaleY
		{
			get { return WinExtent.Height == 0 ? 1.0 : Extent.Height / WinExtent.Height; }
		}

		public void Set(AlfaCoordinateSystem aCS)
		{
			if (aCS == null)
				return;
			Origin = aCS.Origin;
			Extent = aCS.Extent;
			WinOrigin = aCS.WinOrigin;
			WinExtent = aCS.WinExtent;
		}

		public AlfaDPoint ToDev(AlfaDPoint aLogPoint)
		{
			return new AlfaDPoint((aLogPoint.X - WinOrigin.X) * ScaleX + Origin.X, (aLogPoint.Y - WinOrigin.Y) * ScaleY + Origin.Y);
		}

		public AlfaDPoint ToLog(AlfaDPoint aDevPoint)
		{
			double sx = ScaleX, sy = ScaleY;
			return new AlfaDPoint((aDevPoint.X - Origin.X) / (sx == 0 ? 1.0 : sx) + WinOrigin.X,
				(aDevPoint.Y - Origin.Y) / (sy == 0 ? 1.0 : sy) + WinOrigin.Y);
		}
	}
}
