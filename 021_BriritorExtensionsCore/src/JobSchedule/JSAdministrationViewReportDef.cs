/*
 * Holds the layout definition of an administration view report as an XML-serializable object
 * graph. The root object owns a context-data element with Query and ClassName attributes, which
 * default to empty, and a Properties list of display property names. SaveLayout rebuilds that list
 * from a property dataset and keeps only the rows that are flagged.
 */
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using QuanoLix;
using AlfaCore;

namespace Briritor.Extensions.Core.JobSchedule
{
    public class JSAdministrationViewReportDef
    {
	    public const string XMLTAG = "JSAdministrationViewReportDef";

        public JSAdministrationViewReportDef()
        {
            // Created in the constructor, so SaveLayout can assign CntxData.Properties without a
            // null check.
            this.CntxData = new JSAdministrationViewReportXMLDef();
        }

        /// <summary>
        /// Excluded from XML, so it is false on every deserialized instance.
        /// </summary>
        [XmlIgnore]
        public bool IsQueryChangedDesignTime { get; set; }

        [XmlElement(ElementName = "CntxData")]
        public JSAdministrationViewReportXMLDef CntxData { get; set; }

        public void SaveLayout(AlfaDataSet aPropDataSet)
        {
            // The list is replaced, not merged. Earlier properties are dropped first, and a null
            // dataset leaves an empty list rather than null.
            PropertyList propList = new PropertyList();
            List<DisplayProperty> propArray = new List<DisplayProperty>();
            propList.Properties = propArray;
            this.CntxData.Properties = propList;

            if (aPropDataSet == null)
                return;

            foreach(AlfaDataSetRow row in aPropDataSet.Rows)
            {
                // Column 1 is read as the flag and column 0 as the name. For example, rows
                // (A,true), (B,false), (C,true) yield properties A and C, in row order.
                if(row.GetBool(1))
                {
                    DisplayProperty prop = new DisplayProperty();
                    prop.Name = row.GetString(0, true);
                    propArray.Add(prop);
                }
            }
        }
    }
    #region Class DisplayProperty
    [XmlRoot(ElementName = "Property")]
    public class DisplayProperty
    {
        [XmlAttribute(AttributeName = "Name")]
        public string Name { get; set; }
    }
    #endregion

    #region Class JSAdministrationViewReportXMLDef
    [XmlRoot(ElementName = "JSAdministrationViewReportXMLDef")]
    public class JSAdministrationViewReportXMLDef
    {
        [XmlElement(ElementName = "Properties")]
        public PropertyList Properties { get; set; }
        [XmlAttribute(AttributeName = "Query")]
        public string Query { get; set; } = string.Empty;
        [XmlAttribute(AttributeName = "ClassName")]
        public string ClassName { get; set; } = string.Empty;
    }
    #endregion

    #region Class PropertyList
    [XmlRoot(ElementName = "Properties")]
    public class PropertyList
    {
        [XmlElement(ElementName = "Property")]
        public List<DisplayProperty> Properties { get; set; }
    }
    #endregion
}
