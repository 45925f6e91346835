/*
 * Holds a report definition: the names of data columns that supply images, colors, borders, lines,
 * legends, links and headers, plus display flags, lane sizes and colors, queries and indicator
 * rules, and converts all of it to and from XML. CustomReportBaseDef keeps the column names and
 * flags and maps them to attributes; DynamicLaneReportDef adds layout values, two child lists and
 * the enclosing element. Reading runs ReadXml(string), then Reset, then ReadXml(XmlReader), then
 * the virtual ReadAttributes chain, then child Query and IndicatorRule elements. Writing runs
 * WriteXml(), then WriteXml(writer), then the WriteAttributes chain, then the children. Several
 * attributes are skipped on write when they equal their Reset value, so reading relies on Reset
 * having run first.
 */
using System;
using System.Drawing;
using System.Collections;
using System.Xml;
using System.IO;
using System.Text;
using AlfaCore;
using QuanoLix;
using PrideRen;

namespace ITPlanSolution
{
    /// <summary>
    /// Summary for CustomReportBaseDef.
    /// </summary>
    public class CustomReportBaseDef : ICustomReportBaseDef
	{	
		//fill policy of indications
		protected bool bShowMultipleIndicators;
		/// <summary>
		/// bShowMultipleIndicators and fillPolicy have no initializers, so a new instance holds
		/// false and the enum's zero value until Reset runs; Reset sets fillPolicy to LeftAlign
		/// explicitly.
		/// </summary>
		protected IndicatorFillPolicy fillPolicy;

		//image cell or icon support
		protected string imageColumn="";
		/// <summary>
		/// Each column field holds a column name as raw text taken from XML; an empty string means
		/// the column is not set, and WriteAttributes then leaves that attribute out.
		/// </summary>
		protected string viewColumn="";
		protected string tooltipColumn="";

		//color for the body of the shape
		protected string colorColumn="";

		//border specification
		protected string borderWidthColumn="";
		protected string borderColorColumn="";
		protected string borderStyleColumn="";
		protected string borderRoundColumn="";
		
		//line specification
		protected string lineWidthColumn="";
		protected string lineColorColumn="";
		protected string lineStyleColumn="";
		protected string lineStartCapColumn="";
		protected string lineEndCapColumn="";
		protected string lineTextColumn="";
		protected string lineTextColorColumn="";
		
		//group draw object for same entry (Swimlane or timeline report def)
		protected string legendEntryColumn="";
		protected string legendGroupColumn="";

		//see link info
		protected string fromColumn="";
		protected string toColumn="";
		protected string linkDirectionColumn="";
		
		//see link info
		protected string columnRefColumn="";
		protected string rowRefColumn="";

		//see swimlane info
		protected string headerImageColumn="";
		protected string headerValueColumn="";
		protected string relItemRefColumn="";
		
		// For verification class report def with a reference to the itemclass object.  
		protected string iconColumn="";

		/// <summary>
		/// The three Show flags start true here and in Reset, and WriteAttributes always writes
		/// them, whatever their value.
		/// </summary>
		protected bool bShowClassIcon=true;
		protected bool bShowIndicator=true;
		protected bool bShowLegend=true;

		/// <summary>
		/// The constructor does not call Reset; the field initializers give the Reset values except
		/// for the two indicator fields above.
		/// </summary>
		public CustomReportBaseDef()
		{
		}

		public bool ShowLegend{get{return bShowLegend;} set{bShowLegend=value;}}
		public bool ShowClassIcon{get{return bShowClassIcon;} set{bShowClassIcon=value;}}
		public bool ShowIndicator{get{return bShowIndicator;} set{bShowIndicator=value;}}
		public bool ShowMultipleIndicators{get{return bShowMultipleIndicators;} set{bShowMultipleIndicators=value;}}

		public IndicatorFillPolicy FillPolicy{get{return fillPolicy;} set{fillPolicy=value;}}


		public string ImageColumn{get{return imageColumn;}set{imageColumn=value;}}
		public string ViewColumn{get{return viewColumn;}set{viewColumn=value;}}
		public string TooltipColumn{get{return tooltipColumn;}set{tooltipColumn=value;}}

		public string ColorColumn{get{return colorColumn;}set{colorColumn=value;}}

