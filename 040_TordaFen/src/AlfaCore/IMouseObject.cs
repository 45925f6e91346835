using System.Drawing;

namespace AlfaCore
{
	/// <summary>
	/// Summary description for IMouseObject.
	/// </summary>
	public interface IMouseObject
	{
		/// <summary>
		/// Hit testing takes a PointF, so coordinates are floating point rather than whole pixels.
		/// </summary>
		bool Contains(PointF aPoint);
		bool Selectable { get; }
		string Hint { set; get; }
	}
}
