/*
 * Defines the property-grid side of portfolio connector settings and the query definition that
 * supplies their rows. PortfolioConnectionsTemplate lists the editable column-name members in one
 * group, and their member names match the properties of PortfolioReportConnectorsDef.
 * PortfolioConnectionsDescriptor shows those members for such a def and hides the four caption
 * members until LabelsSupported is set to true. ReportQueryDefBase stores a query string and
 * exposes it through two editor properties that trim on assignment. It round-trips that string
 * through XML as the CDATA content of an element named by the subclass's XmlElementTag.
 */
using System;
using System.ComponentModel;
using QuanoLix;
using QuanoLix.Cryptography;
using AlfaCore;
using PrideRen;
using MibeNor;

namespace ITPlanSolution
{
	public class PortfolioConnectionsTemplate
	{
		#region Shared members
		/// <summary>
		/// Every attribute below uses this group name, so all sixteen members appear under one grid
		/// group.
		/// </summary>
		private const string ConnectionsDataGroupName = "Connections Data";
		[AlfaDMember("Start Reference Column","StartRefColumn",Group= ConnectionsDataGroupName) ]
        public int StartRefColumn;
		[AlfaDMember("End Reference Column", "EndRefColumn", Group = ConnectionsDataGroupName) ]
        public int EndRefColumn;
		[AlfaDMember("Line Style Column", "LineStyleColumn", Group = ConnectionsDataGroupName) ]
        public int LineStyleColumn;
		[AlfaDMember("Line Weight Column", "WeightColumn", Group = ConnectionsDataGroupName) ]
        public int WeightColumn;
		[AlfaDMember("Line Color Column", "LineColorColumn", Group = ConnectionsDataGroupName) ]
        public int LineColorColumn;
		[AlfaDMember("Start Arrow Style Column", "StartArrowStyleColumn", Group = ConnectionsDataGroupName) ]
        public int StartArrowStyleColumn;
		[AlfaDMember("End Arrow Style Column", "EndArrowStyleColumn", Group = ConnectionsDataGroupName) ]
        public int EndArrowStyleColumn;
		[AlfaDMember("Tooltip Column","TooltipColumn",Group= ConnectionsDataGroupName) ]
        public int TooltipColumn;
		[AlfaDMember("Link Reference Column","LinkRefColumn",Group= ConnectionsDataGroupName) ]
        public int LinkRefColumn;
		[AlfaDMember("View Column","ViewColumn",Group= ConnectionsDataGroupName) ]
        public int ViewColumn;
		[AlfaDMember("Legend Group Column","LegendGroupColumn",Group= ConnectionsDataGroupName) ]
        public int LegendGroupColumn;
		[AlfaDMember("Legend Text Column","LegendTextColumn",Group= ConnectionsDataGroupName) ]
        public int LegendTextColumn;
		[AlfaDMember("Caption Column","CaptionColumn",Group= ConnectionsDataGroupName) ]
        public int CaptionColumn;
		[AlfaDMember("Caption Foregroupnd Color Column","CaptionForeColorColumn",Group= ConnectionsDataGroupName) ]
        public int CaptionForeColorColumn;
		[AlfaDMember("Caption Background Color Column","CaptionBackColorColumn",Group= ConnectionsDataGroupName) ]
        public int CaptionBackColorColumn;
		[AlfaDMember("Caption Border Color Column","CaptionBorderColorColumn",Group= ConnectionsDataGroupName) ]
        public int CaptionBorderColorColumn;
		#endregion
	}
	public class PortfolioConnectionsDescriptor : AlfaObjDescriptor
	{
        #region private members
        /// <summary>
        /// These are the members shown or hidden together by LabelsSupported; they match the
        /// template's second attribute arguments for the caption members.
        /// </summary>
        private static readonly string[] _labelRelatedMembers = new string[] { "CaptionColumn", "CaptionForeColorColumn", "CaptionBackColorColumn", "CaptionBorderColorColumn" };
        /// <summary>
        /// Starts false, so a newly built descriptor hides the caption members.
        /// </summary>
        private bool _areLabelsSupported = false;
        #endregion

        #region constructors
        public PortfolioConnectionsDescriptor(IAlfaPropertyGrid aGrid, PortfolioReportConnectorsDef anObject,
            AlfaObjDescriptor aParent)
			: base(aGrid,anObject, "Connectors Description",
			       "ITPlanSolution.PortfolioConnectionsTemplate,ITPlan",
			       aParent)
		{
            this.SetMembersVisibility();
        }
        #endregion

        #region public properties
        public bool LabelsSupported
        {
            // Write-only: each assignment re-applies visibility at once, even when the value is
            // unchanged.
            set
            {
                this._areLabelsSupported = value;
                this.SetMembersVisibility();
            }
        }
        #endregion

        #region private functions
        private void SetMembersVisibility()
        {
            SetMemberVisible(_labelRelatedMembers, _areLabelsSupported);
        }
        #endregion
    }
    public class PortfolioConnectionsQueryDef : ReportQueryDefBase
    {
        #region Consts
        public const string XMLTAG = "PortfolioConnectionsQuery";
        #endregion

        #region overrides
        public override string XmlElementTag => XMLTAG;
        #endregion
    }
	public abstract class ReportQueryDefBase : IReportQuery, IAlfaXmlSerializable
	{
        #region properties
        public string Name { get; set; } = String.Empty;
        public string Query { get; set; } = String.Empty;
        #endregion

        #region virtual
		/// <summary>
		/// Both editor properties read and write the same Query, so an edit made through one shows
		/// in the other. Setting trims surrounding whitespace, and a null value throws on Trim.
		/// </summary>
		public string NativeSqlEditor
		{
			get 
			{
				return Query;
			}
            set
            {
			    Query = value.Trim();
		    }
		}
        public string AQLEditor
		{
			get 
			{
				return Query;
			}
            set
            {
			    Query = value.Trim();
		    }
		}
 
        #endregion
        #region Xml Methods
        public abstract string XmlElementTag { get; }

        /// <summary>
        /// Moves back to the element node first. An empty element leaves Query as it was; otherwise
        /// nodes are read up to the first end tag. Each CDATA value, untrimmed, replaces Query, so
        /// a later one overwrites an earlier one, and plain text nodes are ignored. Name is neither
        /// read here nor written by WriteXml.
        /// </summary>
        public void ReadXml(System.Xml.XmlReader reader)
        {
            reader.MoveToElement();
            if (!reader.IsEmptyElement)
            {
                while (reader.Read())
                {
                    switch (reader.NodeType)
                    {
                        case System.Xml.XmlNodeType.CDATA:
                            Query = reader.Value;
                            break;

                        // Returning here leaves the reader on this end tag; the end tag of a
                        // nested child element would also stop the loop.
                        case System.Xml.XmlNodeType.EndElement:
                            return;
                    }
                }
            }
        }

        public void WriteXml(AlfaXmlWriter xmlWriter)
        {
            xmlWriter.WriteStartElement(XmlElementTag);
            // An empty Query writes the element with no CDATA, and ReadXml then leaves Query
            // untouched.
            if (!String.IsNullOrEmpty(Query))
                xmlWriter.WriteCData(Query);
            xmlWriter.WriteEndElement();
        }
        #endregion
    }
	public class PortfolioConnectionsQueryDescriptor : ReportQueryBaseDescriptor
	{
		#region constructors
		public PortfolioConnectionsQueryDescriptor(IAlfaPropertyGrid aGrid,IReportQuery anObject)
			: base(aGrid,anObject, "Connections Query")
		{
			base.NameVisible = false;
		}
		#endregion
	}
}
