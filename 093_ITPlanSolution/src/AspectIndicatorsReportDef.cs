/*
 * Holds the settings of an aspect indicators report and moves them to and from XML. Scalar options
 * travel as attributes of one element named by XMLTAG, and the three query lists travel as
 * optional child elements. The string overload of ReadXml finds that element and hands the
 * positioned reader to the reader overload, which fills the properties in place. WriteXml emits
 * the same layout.
 */
using QuanoLix;
using AlfaCore;
using System;
using System.Xml;

namespace ITPlanSolution {
	// Aspect indicators report definition
	public class AspectIndicatorsReportDef:IAlfaXmlSerializable {

		public const string XMLTAG = "AspectIndicatorsReportDef";

		// Indicator type queries array
		public PrideRen.ReportQueryDefArray IndicatorTypeQueries {get;set;} = new PrideRen.ReportQueryDefArray();
		// Aspect queries array
		public PrideRen.ReportQueryDefArray AspectQueries {get;set;} = new PrideRen.ReportQueryDefArray();
		// Objects queries array
		public PrideRen.ReportQueryDefArray ObjectQueries {get;set;} = new PrideRen.ReportQueryDefArray();

		public enum ReportLayoutType:byte {
			Compact = 1, Tree = 2
		}

		public ReportLayoutType ReportLayout {get; set;} = ReportLayoutType.Compact;

		public enum IndicatorGroupingType:byte {ByAspect=1, ByIndicatorType=2}
		public IndicatorGroupingType IndicatorGrouping {get;set;} = IndicatorGroupingType.ByAspect;

		public string XmlElementTag => XMLTAG;

		public string ImageColumn {get;set;} = "";

		public bool CommentVisible {get;set;} = true;

		public bool LastUpdateVisible {get;set;} = true;

		public bool SingleObject {get;set;} = false;

		public bool ObjectLeading {get;set;} = true;

		public bool ShowAsIcon {get;set;} = false;

		protected string GetXMLTAG() {
			return XMLTAG;
		}

		public void ReadXml(string anXml) {
			// Null, empty or whitespace input leaves every property at its current value.
			if(String.IsNullOrWhiteSpace(anXml)) return;
			using(var lReader=new System.IO.StringReader(anXml)) {
				using (var lXmlReader=new XmlTextReader(lReader)){
					// Clearing the resolver stops the reader from fetching external entities or
					// DTDs that the text references.
					lXmlReader.XmlResolver=null;
					while(lXmlReader.Read()) {
						switch(lXmlReader.NodeType){
							case XmlNodeType.Element:
								if(lXmlReader.Name==XMLTAG) ReadXml(lXmlReader);
							break;
							// The first closing tag ends the scan, so only a report element met
							// before any end tag is read. After a nested read the reader sits on
							// the report's own end tag, and the next Read moves past it.
							case XmlNodeType.EndElement:
								return;
						}
					}
				}
			}
		}

