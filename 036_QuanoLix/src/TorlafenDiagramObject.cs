/*
 * Defines the long display names and short codes of the standard diagram object kinds, plus the
 * records that carry cross-references between diagram objects. AlfaDiagramObjectCrossRefInfo
 * stores related objects as clip numbers, with -1 meaning none. Fill or FillPort captures these
 * from a live object or port, the buffer and XML methods persist them, and callers such as
 * AlfaDiagramPort.ResolveCrossReferences map the numbers back to objects. A second class holds the
 * same relations as AlfaReference values instead of numbers, and a small struct pairs a marker
 * position with an object action.
 */
using System;
using System.Xml;
using System.Drawing.Printing;
using System.Xml.Serialization;
using System.IO.Compression;
using Newtonsoft.Json;

using QuanoLix;

using QuanoLix.Utilities;


namespace QuanoLix
{
	/// <summary>
	/// Long names of the standard object kinds; each constant has a counterpart with the same
	/// member name in DiagramObjectShortName.
	/// </summary>
	public class StandardDiagramObjects
	{
		public const string Object = "Object";
		public const string NodeBase = "NodeBase";
		public const string Link = "Link";
		public const string InputLink = "Input Link";
		public const string OutputLink = "Output Link";
		public const string IOLink = "Input-Output Link";
		public const string Relation = "Relation";
		public const string Node = "Node";
		public const string Rectangle = "Rectangle";
		public const string Bitmap = "Bitmap";
		public const string Table = "Table";
		public const string Structure = "Structure";
		public const string PolygonObject = "Polygon Object";
		public const string Rhomb = "Rhomb";
		public const string Triangle = "Triangle";
		public const string ArrowRectangle = "Arrow Rectangle";
		public const string DoubleArrowRectangle = "Double Arrow Rectangle";
		public const string Ellipse = "Ellipse";
		public const string Circle = "Circle";
		public const string Aggregate = "Aggregate";
		public const string TextBox = "Text Box";
		public const string Line = "Line";
		public const string UserItem = "User Item";
		public const string Polygon = "Polygon";
		public const string TableAggregate = "Table Aggregate";
		public const string GenericLink = "Generic Link";
		public const string UserLink = "User Link";
		public const string GridGroup = "Grid Group";
		public const string Unknown = "Unknown";
		public const string Icon = "Icon";
		public const string Pool = "Pool";
		public const string DecorBox = "Decoration Box";
	}

	/// <summary>
	/// Short codes for the same kinds; AlfaDiagramNode.ObjectNameShort, for example, returns Node.
	/// </summary>
	public class DiagramObjectShortName
	{
		public const string Object = "OBJ";
		public const string NodeBase = "NB";
		public const string Link = "L";
		public const string InputLink = "IL";
		public const string OutputLink = "OL";
		public const string IOLink = "IOL";
		public const string Relation = "REL";
		public const string Node = "N";
		public const string Rectangle = "RT";
		public const string Bitmap = "BM";
		public const string Table = "T";
		public const string Structure = "ST";
		public const string PolygonObject = "PO";
		public const string Rhomb = "RM";
		public const string Triangle = "TR";
		public const string ArrowRectangle = "AR";
		public const string DoubleArrowRectangle = "DAR";
		public const string Ellipse = "E";
		public const string Circle = "C";
		public const string Aggregate = "AG";
		public const string TextBox = "TB";
		public const string Line = "LN";
		public const string UserItem = "UI";
		public const string Polygon = "POL";
		public const string TableAggregate = "TAG";
		public const string GenericLink = "GL";
		public const string UserLink = "UL";
		public const string GridGroup = "GG";
		public const string Unknown = "UN";
		public const string Icon = "IC";
		public const string Pool = "POOL";
		public const string DecorBox = "DB";
	}

	public class AlfaDiagramObjectCrossRefInfo : IAlfaXmlSerializable
	{
		[JsonIgnore]
		public string XmlElementTag
		{
			get { return "CrossRefInfo"; }
		}

		/// <summary>
		/// Each field holds the clip number of a related object, and -1 means there is no such
		/// object.
		/// </summary>
		private int groupOwner = -1;
		private int attachedBoxTo = -1;
		private int from = -1;
		private int to = -1;
		private int fromPort = -1;
		private int toPort = -1;
		private int inNodeModeContainer = -1;

