/*
 * ConnectedDiagramDescription pairs a diagram name with a view link and round-trips through XML as
 * one element with two attributes. Its identity is the diagram name alone.
 * ConnectedDiagramDescriptionArray wraps a list of them in its own element. It can find an entry
 * by that identity, report which incoming entries already exist, and merge another list in so that
 * incoming entries replace matching ones. DecorationDescription holds a property name, a position,
 * a text orientation and an index, and reads and writes itself as a "Decoration" element.
 */
using System;
using System.Xml;
using Newtonsoft.Json;
using QuanoLix.Utilities;

namespace QuanoLix
{
	/// <summary>
	/// This class is set by the pair of strings - name of diagram and view link.
	/// Such pair characterises another diagram connected to the current one
	/// and displaid in the tile next to the current.
	/// </summary>
	public class ConnectedDiagramDescription : IAlfaXmlSerializable
	{

		//Fields----------------------

		/// <summary>
		/// The name of diagram, from which this object is connected to the diagram [this]
		/// </summary>
		public string DiagramDef { get; set; } = "";

		/// <summary>
		/// It is the name of view connected to the diagram [this]
		/// The name of this view is displaid in window information field
		/// </summary>
		public string ViewLink { get; set; } = "";

		//Constants-------------------

		public const string XMLTAG = "ConnectedDiagram";


		//Methods---------------------

		public ConnectedDiagramDescription()
		{
		}

		public string XmlElementTag { get { return XMLTAG; } }

		/// <summary>
		/// Only attributes are read. Unknown attribute names are ignored, and missing ones leave
		/// the current values. MoveToElement puts the reader back on the element node, so the
		/// caller's read loop carries on from there.
		/// </summary>
		public void ReadXml( XmlReader reader )
		{
			for( int i = 0; i < reader.AttributeCount; i++ )
			{
				reader.MoveToAttribute(i);
				if( reader.Name == "DiagramDef" )
				{
					DiagramDef = reader.Value;
				}
				else if( reader.Name == "ViewLink" )
				{
					ViewLink = reader.Value;
				}
			}
			reader.MoveToElement();
		}

		public void WriteXml( AlfaXmlWriter xmlWriter )
		{
			xmlWriter.WriteStartElement(XMLTAG);
			xmlWriter.WriteAttributeString("DiagramDef", DiagramDef);
			xmlWriter.WriteAttributeString("ViewLink", ViewLink);
			xmlWriter.WriteEndElement();
		}

		public string ShowName
		{
			// Examples: "Flow" and "Main" give "Flow : Main". An empty DiagramDef with "Main"
			// gives a single space followed by " : Main". Both empty give " ".
			get	{ return (!string.IsNullOrEmpty(DiagramDef) ? DiagramDef : " ")+(!string.IsNullOrEmpty(ViewLink) ? " : "+ViewLink : ""); }
		}

		/// <summary>
		/// Equality and the hash use DiagramDef only, as a case-sensitive comparison, so entries
		/// that differ only in ViewLink count as equal. Find, CompareContent and MergeContent all
		/// depend on this.
		/// </summary>
		public override bool Equals(object obj)
		{
			ConnectedDiagramDescription other = obj as ConnectedDiagramDescription;
			return other != null && DiagramDef.Equals(other.DiagramDef);
		}

		public override int GetHashCode()
		{
			return DiagramDef.GetHashCode();
		}

	}

	public class ConnectedDiagramDescriptionArray :
		System.Collections.Generic.List<ConnectedDiagramDescription>
	{
		public const string XMLTAG = "ConnectedDiagramArray";


		public string XmlElementTag { get { return XMLTAG;	} }

		public ConnectedDiagramDescription Find(ConnectedDiagramDescription obj)
		{
			for( int i = 0; i < base.Count; i++ )
			{
				ConnectedDiagramDescription cd = this[i];
				if( cd.Equals(obj) ) return cd;
			}
			return null;
		}		

		/// <summary>
		/// Clearing first makes a read replace the content instead of appending to it. An empty
		/// element means there are no children. Otherwise nodes are read until the
		/// ConnectedDiagramArray end tag. Only child elements with the ConnectedDiagram tag become
		/// entries; other nodes are passed over.
		/// </summary>
		public void ReadXml( XmlReader reader)
		{
			base.Clear();

			if( reader.IsEmptyElement ) return;	
			bool bDone = false;
			while( !bDone && reader.Read() )
			{
				switch( reader.NodeType )
				{
					case XmlNodeType.Element:
						if( reader.Name == ConnectedDiagramDescription.XMLTAG )
						{
							ConnectedDiagramDescription cd = new ConnectedDiagramDescription();
							cd.ReadXml(reader);
							base.Add(cd);
						}
						break;		
					case XmlNodeType.EndElement:
						if( reader.Name == ConnectedDiagramDescriptionArray.XMLTAG ) bDone = true;
						break;
				}		
			}
		}
		/// <summary>
		/// Each entry writes its own complete child element between the wrapper's start and end
		/// tags.
		/// </summary>
		public void WriteXml( AlfaXmlWriter writer )
		{
			writer.WriteStartElement(XmlElementTag);
			for( int i = 0; i < base.Count; i++ )
			{
				this[i].WriteXml(writer);
			}
			writer.WriteEndElement();
		}

		/// <summary>
		/// Appends the ShowName of every entry in from that already exists here, matched by
		/// DiagramDef, to diffText, each followed by CRLF. Returns true if there was at least one
		/// such overlap. Neither list is modified.
		/// </summary>
		public bool CompareContent(ConnectedDiagramDescriptionArray from, ref string diffText)
		{
			bool bRes = false;
			for( int i = 0; i < from.Count; i++ )
			{
				ConnectedDiagramDescription cd = from[i];
				if( Find(cd) != null )
				{	
					diffText += cd.ShowName + "\r\n";
					bRes = true;
				}
			}
			return bRes;
		}
	
		/// <summary>
		/// For each incoming entry, any equal entry here is removed and the incoming object is
		/// appended. So the incoming ViewLink wins, and the entry moves to the end. The incoming
		/// objects themselves are added, not copies. The result is true whenever from has any
		/// entries.
		/// </summary>
		public bool MergeContent(ConnectedDiagramDescriptionArray from)
		{
			bool bRes = false;
			for( int i = 0; i < from.Count; i++ )
			{
				ConnectedDiagramDescription cd = from[i];
				ConnectedDiagramDescription cdFound = Find(cd);
				if( cdFound != null )
				{
					Remove(cdFound);
				}
				Add(cd);
				bRes = true;
			}
			return bRes;
		}
	}

