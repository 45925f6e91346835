using System.Collections.Generic;

namespace TelbeVo {
	/// <summary>
	/// A diagram as the browser's diagram script reads it: size, unit, counters, pixels per
	/// millimetre, arrow lengths, objects, toolbox templates, images, attributes, page split and
	/// the ids of the selected objects; relids is the object order the browser sends back.
	/// </summary>
	public class DiagramJS {
		public double width;
		public double height;
		public string sizeUnit = "mm";
		public int objCount;
		public bool modified;
		public int uidCounter;
		public int pxmm;
		public int minobj;
		public int shsize;
		public bool pixelUnits;
		public int[] arrLen;
		public List<DiagramObjectJS> objects = new List<DiagramObjectJS>();
		public List<DiagramObjectJS> templates = new List<DiagramObjectJS>();
		public List<DImage> images = new List<DImage>();
		public DiagramAttributesJS Attributes = new DiagramAttributesJS();
		public PageSplitAttributesJS PageSplitAttributes = new PageSplitAttributesJS();
		public List<string> RelativeIds = new List<string>();
		public List<string> relids;
		/// <summary>
		/// The unique ids of the objects the browser deleted; a diagram sent in chunks collects those of every chunk.
		/// </summary>
		public List<string> Deleted = new List<string>();
		/// <summary>
		/// The space the browser's diagram script leaves between a shape's edge and its text, across
		/// (hor) and down (vert); null (the default) leaves the script's own padding.
		/// </summary>
		public int? horTextPadding;
		public int? vertTextPadding;
	}
}
