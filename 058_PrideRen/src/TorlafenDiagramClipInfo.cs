/*
 * Carries a diagram clipboard selection: a buffer, a logical and a device rectangle, and the
 * selected objects and ports.
 */
using QuanoLix;
using System;
using System.Collections.Generic;
using System.Drawing;


namespace PrideRen
{
	[Serializable]
	public class AlfaDiagramClipInfo
	{
		AlfaBuffer buffer = null;
		/// <summary>
		/// Only buffer is written when the object is serialized; the NonSerialized fields are not
		/// restored from the stream.
		/// </summary>
		[NonSerialized]
		AlfaDRect rect = AlfaDRect.Empty;
		[NonSerialized]
		Rectangle devRect = Rectangle.Empty;
		[NonSerialized]
		AlfaDiagramObjectArray objects = new AlfaDiagramObjectArray();
		[NonSerialized]
		List<AlfaDiagramPort> ports = new List<AlfaDiagramPort>();

		public AlfaDiagramClipInfo()
		{
		}

		public AlfaDRect Rect
		{
			set { rect = value; }
			get { return rect; }
		}

		public Rectangle DevRect
		{
			set { devRect = value; }
			get { return devRect; }
		}

		public AlfaDiagramObjectArray Objects
		{
			get { return objects; }
		}

		public List<AlfaDiagramPort> Ports
		{
			get { return ports; }
		}

		public AlfaBuffer Buffer
		{
			set { buffer = value; }
			get { return buffer; }
		}


	}
}