	public class DecorationDescription : IAlfaXmlSerializable
	{
		public DecorationDescription()
		{
		}
		public DecorationDescription( AlfaDecorationPosition aPosition )
		{
			position = aPosition;
		}
		/// <summary>
		/// The copy takes property, position and orientation. IndexId stays at its default of 0.
		/// </summary>
		public DecorationDescription(DecorationDescription aDecor)
		{
			property = aDecor.property;
			position = aDecor.position;
			orientation = aDecor.orientation;
		}

		[JsonIgnore]
		public string XmlElementTag { get { return "Decoration"; } }

		public int IndexId { get; set; }
		public string Property
		{
			get { return property; }
			set { property = value; }
		}
		public AlfaDecorationPosition Position
		{
			get { return position; }
			set { position = value; }
		}

		[JsonIgnore]
		public string PositionDesign
		{
			get { return position.ToString(); }
			set
			{
				// A value that does not parse as an AlfaDecorationPosition name or number is
				// ignored, and the current position is kept.
				if (Enum.TryParse(value, out AlfaDecorationPosition v))
				{
					position = v;
				}
			}
		}

		public TextOrientation Orientation
		{
			get { return orientation; }
			set { orientation = value; }
		}

		[JsonIgnore]
		public bool IsDefined
		{
			// True for any property other than the empty string.
			get 
			{
				if( property != "" ) return true;
				return false;
			}
		}

		[JsonIgnore]
		public string ShowName
		{
			get
			{
				string name = $"Decoration: {(property.IsEmptyOrNull() ? "???" : property)} {position}";
				return name;
			}
		}
		public override string ToString()
		{
			return ""+(property == "" ? "???" : property)+" "+position+"";
		}

		/// <summary>
		/// Restores only property and position. Position goes to Start, while a fresh object
		/// defaults to Bottom. Orientation and IndexId keep whatever they held.
		/// </summary>
		protected void Reset()
		{
			property = "";
			position = AlfaDecorationPosition.Start;
		}

		/// <summary>
		/// A missing or unparsable Position attribute leaves Start from Reset, not the Bottom
		/// default. A missing Orientation or IndexId keeps its previous value. XmlConvert.ToInt32
		/// throws on text that is not an integer. For a non-empty element, the reader skips ahead
		/// to the Decoration end tag, ignoring any children, and stops on it.
		/// </summary>
		public void ReadXml( System.Xml.XmlReader reader )
		{
			Reset();

			string readStr = reader.GetAttribute("Property");
			if( readStr != null ) property = readStr;

			readStr = reader.GetAttribute("Position");
			if( readStr != null && Enum.TryParse(readStr, out AlfaDecorationPosition readPos) )
				position = readPos;
          
			readStr = reader.GetAttribute("Orientation");
			if( readStr != null && Enum.TryParse(readStr, out TextOrientation readOrient) )
				orientation = readOrient;

			readStr = reader.GetAttribute("IndexId");
			if( readStr != null ) IndexId = XmlConvert.ToInt32(readStr);

			reader.MoveToElement(); // get elements out of its attributes
			if( reader.IsEmptyElement ) return;

			do
			{
				if( reader.NodeType == XmlNodeType.EndElement && reader.Name == "Decoration" )
					break;
			} while( reader.Read() );
		}

		public void WriteXml( AlfaXmlWriter writer )
		{
			writer.WriteStartElement(XmlElementTag);
			writer.WriteAttributeString("Property", property);
			writer.WriteAttributeString("Position", position.ToString());
			writer.WriteAttributeString("Orientation", orientation.ToString());
			// XmlConvert writes IndexId in culture-independent form, matching the
			// XmlConvert.ToInt32 used on read.
			writer.WriteAttributeString("IndexId", XmlConvert.ToString(IndexId));
			writer.WriteEndElement();
		}

		protected string property = "";
		protected AlfaDecorationPosition position = AlfaDecorationPosition.Bottom;
		protected TextOrientation orientation;

	}


}