		//border properties
		public string BorderColorColumn{get{return borderColorColumn;}set{borderColorColumn=value;}}
		public string BorderWidthColumn{get{ return borderWidthColumn;}set{borderWidthColumn=value;}}
		public string BorderStyleColumn{get{ return borderStyleColumn;}set{borderStyleColumn=value;}}
		public string BorderRoundColumn{get{ return borderRoundColumn;}set{borderRoundColumn=value;}}
		//line properties
		public string LineColorColumn{get{return lineColorColumn;}set{lineColorColumn=value;}}
		public string LineWidthColumn{get{ return lineWidthColumn;}set{lineWidthColumn=value;}}
		public string LineStyleColumn{get{ return lineStyleColumn;}set{lineStyleColumn=value;}}
		public string LineStartCapColumn{get{ return lineStartCapColumn;}set{lineStartCapColumn=value;}}
		public string LineEndCapColumn{get{return lineEndCapColumn;}set{lineEndCapColumn=value;}}
		public string LineTextColumn{get{ return lineTextColumn;}set{lineTextColumn=value;}}
		public string LineTextColorColumn{get{ return lineTextColorColumn;}set{lineTextColorColumn=value;}}

		public string LegendGroupColumn{get{return legendGroupColumn;}set{legendGroupColumn=value;}}
		public string LegendEntryColumn{get{return legendEntryColumn;}set{legendEntryColumn=value;}}

		public string FromColumn{get{return fromColumn;}set{fromColumn=value;}}
		public string ToColumn{get{return toColumn;}set{toColumn=value;}}
		public string LinkDirectionColumn{get{return linkDirectionColumn;}set{linkDirectionColumn=value;}}
		
		public string ColumnRefColumn{get{return columnRefColumn;}set{columnRefColumn=value;}}
		public string RowRefColumn{get{return rowRefColumn;}set{rowRefColumn=value;}}

		public string HeaderImageColumn{get{return headerImageColumn;}set{headerImageColumn=value;}}
		public string HeaderValueColumn{get{return headerValueColumn;}set{headerValueColumn=value;}}
		public string RelItemRefColumn{get{return relItemRefColumn;}set{relItemRefColumn=value;}}

		public string IconColumn{get{return iconColumn;}set{iconColumn=value;}}

		/// <summary>
		/// Restores the values that WriteAttributes treats as defaults and may omit, which is what
		/// makes omitted attributes read back correctly. An override must call base.Reset to keep
		/// these defaults.
		/// </summary>
		public virtual void Reset()
		{
			bShowLegend=true;
			bShowClassIcon=true;
			bShowIndicator=true;
			bShowMultipleIndicators=false;
			fillPolicy=IndicatorFillPolicy.LeftAlign;

			imageColumn="";
			viewColumn="";
			tooltipColumn="";

			colorColumn="";

			borderWidthColumn="";
			borderColorColumn="";
			borderStyleColumn="";
			borderRoundColumn="";

			lineWidthColumn="";
			lineColorColumn="";
			lineStyleColumn="";
			lineStartCapColumn="";
			lineEndCapColumn="";
			lineTextColumn="";
			lineTextColorColumn="";

			legendEntryColumn="";
			legendGroupColumn="";

			fromColumn="";
			toColumn="";
			linkDirectionColumn="";

			columnRefColumn="";
			rowRefColumn="";

			headerImageColumn="";
			headerValueColumn="";
			relItemRefColumn="";

			iconColumn="";
		}

