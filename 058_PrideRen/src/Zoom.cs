using System;
using System.Linq;

namespace PrideRen
{
	/// <summary>
	/// Summary description for Zoom.
	/// </summary>
	public class Zoom
	{
		protected int clientSlideRange;
		protected float factor = 1.0f;
		protected float step = 0.1f;
		protected float maxFactor = 2.0f; // max double width, max double height
		protected float minFactor = 0.1f; // min 1/10 width, min 1/10 height

		public Zoom()
		{
		}

		public float Factor
		{
			set { factor = value; }
			get { return factor; }
		}

		public float Step
		{
			set { step = value; }
			get { return step; }
		}

		public float Max
		{
			set { maxFactor = value; }
			get { return maxFactor; }
		}

		public float Min
		{
			set { minFactor = value; }
			get { return minFactor; }
		}

		public int ClientSlideRange
		{
			set { clientSlideRange = value; }
			get { return clientSlideRange; }
		}

		/// <summary>
		/// Compares whole percentages, and the limit is Max + Step, so zooming in is allowed while
		/// Factor &lt; Max. ZoomIn then clamps. Example: with factor 1.95 and step 0.1, 205 &lt;
		/// 210, so ZoomIn sets factor to 2.0.
		/// </summary>
		public bool CanZoomIn()
		{
			// Allowing little imperfections with multiplications/divisions
			return (int) Math.Round((factor + step) * 100) < (int) Math.Round((maxFactor + step) * 100, 0);
		}

		public bool CanZoomOut()
		{
			// Mirror of CanZoomIn: allowed while Factor > Min, and ZoomOut clamps to Min.
			return (int) Math.Round((factor - step) * 100) > (int) Math.Round((minFactor - step) * 100);
		}

		/// <summary>
		/// Returns whether the factor actually changed.
		/// </summary>
		public bool ResetZoom()
		{
			bool zoomed = factor != 1f;
			factor = 1f;
			return zoomed;
		}

		public virtual bool ZoomIn()
		{
			bool bZoomed = CanZoomIn();
			if (bZoomed)
				factor = Math.Min(maxFactor, factor + step);

			return bZoomed;
		}
		public virtual bool ZoomOut()
		{
			bool bZoomed = CanZoomOut();
			if (bZoomed)
				factor = Math.Max(minFactor, factor - step);

			return bZoomed;
		}
		/// <summary>
		/// Values outside [Min, Max] are ignored. Returns false then, and also when the factor is
		/// already equal.
		/// </summary>
		public virtual bool ZoomTo(float aNewZoomFactor)
		{
			bool bZoomed = false;
			if (aNewZoomFactor >= minFactor && aNewZoomFactor <= maxFactor)
			{
				if (factor != aNewZoomFactor)
				{
					factor = aNewZoomFactor;
					bZoomed = true;
				}
			}
			return bZoomed;
		}
	}
}