		public AlfaDiagramObjectCrossRefInfo() {}

		public int GroupOwner { get { return this.groupOwner; } }
		public int AttachedBoxTo { get { return this.attachedBoxTo; } }
		public int From { get { return this.from; } }
		public int To { get { return this.to; } }
		public int FromPort { get { return this.fromPort; } }
		public int ToPort { get { return this.toPort; } }
		public int InNodeModeContainer { get { return inNodeModeContainer; } }

		protected void Reset()
		{
			// Reset runs at the start of Fill, FillPort and ReadXmlAttributes, so no value from an
			// earlier fill survives.
			this.groupOwner = -1;
			this.attachedBoxTo = -1;
			this.from = -1;
			this.to = -1;
			this.fromPort = -1;
			this.toPort = -1;
			this.inNodeModeContainer = -1;
		}

		public void Fill(AlfaDiagramObject fromObj)
		{
			// The group owner is recorded for any object, endpoints and end ports only for links,
			// the attachment only for text boxes, and the containing node only for user items;
			// each value stays -1 when its relation is null.
			Reset();
			if(fromObj.GroupOwner != null)
				this.groupOwner = fromObj.GroupOwner.ClipNumber;

			if(fromObj is AlfaDiagramLink)
			{
				AlfaDiagramLink link = (AlfaDiagramLink)fromObj;
				if(link.From != null)
					this.from = link.From.ClipNumber;
				if(link.To != null)
					this.to = link.To.ClipNumber;
				if (link.FromPort != null)
					this.fromPort = link.FromPort.ClipNumber;
				if (link.ToPort != null)
					this.toPort = link.ToPort.ClipNumber;
			}
			if(fromObj is AlfaDiagramTextBox)
			{
				AlfaDiagramTextBox box = (AlfaDiagramTextBox)fromObj;
				if(box.AttachedTo != null)
					this.attachedBoxTo = box.AttachedTo.ClipNumber;
			}
			if (fromObj is AlfaDiagramUserItem userItem)
			{
				if (userItem.NodeInNodeContainingUserItem != null)
					this.inNodeModeContainer = userItem.NodeInNodeContainingUserItem.ClipNumber;
			}
		}

		public void FillPort(AlfaDiagramPort fromObj)
		{
			// For a port, the owning object goes into the groupOwner slot, and that is the value
			// AlfaDiagramPort.ResolveCrossReferences reads back to find its PortOwner.
			Reset();
			if (fromObj.PortOwner != null)
				this.groupOwner = fromObj.PortOwner.ClipNumber;
		}

		public void PutIntoBuffer(AlfaBuffer buffer)
		{
			// Writes version 500 and six values. inNodeModeContainer is not part of this layout,
			// so GetFromBuffer leaves it at its current value, which is -1 for a new instance.
			int currentBufVersion = 500;
			buffer.Put(currentBufVersion);
			buffer.Put(this.groupOwner);
			buffer.Put(this.attachedBoxTo);
			buffer.Put(this.from);
			buffer.Put(this.to);
			buffer.Put(this.fromPort);
			buffer.Put(this.toPort);
		}

		public void GetFromBuffer(AlfaBuffer buffer)
		{
			// Discards the version int; the six fields must be read in the order PutIntoBuffer
			// wrote them.
			buffer.GetInt();
			this.groupOwner = buffer.GetInt();
			this.attachedBoxTo = buffer.GetInt();
			this.from = buffer.GetInt();
			this.to = buffer.GetInt();
			this.fromPort = buffer.GetInt();
			this.toPort = buffer.GetInt();
		}

		protected virtual void ReadXmlAttributes(XmlReader reader)
		{
			// Attributes absent from the element stay at -1, which matches WriteXmlAttributes,
			// since it omits any value equal to -1.
			Reset();
			string i = reader.GetAttribute("GroupOwner");
			if(i != null)
				this.groupOwner = XmlConvert.ToInt32(i);

			i = reader.GetAttribute("AttachedBoxTo");
			if(i != null)
				this.attachedBoxTo = XmlConvert.ToInt32(i);

			i = reader.GetAttribute("From");
			if(i != null)
				this.from = XmlConvert.ToInt32(i);

			i = reader.GetAttribute("To");
			if(i != null)
				this.to = XmlConvert.ToInt32(i);
			i = reader.GetAttribute("FromPort");
			if (i != null)
				this.fromPort = XmlConvert.ToInt32(i);
			i = reader.GetAttribute("ToPort");
			if (i != null)
				this.toPort = XmlConvert.ToInt32(i);
			i = reader.GetAttribute("InNodeModeContainer");
			if (i != null)
				this.inNodeModeContainer = XmlConvert.ToInt32(i);
		}

