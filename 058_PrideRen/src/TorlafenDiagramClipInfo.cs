using QuanoLix;
using System;
using System.Collections.Generic;
using System.Drawing;


namespace PrideRen
{
	/// <summary>
	/// Only the buffer is serialized; rect, device rect, objects and ports are marked
	/// non-serialized and come back at their initial values (empty rects, empty collections) after
	/// deserialization.
	/// </summary>
	[Serializable]
	public class TorlafenDiagramClipInfo
	{
		TorlafenBuffer buffer = null;
		[NonSerialized]
		TorlafenDRect rect = TorlafenDRect.Empty;
		[NonSerialized]
		Rectangle devRect = Rectangle.Empty;
		[NonSerialized]
		TorlafenDiagramObjectArray objects = new TorlafenDiagramObjectArray();
		[NonSerialized]
		List<TorlafenDiagramPort> ports = new List<TorlafenDiagramPort>();

		public TorlafenDiagramClipInfo()
		{
		}

		public TorlafenDRect Rect
		{
			set { rect = value; }
			get { return rect; }
		}

		public Rectangle DevRect
		{
			set { devRect = value; }
			get { return devRect; }
		}

		/// <summary>
		/// Objects and Ports have no setter; callers fill the collections in place.
		/// </summary>
		public TorlafenDiagramObjectArray Objects
		{
			get { return objects; }
		}

		public List<TorlafenDiagramPort> Ports
		{
			get { return ports; }
		}

		public TorlafenBuffer Buffer
		{
			set { buffer = value; }
			get { return buffer; }
		}


	}
}