		/// <summary>
		/// Visits every attribute by index and matches its name exactly, with case; unknown names
		/// are ignored so a subclass can make its own pass over the same attributes. A field whose
		/// attribute is absent keeps its current value, so callers reset first.
		/// </summary>
		public virtual void ReadAttributes(XmlReader reader)
		{
			for (int a=0; a<reader.AttributeCount; a++) 
			{
				reader.MoveToAttribute(a);
				switch (reader.Name) 
				{
					case "ShowClassIcon":
					{
						// XmlConvert.ToBoolean accepts "true", "false", "1" and "0"; any other
						// text throws, the empty catch swallows it, and the flag keeps its prior
						// value.
						try{bShowClassIcon=XmlConvert.ToBoolean(reader.Value);}catch{}
						break;
					}
					case "ShowIndicator":
					{
						try{bShowIndicator=XmlConvert.ToBoolean(reader.Value);}catch{}
						break;
					}
					case "ShowMultipleIndicators":
					{
						try{bShowMultipleIndicators=XmlConvert.ToBoolean(reader.Value);}catch{}
						break;
					}
					case "FillPolicy":
					{
						// Enum.Parse here is case-sensitive and also accepts a numeric string; an
						// unknown name throws into the empty catch and fillPolicy stays unchanged.
						try{fillPolicy=(IndicatorFillPolicy)Enum.Parse(typeof(IndicatorFillPolicy),reader.Value);}catch{}
						break;
					}
					case "ShowLegend":
					{
						try{bShowLegend=XmlConvert.ToBoolean(reader.Value);}catch{}
						break;
					}
					// Column attributes are copied verbatim without checks, so an attribute with
					// an empty value leaves the same state as a missing one.
					case "IMAGECOL":
						imageColumn=reader.Value;
						break;
					case "VIEWCOL":
						viewColumn=reader.Value;
						break;
					case "TOOLTIPCOL":
						tooltipColumn=reader.Value;
						break;
					case "COLORCOL":
						colorColumn=reader.Value;
						break;
					case "BORDERWIDTHCOL":
						borderWidthColumn=reader.Value;
						break;
					case "BORDERCOLORCOL":
						borderColorColumn=reader.Value;
						break;
					case "BORDERSTYLECOL":
						borderStyleColumn=reader.Value;
						break;
					case "BORDERROUNDCOL":
						borderRoundColumn=reader.Value;
						break;
					case "LINEWIDTHCOL":
						lineWidthColumn=reader.Value;
						break;
					case "LINECOLORCOL":
						lineColorColumn=reader.Value;
						break;
					case "LINESTYLECOL":
						lineStyleColumn=reader.Value;
						break;
					case "LINESTARTCAPCOL":
						lineStartCapColumn=reader.Value;
						break;
					case "LINEENDCAPCOL":
						lineEndCapColumn=reader.Value;
						break;
					case "LINETEXTCOL":
						lineTextColumn=reader.Value;
						break;
					case "LINETEXTCOLORCOL":
						lineTextColorColumn=reader.Value;
						break;
					case "LEGENDGROUPCOL":
						legendGroupColumn=reader.Value;
						break;
					case "LEGENDENTRYCOL":
						legendEntryColumn=reader.Value;
						break;
					case "FROMCOL":
						fromColumn=reader.Value;
						break;
					case "TOCOL":
						toColumn=reader.Value;
						break;
					case "LINKDIRCOL":
						linkDirectionColumn=reader.Value;
						break;
					case "COLUMNREFCOL":
						columnRefColumn=reader.Value;
						break;
					case "ROWREFCOL":
						rowRefColumn=reader.Value;
						break;
					case "HEADERVALCOL":
						headerValueColumn=reader.Value;
						break;
					case "HEADERIMAGECOL":
						headerImageColumn=reader.Value;
						break;
					case "RELITEMREFCOL":
						relItemRefColumn=reader.Value;
						break;		
					case "ICONCOL":
						iconColumn=reader.Value;
						break;			
				}
			}
		}