		protected virtual void WriteXmlAttributes(AlfaXmlWriter writer)
		{
			if(this.groupOwner != -1)
				writer.WriteAttributeString("GroupOwner", XmlConvert.ToString(this.groupOwner));
			if(this.attachedBoxTo != -1)
				writer.WriteAttributeString("AttachedBoxTo", XmlConvert.ToString(this.attachedBoxTo));
			if(this.from != -1)
				writer.WriteAttributeString("From", XmlConvert.ToString(this.from));
			if(this.to != -1)
				writer.WriteAttributeString("To", XmlConvert.ToString(this.to));
			if (this.fromPort != -1)
				writer.WriteAttributeString("FromPort", XmlConvert.ToString(this.fromPort));
			if (this.toPort != -1)
				writer.WriteAttributeString("ToPort", XmlConvert.ToString(this.toPort));
			if (this.inNodeModeContainer != -1)
				writer.WriteAttributeString("InNodeModeContainer", XmlConvert.ToString(this.inNodeModeContainer));
		}

		public void ReadXml(XmlReader reader)
		{
			this.ReadXmlAttributes(reader);
			if(reader.IsEmptyElement)
				return;
			// For a non-empty element, reads forward past any content to the closing CrossRefInfo
			// tag, so the caller's reader resumes after it.
			while(reader.Read())
			{
				if(reader.NodeType == XmlNodeType.EndElement && reader.Name == XmlElementTag)
				{
					break;
				}
			}
		}
		public void WriteXml(AlfaXmlWriter writer)
		{
			writer.WriteStartElement(XmlElementTag);
			WriteXmlAttributes(writer);
			writer.WriteEndElement();
		}
	}

	/// <summary>
	/// Holds the same group, attachment and endpoint relations as AlfaReference values, with null
	/// meaning none; it has no port or container fields and no persistence methods.
	/// </summary>
	public class AlfaDiagramObjectRefCrossRefInfo
	{
		private AlfaReference groupOwner;
		private AlfaReference attachedBoxTo;
		private AlfaReference from;
		private AlfaReference to;

		public AlfaDiagramObjectRefCrossRefInfo() {}

		public AlfaReference GroupOwner { get { return this.groupOwner; } set { this.groupOwner = value; } }
		public AlfaReference AttachedBoxTo { get { return this.attachedBoxTo; } set { this.attachedBoxTo = value; } }
		public AlfaReference From{ get { return this.from; } set { this.from = value; } }
		public AlfaReference To { get { return this.to; } set { this.to = value; } }

		protected void Reset()
		{
			this.groupOwner = null;
			this.attachedBoxTo = null;
			this.from = null;
			this.to = null;
		}

		public void Fill(AlfaDiagramObject fromObj)
		{
			Reset();
			if(fromObj.GroupOwner != null)
				this.groupOwner = fromObj.GroupOwner.Reference;

			if(fromObj is AlfaDiagramLink)
			{
				AlfaDiagramLink link = (AlfaDiagramLink)fromObj;
				if(link.From != null)
					this.from = link.From.Reference;
				if(link.To != null)
					this.to = link.To.Reference;
			}
			if(fromObj is AlfaDiagramTextBox)
			{
				AlfaDiagramTextBox box = (AlfaDiagramTextBox)fromObj;
				if(box.AttachedTo != null)
					this.attachedBoxTo = box.AttachedTo.Reference;
			}
		}
	}

	/// <summary>
	/// Pairs a point with an action; both are read-only after construction.
	/// </summary>
	public struct AlfaDiagramObjectMarker
	{
		private AlfaDPoint position;
		private AlfaDiagramObjectAction action;

		public AlfaDiagramObjectMarker(AlfaDPoint aPosition, AlfaDiagramObjectAction anAction)
		{
			this.position = aPosition;
			this.action = anAction;
		}

		public AlfaDPoint Position { get { return this.position; } }
		public AlfaDiagramObjectAction Action { get { return this.action; } }
	}
}
