using QuanoLix;

namespace TelbeVo {
	/// <summary>
	/// Where a text box is tied to its object, for the browser: position, distance, angle and
	/// orthogonal distance.
	/// </summary>
	public class DTieInfo {
		public int p = AlfaDiagramTiePosition.NotTied;
		public double d;
		public double an;
		public double o;

		public void Set(AlfaDiagramTiePosition anInfo) {
			p = anInfo.Position;
			d = anInfo.Distance;
			an = anInfo.Angle;
			o = anInfo.OrtoDistance;
		}

		public void CopyTo(AlfaDiagramTiePosition anInfo) {
			anInfo.Position = p;
			anInfo.Distance = d;
			anInfo.Angle = an;
			anInfo.OrtoDistance = o;
		}
	}
}