		/// <summary>
		/// Booleans are written in XmlConvert form, "true" or "false", which ReadAttributes parses
		/// back.
		/// </summary>
		public virtual void WriteAttributes(AlfaXmlWriter writer)
		{
			writer.WriteAttributeString("ShowLegend",XmlConvert.ToString(bShowLegend));
			writer.WriteAttributeString("ShowClassIcon",XmlConvert.ToString(bShowClassIcon));
			writer.WriteAttributeString("ShowIndicator",XmlConvert.ToString(bShowIndicator));
			// ShowMultipleIndicators is written only when true and FillPolicy only when not
			// LeftAlign; both match the Reset values, so omitting them still round-trips.
			if (bShowMultipleIndicators) writer.WriteAttributeString("ShowMultipleIndicators",XmlConvert.ToString(bShowMultipleIndicators));
			if (fillPolicy!=IndicatorFillPolicy.LeftAlign) writer.WriteAttributeString("FillPolicy",fillPolicy.ToString());

			// An empty column name is skipped; any other value is written under the same uppercase
			// attribute name that ReadAttributes matches.
			if (imageColumn!="") writer.WriteAttributeString("IMAGECOL",imageColumn);
			if (viewColumn!="") writer.WriteAttributeString("VIEWCOL",viewColumn);
			if (tooltipColumn!="") writer.WriteAttributeString("TOOLTIPCOL",tooltipColumn);

			if (colorColumn!="") writer.WriteAttributeString("COLORCOL",colorColumn);
			
			if (borderWidthColumn!="") writer.WriteAttributeString("BORDERWIDTHCOL",borderWidthColumn);
			if (borderColorColumn!="") writer.WriteAttributeString("BORDERCOLORCOL",borderColorColumn);
			if (borderStyleColumn!="") writer.WriteAttributeString("BORDERSTYLECOL",borderStyleColumn);
			if (borderRoundColumn!="") writer.WriteAttributeString("BORDERROUNDCOL",borderRoundColumn);

			if (lineWidthColumn!="") writer.WriteAttributeString("LINEWIDTHCOL",lineWidthColumn);
			if (lineColorColumn!="") writer.WriteAttributeString("LINECOLORCOL",lineColorColumn);
			if (lineStyleColumn!="") writer.WriteAttributeString("LINESTYLECOL",lineStyleColumn);
			if (lineStartCapColumn!="") writer.WriteAttributeString("LINESTARTCAPCOL",lineStartCapColumn);
			if (lineEndCapColumn!="") writer.WriteAttributeString("LINEENDCAPCOL",lineEndCapColumn);
			if (lineTextColumn!="") writer.WriteAttributeString("LINETEXTCOL",lineTextColumn);
			if (lineTextColorColumn!="") writer.WriteAttributeString("LINETEXTCOLORCOL",lineTextColorColumn);
			
			if (legendGroupColumn!="") writer.WriteAttributeString("LEGENDGROUPCOL",legendGroupColumn);
			if (legendEntryColumn!="") writer.WriteAttributeString("LEGENDENTRYCOL",legendEntryColumn);

			if (fromColumn!="") writer.WriteAttributeString("FROMCOL",fromColumn);
			if (toColumn!="") writer.WriteAttributeString("TOCOL",toColumn);
			if (linkDirectionColumn!="") writer.WriteAttributeString("LINKDIRCOL",linkDirectionColumn);
			
			if (columnRefColumn!="") writer.WriteAttributeString("COLUMNREFCOL",columnRefColumn);
			if (rowRefColumn!="") writer.WriteAttributeString("ROWREFCOL",rowRefColumn);

			if (headerImageColumn!="") writer.WriteAttributeString("HEADERIMAGECOL",headerImageColumn);
			if (headerValueColumn!="") writer.WriteAttributeString("HEADERVALCOL",headerValueColumn);
			if (relItemRefColumn!="") writer.WriteAttributeString("RELITEMREFCOL",relItemRefColumn);

			if (iconColumn!="") writer.WriteAttributeString("ICONCOL",iconColumn);
		}
	}

	/// <summary>
	/// Summary for DynamicLaneReportDef.
	/// </summary>
	public class DynamicLaneReportDef : CustomReportBaseDef, IAlfaXmlSerializable
	{	
		/// <summary>
		/// XMLTAG is the element name WriteXml(writer) opens and ReadXml(string) searches for;
		/// XmlElementTag returns it.
		/// </summary>
		public const string XMLTAG="DynamicLaneReportDef";
		public string XmlElementTag{get{return XMLTAG;}}

		/// <summary>
		/// name and startIndent are neither reset nor serialized, so they keep their values across
		/// Reset and ReadXml.
		/// </summary>
		string name="";
		Size startIndent=new Size(5,5);
		protected VerticalAlignment alignment;

		protected int itemSpacing=2;
		/// <summary>
		/// Padding is kept in a Rectangle whose Left, Top, Right and Bottom are the four edges:
		/// FromLTRB(2, 2, 2, 2) gives X=2, Y=2, Width=0, Height=0, so Right = X + Width = 2.
		/// </summary>
		protected Rectangle itemPadding=Rectangle.FromLTRB(2, 2, 2, 2);
		protected int itemHeight=10;
		protected int itemLaneWidth=50;
		protected int linkLaneWidth=100;
		protected int captionFontSize=10;

