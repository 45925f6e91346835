/*
 * Describes one connection rule for a report: a query string, the names of result columns that
 * supply per-connection values (source and target coordinates and item references, caption, color,
 * dash, line caps, width, legend group and text, click target, anchor positions), and fixed
 * styling values kept alongside them. ReadXml and WriteXml move this state to and from the
 * attributes of a single ConnectionRule element, so a new setting needs a matching branch in both.
 * The static AddToLegend works on already built AlfaConnectionItem objects rather than on the
 * rule: it buckets them by trimmed legend group, collapses items with equal caption and color, and
 * adds one rectangle legend entry per remaining item.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Xml;

using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
	public class ReportConnectionRule: IReportQuery, IAlfaXmlSerializable, INameable
	{
		/// <summary>
		/// Used both as the reported element tag and as the element name WriteXml emits; ReadXml
		/// never checks the element name, so it reads whatever element the reader is on.
		/// </summary>
		public const string XMLTAG = "ConnectionRule";

		private string name = "";
		private string query = "";

		/// <summary>
		/// Each of these holds a column name, not a value; all start empty, and WriteXml writes
		/// every one of them, empty or not, so a round trip keeps them all.
		/// </summary>
		private string xRefFromColumn = string.Empty;
		private string yRefFromColumn = string.Empty;
		private string itemRefFromColumn = string.Empty;
		private string xRefToColumn = string.Empty;
		private string yRefToColumn = string.Empty;
		private string itemRefToColumn = string.Empty;
		private string itemCaptionColumn = string.Empty;
		private string backColorColumn = string.Empty;
		private string dashStyleColumn = string.Empty;
		private string startCapStyleColumn = string.Empty;
		private string endCapStyleColumn = string.Empty;
		private string lineWidthColumn = string.Empty;
		private string legendGroupColumn = string.Empty;
		private string legendTextColumn = string.Empty;
		private string clickableItemRefColumn = string.Empty;
		private string captionAlignmentColumn = string.Empty;
		private string verticalPositionToColumn = string.Empty;
		private string horizontalPositionToColumn = string.Empty;
		private string verticalPositionFromColumn = string.Empty;
		private string horizontalPositionFromColumn = string.Empty;

		/// <summary>
		/// Fixed styling for a new rule until XML or a setter changes it: width 5, blue, caption
		/// above, both ends anchored at center/middle; dashStyle and the two caps start at their
		/// enums' zero value, which for DashStyle is Solid.
		/// </summary>
		private int lineWidth = 5;
		private Color backColor = Color.Blue;
        private DashStyle dashStyle;
		private ReportLineCap startCapStyle;
		private ReportLineCap endCapStyle;
		private CaptionAlignment captionAlignment = CaptionAlignment.Above;
		private VerticalPosition verticalPositionTo = VerticalPosition.Center;
		private HorizontalPosition horizontalPositionTo = HorizontalPosition.Middle;
		private VerticalPosition verticalPositionFrom = VerticalPosition.Center;
		private HorizontalPosition horizontalPositionFrom = HorizontalPosition.Middle;

		#region IAlfaXmlSerializable interface
		public string XmlElementTag
		{
			get { return ReportConnectionRule.XMLTAG; }
		}

		public string Name
		{
			get { return name; }
			set { name = value; }
		}
		/// <summary>
		/// This setter, like ReadXml, stores the text untrimmed, so leading or trailing whitespace
		/// survives; only the two editor properties below trim.
		/// </summary>
		public string Query 	
		{ 
			get {return query;} 
			set { query = value;}
		}
		/// <summary>
		/// Reads settings only from the current element's attributes, matching names
		/// case-sensitively; unknown attributes are skipped and missing ones leave the current
		/// field values in place, so a fresh instance keeps the defaults above for anything absent.
		/// </summary>
		public void ReadXml(XmlReader reader)
		{
			for (int n = 0; n < reader.AttributeCount; ++n)
			{
				reader.MoveToAttribute(n);
				if (reader.Name == "Name")
				{
					this.name = reader.Value;
				}
				else if (reader.Name == "Query")
				{
					this.query = reader.Value;
				}
				else if (reader.Name == "BackColor")
				{
					// A value ColorTranslator cannot parse is swallowed and the previous color
					// stays; names such as "Blue" and forms such as "#FF0000" both parse.
					try
					{
						BackColor = System.Drawing.ColorTranslator.FromHtml(reader.Value);

					}
					catch { }
				}
				else if (reader.Name == "DashStyle")
				{
					// Parsed case-insensitively, so "dash" and "Dash" both work; a bad name is
					// swallowed and the previous style kept.
					try
					{
						DashStyle = (DashStyle)Enum.Parse(typeof(DashStyle), reader.Value, true);
					}
					catch { }

				}
				else if (reader.Name == "LineWidth")
				{
					// Text that is not an integer or overflows Int32 is swallowed and the width
					// keeps its prior value; zero and negative numbers are accepted here and only
					// clamped on write.
					try
					{
						LineWidth = Convert.ToInt32(reader.Value);
					}
					catch { }
				}
				else if (reader.Name == "XRefFromColumn")
				{
					this.XRefFromColumn = reader.Value;
				}
				else if (reader.Name == "YRefFromColumn")
				{
					this.YRefFromColumn = reader.Value;
				}
				else if (reader.Name == "ItemRefFromColumn")
				{
					this.ItemRefFromColumn = reader.Value;
				}
				else if (reader.Name == "XRefToColumn")
				{
					this.XRefToColumn = reader.Value;
				}
				else if (reader.Name == "YRefToColumn")
				{
					this.YRefToColumn = reader.Value;
				}
				else if (reader.Name == "ItemRefToColumn")
				{
					this.ItemRefToColumn = reader.Value;
				}
				else if (reader.Name == "CaptionAlignmentColumn")
				{
					CaptionAlignmentColumn = reader.Value;
				}
				else if (reader.Name == "CaptionAlignment")
				{
					// This parse and the cap and position parses below have no try block and are
					// case-sensitive: an unknown name throws ArgumentException out of ReadXml,
					// with attributes already visited applied and later ones not. Enum.Parse also
					// accepts numeric strings such as "1".
					CaptionAlignment = (CaptionAlignment)Enum.Parse(typeof(CaptionAlignment), reader.Value);
				}
				else if (reader.Name == "ItemCaptionColumn")
				{
					this.ItemCaptionColumn = reader.Value;
				}
				else if (reader.Name == "EndCapStyleColumn")
				{
					this.EndCapStyleColumn = reader.Value;
				}
				else if (reader.Name == "StartCapStyleColumn")
				{
					this.StartCapStyleColumn = reader.Value;
				}
				else if (reader.Name == "LineWidthColumn")
				{
					this.LineWidthColumn = reader.Value;
				}
				else if (reader.Name == "BackColorColumn")
				{
					this.BackColorColumn = reader.Value;
				}
				else if (reader.Name == "DashStyleColumn")
				{
					this.DashStyleColumn = reader.Value;
				}
				else if (reader.Name == "LegendGroupColumn")
				{
					this.LegendGroupColumn = reader.Value;
				}
				else if (reader.Name == "LegendTextColumn")
				{
					this.LegendTextColumn = reader.Value;
				}
				else if (reader.Name == "ClickableItemRefColumn")
				{
					this.ClickableItemRefColumn = reader.Value;
				}
				else if (reader.Name == "VerticalPositionToColumn")
				{
					this.VerticalPositionToColumn = reader.Value;
				}
				else if (reader.Name == "HorizontalPositionToColumn")
				{
					this.HorizontalPositionToColumn = reader.Value;
				}
				else if (reader.Name == "VerticalPositionFromColumn")
				{
					this.VerticalPositionFromColumn = reader.Value;
				}
				else if (reader.Name == "HorizontalPositionFromColumn")
				{
					this.HorizontalPositionFromColumn = reader.Value;
				}              
                else if (reader.Name == "StartCapStyle")
                {
                    StartCapStyle = (ReportLineCap)Enum.Parse(typeof(ReportLineCap), reader.Value);
                }
                else if (reader.Name == "EndCapStyle")
                {
                    EndCapStyle = (ReportLineCap)Enum.Parse(typeof(ReportLineCap), reader.Value);
                }
                else if (reader.Name == "VerticalPositionTo")
                {
                    VerticalPositionTo = (VerticalPosition)Enum.Parse(typeof(VerticalPosition), reader.Value);
                }
                else if (reader.Name == "HorizontalPositionTo")
                {
                    HorizontalPositionTo = (HorizontalPosition)Enum.Parse(typeof(HorizontalPosition), reader.Value);
                }
                else if (reader.Name == "VerticalPositionFrom")
                {
                    VerticalPositionFrom = (VerticalPosition)Enum.Parse(typeof(VerticalPosition), reader.Value);
                }
                else if (reader.Name == "HorizontalPositionFrom")
                {
                    HorizontalPositionFrom = (HorizontalPosition)Enum.Parse(typeof(HorizontalPosition), reader.Value);
                }
            }
			// Moves the reader from the last attribute back to the element node so IsEmptyElement
			// and the Read loop see the element itself.
			reader.MoveToElement();
			// A self-closing element has no end tag, so reading on would consume the following
			// node.
			if (reader.IsEmptyElement)
				return;
			// Skips any content and stops on the first end-element node, leaving the reader
			// positioned on it; child content is never interpreted.
			while (reader.Read())
			{
				if (reader.NodeType == XmlNodeType.EndElement)
					break;
			}
		}
		/// <summary>
		/// Writes one element with every styling and column attribute; only Name and Query are
		/// omitted when empty, and ReadXml then keeps their defaults.
		/// </summary>
		public void WriteXml(AlfaXmlWriter xmlWriter)
		{
			xmlWriter.WriteStartElement(ReportConnectionRule.XMLTAG);

			if (!string.IsNullOrEmpty(this.name))
				xmlWriter.WriteAttributeString("Name", this.name);
			if (!string.IsNullOrEmpty(this.query))
				xmlWriter.WriteAttributeString("Query", this.query);

			// Clamped so a stored width below 1 is written as 1, e.g. 0 or -3 becomes "1"; the
			// field itself is left unchanged.
			xmlWriter.WriteAttributeString("LineWidth", Math.Max(this.LineWidth, 1).ToString());
			// ToHtml writes known colors by name (Color.Blue as "Blue") and others as "#RRGGBB"
			// without alpha, so a semi-transparent color reads back opaque.
			xmlWriter.WriteAttributeString("BackColor", System.Drawing.ColorTranslator.ToHtml(this.BackColor));
			xmlWriter.WriteAttributeString("DashStyle", this.dashStyle.ToString());
			xmlWriter.WriteAttributeString("StartCapStyle", this.StartCapStyle.ToString());
			xmlWriter.WriteAttributeString("EndCapStyle", this.EndCapStyle.ToString());
			xmlWriter.WriteAttributeString("CaptionAlignment", this.CaptionAlignment.ToString());

			xmlWriter.WriteAttributeString("VerticalPositionTo", this.VerticalPositionTo.ToString());
			xmlWriter.WriteAttributeString("HorizontalPositionTo", this.HorizontalPositionTo.ToString());
			xmlWriter.WriteAttributeString("VerticalPositionFrom", this.VerticalPositionFrom.ToString());
			xmlWriter.WriteAttributeString("HorizontalPositionFrom", this.HorizontalPositionFrom.ToString());

			xmlWriter.WriteAttributeString("XRefFromColumn", this.XRefFromColumn);
			xmlWriter.WriteAttributeString("YRefFromColumn", this.YRefFromColumn);
			xmlWriter.WriteAttributeString("ItemRefFromColumn", this.ItemRefFromColumn);
			xmlWriter.WriteAttributeString("XRefToColumn", this.XRefToColumn);
			xmlWriter.WriteAttributeString("YRefToColumn", this.YRefToColumn);
			xmlWriter.WriteAttributeString("ItemRefToColumn", this.ItemRefToColumn);
			xmlWriter.WriteAttributeString("ItemCaptionColumn", this.ItemCaptionColumn);
			xmlWriter.WriteAttributeString("StartCapStyleColumn", this.StartCapStyleColumn);
			xmlWriter.WriteAttributeString("EndCapStyleColumn", this.EndCapStyleColumn);
			xmlWriter.WriteAttributeString("LineWidthColumn", this.LineWidthColumn);
			xmlWriter.WriteAttributeString("BackColorColumn", this.BackColorColumn);
			xmlWriter.WriteAttributeString("DashStyleColumn", this.DashStyleColumn);
			xmlWriter.WriteAttributeString("ClickableItemRefColumn", this.ClickableItemRefColumn);
			xmlWriter.WriteAttributeString("LegendGroupColumn", this.LegendGroupColumn);
			xmlWriter.WriteAttributeString("LegendTextColumn", this.LegendTextColumn);
			xmlWriter.WriteAttributeString("CaptionAlignmentColumn", this.CaptionAlignmentColumn);
			xmlWriter.WriteAttributeString("VerticalPositionToColumn", this.VerticalPositionToColumn);
			xmlWriter.WriteAttributeString("HorizontalPositionToColumn", this.HorizontalPositionToColumn);
			xmlWriter.WriteAttributeString("VerticalPositionFromColumn", this.VerticalPositionFromColumn);
			xmlWriter.WriteAttributeString("HorizontalPositionFromColumn", this.HorizontalPositionFromColumn);

			xmlWriter.WriteEndElement();
		}
		#endregion

		/// <summary>
		/// Picks a display label: the name if set, else the query flattened to one line (CR, LF and
		/// tab each become a space, e.g. "SELECT a\nFROM t" shows as "SELECT a FROM t"), else the
		/// base object text, which is the type's full name.
		/// </summary>
		public override string ToString()
		{
			string s = this.name;
			if (s == "" && query != "")
			{
				s = this.query;
				s = s.Replace('\r', ' ');
				s = s.Replace('\n', ' ');
				s = s.Replace('\t', ' ');
			}
			if (s == "")
				s = base.ToString();

			return s;
		}

		/// <summary>
		/// NativeSqlEditor and AQLEditor are two views of the same query field; both trim on set,
		/// so "  SELECT 1 \n" is stored as "SELECT 1", and setting either changes what the other
		/// and Query return.
		/// </summary>
		public string NativeSqlEditor
		{
			get { return query; }
			set { query = value.Trim(); }
		}
			
		public string AQLEditor
		{
			get { return query; }
			set { query = value.Trim(); }
		}
		
		public Color BackColor
		{
			get { return backColor; }
			set { backColor = value; }
		}

		public DashStyle DashStyle
		{
			get { return dashStyle; }
			set { dashStyle = value; }
		}

		public string LineWidthColumn
		{
			get { return lineWidthColumn; }
			set { lineWidthColumn = value; }
		}

		public string BackColorColumn
		{
			get { return backColorColumn; }
			set { backColorColumn = value; }
		}

		public string DashStyleColumn
		{
			get { return dashStyleColumn; }
			set { dashStyleColumn = value; }
		}

		public string StartCapStyleColumn
		{
			get { return this.startCapStyleColumn; }
			set { this.startCapStyleColumn = value; }
		}

		public string EndCapStyleColumn
		{
			get { return this.endCapStyleColumn; }
			set { this.endCapStyleColumn = value; }
		}

		public string XRefFromColumn
		{
			get { return xRefFromColumn; }
			set { xRefFromColumn = value; }
		}

		public string YRefFromColumn
		{
			get { return yRefFromColumn; }
			set { yRefFromColumn = value; }
		}

		public string ItemRefFromColumn
		{
			get { return itemRefFromColumn; }
			set { itemRefFromColumn = value; }
		}

		public string XRefToColumn
		{
			get { return xRefToColumn; }
			set { xRefToColumn = value; }
		}

		public string YRefToColumn
		{
			get { return yRefToColumn; }
			set { yRefToColumn = value; }
		}

		public string ItemRefToColumn
		{
			get { return itemRefToColumn; }
			set { itemRefToColumn = value; }
		}

		public int LineWidth
		{
			get { return this.lineWidth; }
			set { this.lineWidth = value; }
		}

		public string ItemCaptionColumn
		{
			get { return this.itemCaptionColumn; }
			set { this.itemCaptionColumn = value; }
		}

		public ReportLineCap StartCapStyle
		{
			get { return this.startCapStyle; }
			set { this.startCapStyle = value; }
		}

		public ReportLineCap EndCapStyle
		{
			get { return this.endCapStyle; }
			set { this.endCapStyle = value; }
		}

		public CaptionAlignment CaptionAlignment
		{
			get { return this.captionAlignment; }
			set { this.captionAlignment = value; }
		}

		public string VerticalPositionFromColumn
		{
			get { return this.verticalPositionFromColumn; }
			set { this.verticalPositionFromColumn = value; }
		}

		public string HorizontalPositionFromColumn
		{
			get { return this.horizontalPositionFromColumn; }
			set { this.horizontalPositionFromColumn = value; }
		}

		public string ClickableItemRefColumn
		{
			get { return this.clickableItemRefColumn; }
			set { this.clickableItemRefColumn = value; }
		}

		public string VerticalPositionToColumn
		{
			get { return this.verticalPositionToColumn; }
			set { this.verticalPositionToColumn = value; }
		}

		public string HorizontalPositionToColumn
		{
			get { return this.horizontalPositionToColumn; }
			set { this.horizontalPositionToColumn = value; }
		}

		public VerticalPosition VerticalPositionTo
		{
			get { return verticalPositionTo; }
			set { verticalPositionTo = value; }
		}
		public HorizontalPosition HorizontalPositionTo
		{
			get { return horizontalPositionTo; }
			set { horizontalPositionTo = value; }
		}
		public VerticalPosition VerticalPositionFrom
		{
			get { return verticalPositionFrom; }
			set { verticalPositionFrom = value; }
		}
		public HorizontalPosition HorizontalPositionFrom
		{
			get { return horizontalPositionFrom; }
			set { horizontalPositionFrom = value; }
		}

		public string LegendGroupColumn
		{
			get { return this.legendGroupColumn; }
			set { this.legendGroupColumn = value; }
		}

		public string LegendTextColumn
		{
			get { return this.legendTextColumn; }
			set { this.legendTextColumn = value; }
		}

		public string CaptionAlignmentColumn
		{
			get { return this.captionAlignmentColumn; }
			set { this.captionAlignmentColumn = value; }
		}

		/// <summary>
		/// Adds legend entries for built connection items: groups come from AggregateLegendGroups,
		/// and each group gets one rectangle per distinct caption/color pair, filled with that
		/// item's back color and labeled with its legend text.
		/// </summary>
		public static void AddToLegend(AlfaPOLegend aLegend, ICollection<AlfaConnectionItem> connectionItems)
		{
			// Empty input adds nothing, not even an empty default group.
			if (connectionItems.Count == 0)
				return;

			// Aggregate connectionItems by LegendGroup
			Dictionary<string, HashSet<AlfaConnectionItem>> legendGroups = AggregateLegendGroups(connectionItems);

			foreach (KeyValuePair<string, HashSet<AlfaConnectionItem>> entry in legendGroups)
			{
				// Items whose LegendGroup is empty or whitespace share the "" key after trimming;
				// if the group title comes out blank it is taken from "Connections" instead, so
				// such items still get a titled group.
				string sLegendGroup = Tr.TranslateMM(entry.Key);
				if (string.IsNullOrWhiteSpace(sLegendGroup))
					sLegendGroup = Tr.Translate("Connections");

				AlfaPOLegendGroup legendGroup = aLegend.CreateGroup(sLegendGroup);

				foreach (AlfaConnectionItem connectionItem in entry.Value)
				{
					string sLegendText = Tr.TranslateMM(connectionItem.LegendText);
					AlfaPOLegendItem legendItem = legendGroup.CreateRectangle(sLegendText, connectionItem.BackColor);
					legendItem.Shape = AlfaMilestoneShape.Rectangle;
					legendItem.Text = sLegendText;
				}			
			}
		}

        /// <summary>
        /// Aggregate AlfaConnectionItems by group name
        /// </summary>
        static Dictionary<string, HashSet<AlfaConnectionItem>> AggregateLegendGroups(ICollection<AlfaConnectionItem> rules)
		{
            // One comparer instance serves every group's set, but deduplication happens per group:
            // the same caption and color in two groups yields two legend entries.
            UniqueLegendItem comparer = new UniqueLegendItem();
            Dictionary<string, HashSet<AlfaConnectionItem>> group = new Dictionary<string, HashSet<AlfaConnectionItem>>();

			foreach (AlfaConnectionItem rule in rules)
			{
                // Trimmed so " Net " and "Net" fall into one group.
                string name = rule.LegendGroup.Trim();
                HashSet<AlfaConnectionItem> groupSet;

				if (!group.TryGetValue(name, out groupSet))
				{
					group[name] = groupSet = new HashSet<AlfaConnectionItem>(comparer);
				}

				// Add returns false for a duplicate and keeps the item already present, so the
				// first item seen for a caption/color pair supplies the LegendText and color
				// shown.
				groupSet.Add(rule);
			}
			return group;
		}


        /// <summary>
        /// Compares two AlfaConnectionItems. If the Captions are
        /// the same and the colors are the same, then they're considered
        /// duplicates.
        /// </summary>
        class UniqueLegendItem : IEqualityComparer<AlfaConnectionItem>
        {
            /// <summary>
            /// Captions are compared ordinally and case-sensitively; Color.Equals also compares
            /// name and known-color state, so Color.Blue and Color.FromArgb(0, 0, 255) count as
            /// different and produce two entries.
            /// </summary>
            public bool Equals(AlfaConnectionItem x, AlfaConnectionItem y)
            {
                if (string.Equals(x.Caption, y.Caption) && x.BackColor.Equals(y.BackColor))
                    return true;

                return false;
            }

            /// <summary>
            /// Hashes the caption only, which stays consistent with Equals because equal items
            /// always have equal captions; items differing only in color share a hash and are told
            /// apart by Equals.
            /// </summary>
            public int GetHashCode(AlfaConnectionItem obj)
            {
                return obj.Caption.GetHashCode();
            }
        }
    }
}