		public void ReadXml(System.Xml.XmlReader reader) {
			//read attributes
			string lAttrName;
			// Attributes are matched by exact name and unknown ones are skipped. A value that
			// fails to parse leaves that property unchanged.
			for (int i = 0; i < reader.AttributeCount; i++) {
				reader.MoveToAttribute(i);
				lAttrName=reader.Name;
				switch(lAttrName) {
					case "ImageColumn":
						ImageColumn=reader.Value;
						break;
					case "ReportLayout":
						ReportLayoutType lReportLayout;
						// This TryParse overload is case-sensitive, so "Tree" as written by
						// WriteXml parses but "tree" is ignored.
						if(Enum.TryParse<ReportLayoutType>(reader.Value, out lReportLayout)) ReportLayout=lReportLayout;
						break;
					case "IndicatorGrouping":
						IndicatorGroupingType lIndicatorGrouping;
						if(Enum.TryParse<IndicatorGroupingType>(reader.Value, out lIndicatorGrouping)) IndicatorGrouping=lIndicatorGrouping;
						break;
					case "SingleObject":
						try{
							// XmlConvert.ToBoolean accepts true, false, 1 and 0. Other text
							// throws, and the empty catch keeps the old value.
							SingleObject=XmlConvert.ToBoolean(reader.Value);
						}catch {}
						break;
					case "CommentVisible":
						try{
							CommentVisible=XmlConvert.ToBoolean(reader.Value);
						}catch {}
						break;
					case "LastUpdateVisible":
						try{
							LastUpdateVisible=XmlConvert.ToBoolean(reader.Value);
						}catch {}
						break;
					case "ObjectLeading":
						try{
							ObjectLeading=XmlConvert.ToBoolean(reader.Value);
						}catch {}
						break;
					case "ShowAsIcon":
						try{
							ShowAsIcon=XmlConvert.ToBoolean(reader.Value);
						}catch {}
						break;
				}
			}

			//read element data
			reader.MoveToElement();
            // The attribute loop leaves the reader on an attribute node, so it is moved back to
            // the element before IsEmptyElement is checked. A self-closing element carries
            // attributes only.
            if (reader.IsEmptyElement) {			
	            return;
            }
			
			// The first pass sees the report element itself, which no inner case matches. Each
			// later Read advances, and query list elements are passed with the existing array to
			// ReadQueryListXml.
			do {
				switch(reader.NodeType){
					case XmlNodeType.Element:
						switch(reader.Name) {
							case "AspectQueries":
								PrideRen.ReportQueryDefArray.ReadQueryListXml(reader, AspectQueries);
							break;
							case "IndicatorTypeQueries":
								PrideRen.ReportQueryDefArray.ReadQueryListXml(reader, IndicatorTypeQueries);
							break;
							case "ObjectQueries":
								PrideRen.ReportQueryDefArray.ReadQueryListXml(reader, ObjectQueries);
							break;
						}
						break;
					case XmlNodeType.EndElement:
					    // Returning here leaves the reader on the report's end tag for the caller.
					    if(reader.Name==XMLTAG) return;
						break;
				}
			}while(reader.Read());
		}

		public void WriteXml(AlfaXmlWriter writer) {
			writer.WriteStartElement(XMLTAG);

			writer.WriteAttributeString("ImageColumn", ImageColumn.ToString());
			// Enum names, not numbers, are written, which is the form ReadXml parses back.
			writer.WriteAttributeString("ReportLayout", ReportLayout.ToString());
			writer.WriteAttributeString("IndicatorGrouping", IndicatorGrouping.ToString());
			writer.WriteAttributeString("SingleObject", XmlConvert.ToString(SingleObject));
			writer.WriteAttributeString("CommentVisible", XmlConvert.ToString(CommentVisible));
			writer.WriteAttributeString("LastUpdateVisible", XmlConvert.ToString(LastUpdateVisible));
			writer.WriteAttributeString("ObjectLeading", XmlConvert.ToString(ObjectLeading));
			writer.WriteAttributeString("ShowAsIcon", XmlConvert.ToString(ShowAsIcon));
			// An empty list writes no element, so reading that XML back leaves the array as it
			// was.
			if(AspectQueries.Count > 0) {
				writer.WriteStartElement("AspectQueries");
				foreach(PrideRen.ReportQueryDef lItm in AspectQueries) {
					lItm.WriteXml(writer);
				}
				writer.WriteEndElement();
			}
			if(IndicatorTypeQueries.Count>0) {
				writer.WriteStartElement("IndicatorTypeQueries");
				foreach(PrideRen.ReportQueryDef lItm in IndicatorTypeQueries) {
					lItm.WriteXml(writer);
				}
				writer.WriteEndElement();
			}
			if(ObjectQueries.Count>0) {
				writer.WriteStartElement("ObjectQueries");
				foreach(PrideRen.ReportQueryDef lItm in ObjectQueries) {
					lItm.WriteXml(writer);
				}
				writer.WriteEndElement();
			}
			writer.WriteEndElement();
		}

	}
}