		/// <summary>
		/// Color.Empty means no color is set; WriteAttributes writes these four colors only when
		/// they differ from it.
		/// </summary>
		protected Color itemLaneColor=Color.Empty;
		protected Color linkLaneColor=Color.Empty;
		protected Color linkColor=Color.Empty;
		protected Color linkTextColor=Color.Empty;

		protected Color captionBackColor=Color.White;

		/// <summary>
		/// Both lists are created once and only cleared by Reset, so references handed out by
		/// IndicatorRules and Queries stay valid across reads and see the clearing.
		/// </summary>
		NameableObjectArray indicatorRules=new NameableObjectArray();
		protected ReportQueryDefArray queries=new ReportQueryDefArray();

		public DynamicLaneReportDef()
		{
		}

		public Color ItemLaneColor{get{return itemLaneColor;}set{itemLaneColor=value;}}
		public Color LinkLaneColor{get{return linkLaneColor;}set{linkLaneColor=value;}}
		public Color LinkColor{get{return linkColor;}set{linkColor=value;}}
		public Color LinkTextColor{get{return linkTextColor;}set{linkTextColor=value;}}

		public string Name{get{return name;}set{name=value;}}
		public int ItemLaneWidth{get{return itemLaneWidth;} set{itemLaneWidth=value;}}
		public int LinkLaneWidth{get{return linkLaneWidth;} set{linkLaneWidth=value;}}
		public int CaptionFontSize{get{return captionFontSize;} set{captionFontSize=value;}}
		public VerticalAlignment Alignment{get{return alignment;} set{alignment=value;}}

		public int ItemSpacing{get{return itemSpacing;} set{itemSpacing=value;}}

		public int ItemHeight{get{return itemHeight;} set{itemHeight=value;}}
		public Rectangle ItemPadding { get{return itemPadding;} set{itemPadding=value;}}
		/// <summary>
		/// A new MarginsDesign is built on every get, bound to this instance and to the literal
		/// "ItemPadding".
		/// </summary>
		public MarginsDesign ItemPaddingDesign { get{return new MarginsDesign(this, "ItemPadding");}}

		public Size StartIndent{get {return startIndent;} set{startIndent=value;}}

		/// <summary>
		/// Getter-only, so callers change the lists in place. WriteXml casts each IndicatorRules
		/// element to ReportIndicatorRule, so any other object type there makes writing throw.
		/// </summary>
		public NameableObjectArray IndicatorRules{get{return indicatorRules;}}
		public ReportQueryDefArray Queries {get{return queries;}}

		public Color CaptionBackColor{get{return captionBackColor;} set{captionBackColor=value;}}

		/// <summary>
		/// Calls the base first so the column defaults are restored too, then resets lane values
		/// and empties both child lists.
		/// </summary>
		public override void Reset ()
		{
			base.Reset ();
			itemLaneColor=Color.Empty;
			linkLaneColor=Color.Empty;
			linkColor=Color.Empty;
			linkTextColor=Color.Empty;
			alignment=VerticalAlignment.Top;

			itemSpacing=2;
			itemPadding=Rectangle.FromLTRB(2, 2, 2, 2);
			itemHeight=10;
			itemLaneWidth=50;
			linkLaneWidth=100;
			captionFontSize=10;

			captionBackColor=Color.White;

			indicatorRules.Clear();
			queries.Clear();
		}

		/// <summary>
		/// Always starts from Reset, so an empty string yields a default definition. The parser
		/// gets no XmlResolver, so external references in the text are not resolved.
		/// </summary>
		public void ReadXml(string aDef)
		{
			Reset();
			if (aDef=="") return;
			
			XmlTextReader tr=null;
			StringReader strreader=null;
			try
			{
				strreader=new StringReader(aDef);
				tr=new XmlTextReader(strreader);
				tr.XmlResolver=null;
				// Elements with other names are passed over while their children are still
				// visited, so the definition may sit inside a wrapper element; the first
				// EndElement reached in this loop ends parsing.
				while(tr.Read()) 
				{
					switch(tr.NodeType) 
					{
						case XmlNodeType.Element:
							if(tr.Name==XMLTAG) ReadXml(tr);
							break;						
						case XmlNodeType.EndElement:
							return;
					}
				}
			}
			finally
			{
				// Both readers are closed in finally, so they are released even when parsing
				// throws; the exception itself still reaches the caller.
				if (strreader!=null) strreader.Close();
				if (tr!=null) tr.Close();
			}
		}

		/// <summary>
		/// Lets the base read its attributes first, then makes a second pass over the same
		/// attributes for this class's names; each pass ignores the names the other handles.
		/// </summary>
		public override void ReadAttributes(XmlReader reader)
		{
			base.ReadAttributes(reader);

			for (int a=0; a<reader.AttributeCount; a++) 
			{
				reader.MoveToAttribute(a);
				switch (reader.Name) 
				{
					case "CaptionFontSize":
					{
						// Integers go through XmlConvert.ToInt32, so text that is not a plain
						// integer in range throws into the empty catch and the old value stays.
						try{captionFontSize=XmlConvert.ToInt32(reader.Value);}catch{}
						break;
					}
					case "LinkLaneWidth":
					{
						try{linkLaneWidth=XmlConvert.ToInt32(reader.Value);}catch{}
						break;
					}
					case "ItemLaneWidth":
					{
						try{itemLaneWidth=XmlConvert.ToInt32(reader.Value);}catch{}
						break;
					}
					case "ItemLaneColor":
					{
						// ColorTranslator.FromHtml accepts "#RRGGBB" and color names such as
						// "Red", the forms ColorTranslator.ToHtml produces on write.
						try{itemLaneColor=ColorTranslator.FromHtml(reader.Value);}catch{}
						break;
					}
					case "LinkLaneColor":
					{
						try{linkLaneColor=ColorTranslator.FromHtml(reader.Value);}catch{}
						break;
					}
					case "LinkColor":
					{
						try{linkColor=ColorTranslator.FromHtml(reader.Value);}catch{}
						break;
					}
					case "LinkTextColor":
					{
						try{linkTextColor=ColorTranslator.FromHtml(reader.Value);}catch{}
						break;
					}
					case "Alignment":
					{
						// Alignment is parsed with case; an unknown name leaves the previous
						// alignment.
						try{alignment=(VerticalAlignment)Enum.Parse(typeof(VerticalAlignment),reader.Value);}catch{}
						break;
					}
					case "ItemSpacing":
					{
						try{itemSpacing=XmlConvert.ToInt32(reader.Value);}catch{}
						break;
					}
					case "ItemPadding":
							// This case has no try; ParseEdgeRectangle is handed the Reset padding
							// of 2, 2, 2, 2 as its second argument.
							itemPadding=AttributeManager.ParseEdgeRectangle(reader.Value, Rectangle.FromLTRB(2, 2, 2, 2));
							break;
					case "ItemHeight":
					{
						try{itemHeight=XmlConvert.ToInt32(reader.Value);}catch{}
						break;
					}
					case "CaptionBackColor":
					{
						try{captionBackColor=AlfaColorTranslator.FromHtml(reader.Value);}catch{}
						break;
					}
				}
			}
		}

		/// <summary>
		/// Expects the reader on the definition's start element. The attribute passes leave it on
		/// an attribute, so it moves back to the element before testing IsEmptyElement; a
		/// self-closing element has no children and returns at once.
		/// </summary>
		public void ReadXml(XmlReader reader)
		{
			ReadAttributes(reader);

			reader.MoveToElement(); //Moves the reader back to the element node.
			if(reader.IsEmptyElement) return;

			while (reader.Read())
			{
				switch(reader.NodeType) 
				{
					case XmlNodeType.Element:
						// Children are dispatched by name and appended in document order; Query
						// becomes a ReportQueryDef, IndicatorRule a ReportIndicatorRule, and other
						// start tags are skipped.
						if(reader.Name=="Query")
						{
							ReportQueryDef query=new ReportQueryDef();
							query.ReadXml(reader);
							queries.Add(query);
						}
						if(reader.Name=="IndicatorRule")
						{
							ReportIndicatorRule item=new ReportIndicatorRule();
							item.ReadXml(reader);
							indicatorRules.Add(item);
						}
						break;						
					// The loop ends at the first EndElement it meets, so each child's ReadXml must
					// consume its own end tag; the end tag of a non-empty child with another name
					// also ends the read.
					case XmlNodeType.EndElement:
						return;
				}
			}
		}

		/// <summary>
		/// Writes into a MemoryStream as UTF-8, flushes so every byte reaches the stream, rewinds
		/// to position 0 and decodes the bytes back into a string; StreamReader by default skips a
		/// byte-order mark if one was written.
		/// </summary>
		public string WriteXml()
		{
			MemoryStream stream=new MemoryStream();
			AlfaXmlWriter writer=new AlfaXmlWriter(stream, Encoding.UTF8);
			WriteXml(writer);
			writer.Flush();
			stream.Position=0;

			StreamReader strreader=new StreamReader(stream, Encoding.UTF8);
			string aDef=strreader.ReadToEnd();
			strreader.Close();
			writer.Close();
			return aDef;
		}

		/// <summary>
		/// After the base attributes, spacing, padding, height, alignment, both lane widths and
		/// caption font size are always written; the four lane and link colors only when not Empty.
		/// </summary>
		public override void WriteAttributes(AlfaXmlWriter writer)
		{
			base.WriteAttributes(writer);

			writer.WriteAttributeString("ItemSpacing",XmlConvert.ToString(itemSpacing));
			// Padding is written as "Left, Top, Right, Bottom", so the default becomes "2, 2, 2,
			// 2", the text ParseEdgeRectangle receives on read.
			writer.WriteAttributeString("ItemPadding",XmlConvert.ToString(itemPadding.Left)+", "+XmlConvert.ToString(itemPadding.Top)+", "+XmlConvert.ToString(itemPadding.Right)+", "+XmlConvert.ToString(itemPadding.Bottom));

			writer.WriteAttributeString("ItemHeight",XmlConvert.ToString(itemHeight));			

			writer.WriteAttributeString("Alignment",alignment.ToString());

			if (itemLaneColor!=Color.Empty) writer.WriteAttributeString("ItemLaneColor",ColorTranslator.ToHtml(itemLaneColor));
			if (linkLaneColor!=Color.Empty) writer.WriteAttributeString("LinkLaneColor",ColorTranslator.ToHtml(linkLaneColor));
			if (linkColor!=Color.Empty) writer.WriteAttributeString("LinkColor",ColorTranslator.ToHtml(linkColor));
			if (linkTextColor!=Color.Empty) writer.WriteAttributeString("LinkTextColor",ColorTranslator.ToHtml(linkTextColor));

			writer.WriteAttributeString("ItemLaneWidth",XmlConvert.ToString(itemLaneWidth));
			writer.WriteAttributeString("LinkLaneWidth",XmlConvert.ToString(linkLaneWidth));
			writer.WriteAttributeString("CaptionFontSize",XmlConvert.ToString(captionFontSize));

			// CaptionBackColor is written only when it is not White, its Reset value. It uses
			// TorlafenColorTranslator in both directions, not ColorTranslator. The two must stay
			// paired.
			if (captionBackColor!=Color.White) writer.WriteAttributeString("CaptionBackColor",AlfaColorTranslator.ToHtml(captionBackColor));
		}

		/// <summary>
		/// Attributes are written right after the start tag because an XML writer cannot add
		/// attributes once child content has begun. Queries come before indicator rules, but the
		/// reader dispatches children by name, so their order is not needed for reading.
		/// </summary>
		public void WriteXml(AlfaXmlWriter writer)
		{
			writer.WriteStartElement(XMLTAG);

			WriteAttributes(writer);

			for (int a=0; a<queries.Count; a++)	queries[a].WriteXml(writer);
			for (int a=0; a<indicatorRules.Count; a++)	((ReportIndicatorRule)indicatorRules[a]).WriteXml(writer);

			writer.WriteEndElement();
		}

		/// <summary>
		/// Builds a new ArrayList holding the same rule objects: adding to or removing from it
		/// leaves indicatorRules unchanged, while changes to a rule show in both.
		/// </summary>
		public ArrayList GetIndicatorRules()
		{
			ArrayList indis=new ArrayList();
			for (int j=0; j<indicatorRules.Count; j++)	indis.Add(indicatorRules[j]);
			return indis;
		}
	}
}
