/*
 * Holds the rule types used by reports: a base manager that carries the Alfa and report contexts,
 * plus color and size rules with XML round-tripping and legend rendering. The base manager's
 * virtual hooks do nothing, and GetRuleDataSet runs a rule query either through the presentation
 * object or as parameterised SQL against the model source. In both rule families, ObjectQuery
 * rules share one legend group, while each ColorQuery or SizeQuery rule gets its own group built
 * from its GroupColors or GroupSizes list. Those lists are created lazily at runtime and are never
 * serialized. WriteXml omits several attributes that hold their defaults, and ReadXml keeps the
 * current value when an attribute is missing or cannot be parsed.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Xml;

using AlfaCore;
using QuanoLix;
using PrideRen;

namespace ITPlanSolution
{
	/// <summary>
	/// Base class for report rule managers
	/// </summary>
	public class ReportRuleManager
	{
		protected IAlfaContext cntx;
		protected IReportContext reportCntx;
		
		public ReportRuleManager(IAlfaContext aCntx, IReportContext aReportContext)
		{
			cntx = aCntx;
			reportCntx = aReportContext;
		}
		
		public IAlfaContext Cntx
		{
			get { return cntx; }
		}
		
		/// <summary>
		/// The base manager reports itself empty, and Init, InitRules and ApplyRules below do
		/// nothing here.
		/// </summary>
		public virtual bool IsEmpty
		{
			get { return true; }
		}
		
		public virtual void Init()
		{}
		
		public virtual void InitRules(ArrayList rules)
		{}

		public virtual void ApplyRules(ArrayList items)
		{}
		
		/// <summary>
		/// Returns null for a null or empty query. With a presentation object, the query runs
		/// through CustomReportExecutor with the report's base and context references. Without one,
		/// those references are substituted into the SQL first and the result is run directly on
		/// the model source.
		/// </summary>
		protected AlfaDataSet GetRuleDataSet(string aQuery)
		{
			if (String.IsNullOrEmpty(aQuery)) return null;
			
			CustomReportExecutor rep = new CustomReportExecutor(cntx.ModelSource);
			AlfaDataSet ds = null;
			
			if (reportCntx.PresentationObject != null)
			   ds = rep.ExecuteQuery(reportCntx.PresentationObject, aQuery, "", reportCntx.BaseReference, reportCntx.ContextReference);
			else
			{
				aQuery = AlfaSql.GetParametrizedSql(Cntx.ModelSource, aQuery, reportCntx.BaseReference, reportCntx.ContextReference, null);
				ds = Cntx.ModelSource.GetDataSet(aQuery);
			}
			
			return ds;
		}
		
		/// <summary>
		/// Returns null when the report has no presentation object. The current Legend is saved
		/// before CreateLegend and assigned back afterwards, so the presentation object's Legend
		/// property ends up as it was and the new legend is only handed to the caller.
		/// </summary>
		public AlfaPOLegend CreateLegendObject()
		{
			AlfaPOLegend result = null;
			if (reportCntx.PresentationObject != null)
			{
				AlfaPOLegend oldLegend = reportCntx.PresentationObject.Legend;
				result = reportCntx.PresentationObject.CreateLegend();
				reportCntx.PresentationObject.Legend = oldLegend;
			}
			return result;
		}
	}

	/// <summary>
	/// One legend entry's look: a name plus back, fore and border colors, an optional icon and a
	/// class name. Color.Empty marks a color as unset.
	/// </summary>
	public class ReportColorRuleInfo : INameable
	{
		protected string name = "";
		protected Color backColor = Color.Empty;
		protected Color foreColor = Color.Empty;
		protected Color borderColor = Color.Empty;
		protected string icon = string.Empty;
		protected string className = string.Empty;

		public ReportColorRuleInfo()
		{}

		public ReportColorRuleInfo(string aName, Color aBackColor, Color aForeColor)
		{
			name = aName;
			backColor = aBackColor;
			foreColor = aForeColor;
		}

		public ReportColorRuleInfo(string aName, Color aBackColor, Color aForeColor, Color aBorderColor)
		{
			name = aName;
			backColor = aBackColor;
			foreColor = aForeColor;
			borderColor = aBorderColor;
		}

		public string Name
		{
			set {	name = value; }
			get { return name; }
		}

		public Color BackColor
		{
			set {	backColor = value; }
			get { return backColor; }
		}

		public Color ForeColor
		{
			set {	foreColor = value; }
			get { return foreColor; }
		}
		
		public string Icon
		{
			set { icon = value; }
			get { return icon; }
		}

		public string ClassName
		{
			set { className = value; }
			get { return className; }
		}
		
		public Color BorderColor
		{
			set {	borderColor = value; }
			get { return borderColor; }
		}
		
		public override string ToString()
		{
			return GetKeyString(name, ColorTranslator.ToHtml(backColor), ColorTranslator.ToHtml(foreColor), ColorTranslator.ToHtml(borderColor));
		}
		
		/// <summary>
		/// Example: GetKeyString("Done", "#FF0000", "Black", "") gives "{Done}{#FF0000}{Black}{}".
		/// </summary>
		public static string GetKeyString(string aName, string aBackColor, string aForeColor, string aBorderColor)
		{
			return "{" + aName + "}{" + aBackColor + "}{" + aForeColor + "}{" + aBorderColor + "}";
		}
	}

	public class ReportColorRule : ReportColorRuleInfo, IReportQuery, IAlfaXmlSerializable
	{
		public const string XMLTAG = "ColorRule";

		public string XmlElementTag { get { return XMLTAG; } }

		/// <summary>
		/// In AddToLegend, all ObjectQuery rules share one "Colors" group with one entry per rule,
		/// while each ColorQuery rule gets its own group built from its GroupColors.
		/// </summary>
		public enum RuleType:byte { ObjectQuery = 0, ColorQuery = 1 }
		
		private RuleType type = RuleType.ObjectQuery;
		private string query = "";
		/// <summary>
		/// The default of 4 matches the value that WriteXml leaves out of the XML.
		/// </summary>
		private int legendRowItemCount = 4;
		private ArrayList groupColors;
		private Hashtable groupHash;
		
		/// <summary>
		/// One shared font; each legend item receives a clone rather than this instance.
		/// </summary>
		private static Font legendCaptionFont = new Font("Arial", 6, FontStyle.Bold, GraphicsUnit.Point);
		

		public ReportColorRule()
		{
		}
		
		/// <summary>
		/// Gets or sets the legend row element count.
		/// </summary>
		/// <value>The legend row element count.</value>
		public int LegendRowItemCount
		{
			get { return legendRowItemCount; }
			set { legendRowItemCount = value; }
		}
				
		/// <summary>
		/// Gets or sets the query.
		/// </summary>
		/// <value>The query.</value>
		public string Query
		{
			set { query = value; }
			get { return query; }
		}

		public ArrayList GroupColors
		{
			// Created on first access; after ClearRuntimeInfo, the next read returns a new empty
			// list.
			get {
				if (groupColors == null)
				{
					groupColors = new ArrayList();
				}
				return groupColors;
			}
		}
		
		public Hashtable GroupHash
		{
			set { groupHash = value; }
			get { return groupHash; }
		}

		public void ClearRuntimeInfo()
		{
			groupColors = null;
		}

		#region XML serialization

		/// <summary>
		/// Attributes are matched by exact name and unknown ones are ignored. A bad color, type or
		/// number is swallowed, so the field keeps whatever value it had before.
		/// </summary>
		public void ReadXml(System.Xml.XmlReader reader)
		{
			// Read attributes first
			for(int i=0; i < reader.AttributeCount; i++)
			{
				reader.MoveToAttribute(i);
				if (reader.Name == "Name")
				{
					name = reader.Value;
				}
				else if (reader.Name == "BackColor")
				{
					try
					{
						backColor = ColorTranslator.FromHtml(reader.Value);
					}
					catch
					{
					}
				}
				else if (reader.Name == "ForeColor")
				{
					try
					{
						foreColor = ColorTranslator.FromHtml(reader.Value);
					}
					catch
					{
					}
				}
				else if (reader.Name == "BorderColor")
				{
					try
					{
						borderColor = ColorTranslator.FromHtml(reader.Value);
					}
					catch
					{
					}
				}
				else if (reader.Name == "Query")
				{
					query = reader.Value;
				}
				else if (reader.Name == "Type")
				{
					try
					{
						type = (RuleType)Enum.Parse(typeof(RuleType), reader.Value);
					}
					catch
					{
					}
				}
				else if (reader.Name == "LegendRowItemCount")
				{
					try
					{
						legendRowItemCount = XmlConvert.ToInt32(reader.Value);
					}
					catch
					{
					}
				}
			}
			// Read over all child elements
			reader.MoveToElement();
			// For an empty element the reader stays on that element. Otherwise the loop reads
			// forward and returns positioned on the first end-element node it meets, or stops when
			// the stream ends.
			if (reader.IsEmptyElement)
			{
				return;
			}
			while(true)
			{
				if (reader.NodeType == XmlNodeType.EndElement)
				{
					return;
				}
				if (!reader.Read())
				{
					break;
				}
			}
		}

		/// <summary>
		/// Adds to legend.
		/// </summary>
		/// <param name="aLegend">A legend.</param>
		/// <param name="rules">The rules.</param>
		public static void AddToLegend(AlfaPOLegend aLegend, ArrayList rules)
		{
			// Every item is cast to ReportColorRule. Example: for [A ObjectQuery, B ColorQuery, C
			// ObjectQuery], a "Colors" group holds A and C using A's row count, and then a group
			// captioned with B's name holds B.GroupColors.
			if (rules.Count == 0) return;

			ArrayList colorRules = new ArrayList();
			for (int i = 0; i < rules.Count; i++)
			{
				ReportColorRule rule = (ReportColorRule)rules[i];
				if (rule.Type != RuleType.ColorQuery)
					colorRules.Add(rule);
			}
		
			// Add groups for all ObjectQuery type rules
			if (colorRules.Count > 0)
			{
				ReportColorRule firstRule = (ReportColorRule)colorRules[0]; // use the layout count of the first rule only
				AddGroupToLegend(aLegend, SolTr.Translate("Colors"), colorRules, firstRule.LegendRowItemCount);
			}
			
			// Add a group for each ColorQuery rule	
			for (int i = 0; i < rules.Count; i++)
			{
				ReportColorRule rule = (ReportColorRule)rules[i];
				if (rule.Type == RuleType.ColorQuery)
				{
					AddGroupToLegend(aLegend, Tr.TranslateMM(rule.Name), rule.GroupColors, rule.LegendRowItemCount);
				}
			}
		}

		/// <summary>
		/// Adds to legend.
		/// </summary>
		/// <param name="aLegend">A legend.</param>
		/// <param name="aGroupCaption">A group caption.</param>
		/// <param name="rules">The rules.</param>
		/// <param name="aLegendRowItemCount">A legend row item count.</param>
		public static void AddGroupToLegend(AlfaPOLegend aLegend, string aGroupCaption, ArrayList rules, int aLegendRowItemCount)
		{
			// Does nothing for a null legend or an empty list. A row count of zero or less puts
			// every item in one row: 5 rules with 0 give ColumnCount 5. Items are cast to
			// ReportColorRuleInfo, so a GroupColors list must hold such objects.
			if (aLegend == null || rules.Count == 0) return;
			
			if(aLegendRowItemCount <= 0)
				aLegendRowItemCount = rules.Count;

			AlfaPOLegendGroup grp = aLegend.CreateGroup(aGroupCaption);
			grp.Layout = AlfaPOLegendLayoutType.Horizontal;
			grp.ColumnCount = aLegendRowItemCount;			
			
			for (int i=0; i<rules.Count; i++)
			{
				ReportColorRuleInfo rule = (ReportColorRuleInfo)rules[i];
				AlfaPOLegendItem item = null;
			
				// Without an icon, each entry is a 32x16 rectangle, with a 2-wide border when a
				// border color is set. A fore color that is set and not transparent is shown as a
				// bold "X" caption drawn in that color. With an icon, the icon and class name
				// replace the rectangle.
				if (string.IsNullOrWhiteSpace(rule.Icon))
				{
					if (rule.BorderColor == Color.Empty)
						item = grp.CreateRectangleWithCaption(Tr.TranslateMM(rule.Name), "", rule.BackColor, new Size(32,16));
					else
					{
						item = grp.CreateRectangleWithCaption(Tr.TranslateMM(rule.Name), "", rule.BackColor, rule.BorderColor, new Size(32,16));
						item.BorderWidth = 2;
					}

					if (rule.ForeColor != Color.Empty && rule.ForeColor != Color.Transparent)
					{
						item.Caption = "X";
						item.CaptionForeColor = rule.ForeColor;
						item.CaptionFont = (Font)legendCaptionFont.Clone();
					}
				}
				else
					item = grp.CreateIcon(rule.Icon, default(AlfaIconType), rule.ClassName);
			}
		}

		/// <summary>
		/// The writer is cast to XmlWriter for every call. Name and Query are always written, while
		/// colors, type and row count are written only when they differ from their defaults.
		/// </summary>
		public void WriteXml(AlfaXmlWriter xmlWriter)
		{
			((XmlWriter)xmlWriter).WriteStartElement(XMLTAG);
			((XmlWriter)xmlWriter).WriteAttributeString("Name", name);
			if (backColor!=Color.Empty)
			{
				((XmlWriter)xmlWriter).WriteAttributeString("BackColor", ColorTranslator.ToHtml(backColor));
			}
			if (foreColor!=Color.Empty)
			{
				((XmlWriter)xmlWriter).WriteAttributeString("ForeColor", ColorTranslator.ToHtml(foreColor));
			}
			if (borderColor!=Color.Empty)
			{
				((XmlWriter)xmlWriter).WriteAttributeString("BorderColor", ColorTranslator.ToHtml(borderColor));
			}
			((XmlWriter)xmlWriter).WriteAttributeString("Query", query);
			// A zero value is ObjectQuery. Other types are written by enum name, which ReadXml
			// parses back with Enum.Parse.
			if (type!=0)
			{
				((XmlWriter)xmlWriter).WriteAttributeString("Type", type.ToString());
			}
			if (legendRowItemCount!=4)
			{
				((XmlWriter)xmlWriter).WriteAttributeString("LegendRowItemCount", XmlConvert.ToString(legendRowItemCount));
			}
			((XmlWriter)xmlWriter).WriteEndElement();
		}

		#endregion
		
		/// <summary>
		/// Falls back from the name to the query flattened onto one line, then to the base key
		/// string. Example: an empty name with query "select\n x" gives "select  x".
		/// </summary>
		public override string ToString()
		{
			string result = name;
			
			if (result == "" && query != "")
			{
				result = this.query;
				result = result.Replace('\r', ' ');
				result = result.Replace('\n', ' ');
				result = result.Replace('\t', ' ');
			}
			if (result == "")
				result = base.ToString();
			
			return result;
		}

		#region IReportQuery interface implementation

		/// <summary>
		/// NativeSqlEditor and AQLEditor both edit the same query field and trim on set, unlike the
		/// Query setter, which stores the value as given.
		/// </summary>
		public string NativeSqlEditor
		{
			set { query = value.Trim(); }
			get { return query; }
		}

		public string AQLEditor
		{
			set { query = value.Trim(); }
			get { return query; }
		}

		public RuleType Type
		{
			get {
				return type;
			}
			set {
				type = value;
			}
		}

		#endregion

	}

	/// <summary>
	/// A size legend entry: a name and an item size, which defaults to Medium.
	/// </summary>
	public class ReportSizeRuleInfo : INameable
	{
		protected string name = "";
		protected ReportSizeRule.ItemSize itemSize = ReportSizeRule.ItemSize.Medium;
		
		public ReportSizeRuleInfo()
		{}

		public ReportSizeRuleInfo(string aName, ReportSizeRule.ItemSize anItemSize)
		{
			name = aName;
			itemSize = anItemSize;
		}

		public string Name
		{
			set {	name = value; }
			get {	return name; }
		}

		public ReportSizeRule.ItemSize Size
		{
			set {	itemSize = value; }
			get {	return itemSize; }
		}
		
		public override string ToString()
		{
			return name;
		}
		
		/// <summary>
		/// Example: GetKeyString("Big", "Large") gives "{Big}{Large}".
		/// </summary>
		public static string GetKeyString(string aName, string aSize)
		{
			return "{" + aName + "}{" + aSize + "}";
		}
	}

	/// <summary>
	/// Query-based size rule.
	/// </summary>
	public class ReportSizeRule : ReportSizeRuleInfo, IReportQuery, IAlfaXmlSerializable
	{
		public enum ItemSize:byte { Small = 1, Medium = 2, Large = 3 }
		/// <summary>
		/// Numbered from 1, unlike the color rule's RuleType, which starts at 0; ObjectQuery is the
		/// default.
		/// </summary>
		public enum RuleType:byte { ObjectQuery = 1, SizeQuery = 2 }

		public const string XMLTAG = "SizeRule";

		public string XmlElementTag { get { return XMLTAG; } }

		private string query = "";
		private RuleType type = RuleType.ObjectQuery;
		/// <summary>
		/// The default of 1 matches the value that WriteXml leaves out of the XML.
		/// </summary>
		private int legendRowItemCount = 1;


		/// <summary>
		/// Runtime list of size entries for a SizeQuery rule. It is created on first access to
		/// GroupSizes, reset by ClearRuntimeRule and not serialized.
		/// </summary>
		private ArrayList groupSizes;


		public ReportSizeRule()
		{
		}

		/// <summary>
		/// Gets or sets the legend row item count.
		/// </summary>
		/// <value>The legend row item count.</value>
		public int LegendRowItemCount
		{
			get { return legendRowItemCount; }
			set { legendRowItemCount = value; }
		}

		/// <summary>
		/// Gets or sets the type.
		/// </summary>
		/// <value>The type.</value>
		public RuleType Type
		{
			get { return type; }
			set { type = value; }
		}

		/// <summary>
		/// Gets or sets the query.
		/// </summary>
		/// <value>The query.</value>
		public string Query
		{
			set { query = value; }
			get { return query; }
		}

		/// <summary>
		/// Gets the group sizes.
		/// </summary>
		/// <value>The group sizes.</value>
		public ArrayList GroupSizes
		{
			get
			{
				if (groupSizes == null)
				{
					groupSizes = new ArrayList();
				}
				return groupSizes;
			}
		}

		public void ClearRuntimeRule()
		{
			groupSizes = null;
		}

		#region XML serialization

		/// <summary>
		/// Follows the same pattern as the color rule. Enum.Parse accepts either a name or a number
		/// for Size and Type, so "Large" and "3" both give Large.
		/// </summary>
		public void ReadXml(System.Xml.XmlReader reader)
		{
			// Read attributes first
			for(int i=0; i < reader.AttributeCount; i++)
			{
				reader.MoveToAttribute(i);
				if (reader.Name == "Name")
				{
					name = reader.Value;
				}
				else if (reader.Name == "Size")
				{
					try
					{
						itemSize = (ItemSize)Enum.Parse(typeof(ItemSize), reader.Value);
					}
					catch
					{
					}
				}
				else if (reader.Name == "Query")
				{
					query = reader.Value;
				}
				else if (reader.Name == "Type")
				{
					try
					{
						type = (RuleType)Enum.Parse(typeof(RuleType), reader.Value);
					}
					catch
					{
					}
				}
				else if (reader.Name == "LegendRowItemCount")
				{
					try
					{
						legendRowItemCount = XmlConvert.ToInt32(reader.Value);
					}
					catch
					{
					}
				}
			}
			// Read over all child elements
			reader.MoveToElement();
			if (reader.IsEmptyElement)
			{
				return;
			}
			while(true)
			{
				if (reader.NodeType == XmlNodeType.EndElement)
				{
					return;
				}
				if (!reader.Read())
				{
					break;
				}
			}
		}

		/// <summary>
		/// Unlike the color rule, Size is always written, even when it is Medium.
		/// </summary>
		public void WriteXml(AlfaXmlWriter xmlWriter)
		{
			((XmlWriter)xmlWriter).WriteStartElement(XMLTAG);
			((XmlWriter)xmlWriter).WriteAttributeString("Name", name);
			((XmlWriter)xmlWriter).WriteAttributeString("Size", Size.ToString());
			((XmlWriter)xmlWriter).WriteAttributeString("Query", query);
			if (type!=RuleType.ObjectQuery)
			{
				((XmlWriter)xmlWriter).WriteAttributeString("Type", type.ToString());
			}
			if (legendRowItemCount!=1)
			{
				((XmlWriter)xmlWriter).WriteAttributeString("LegendRowItemCount", XmlConvert.ToString(legendRowItemCount));
			}
			((XmlWriter)xmlWriter).WriteEndElement();
		}

		#endregion

		/// <summary>
		/// Adds to legend.
		/// </summary>
		/// <param name="aLegend">A legend.</param>
		/// <param name="rules">The rules.</param>
		public static void AddToLegend(AlfaPOLegend aLegend, ArrayList rules)
		{
			// All rules that are not SizeQuery share one "Size" group, laid out with the first
			// such rule's row count; each SizeQuery rule then adds its own group from GroupSizes.
			if (rules.Count == 0)
				return;

			ArrayList sizeRules = new ArrayList();
			for (int i = 0; i < rules.Count; i++)
			{
				ReportSizeRule rule = (ReportSizeRule)rules[i];
				if (rule.Type != RuleType.SizeQuery)
					sizeRules.Add(rule);
			}
		
			if (sizeRules.Count > 0)
			{
				ReportSizeRule firstRule = (ReportSizeRule)sizeRules[0]; // use the layout count of the first rule only
				AddGroupToLegend(aLegend, SolTr.Translate("Size"), sizeRules, firstRule.LegendRowItemCount);
			}

			for (int i = 0; i < rules.Count; i++)
			{
				ReportSizeRule rule = (ReportSizeRule)rules[i];
				if (rule.Type == RuleType.SizeQuery)
				{
					AddGroupToLegend(aLegend, Tr.TranslateMM(rule.Name), rule.GroupSizes, rule.LegendRowItemCount);
				}
			}
		}

		/// <summary>
		/// Adds to legend.
		/// </summary>
		/// <param name="aLegend">A legend.</param>
		/// <param name="aGroupCaption">A group caption.</param>
		/// <param name="rules">The rules.</param>
		/// <param name="aLegendRowItemCount">A legend row item count.</param>
		public static void AddGroupToLegend(AlfaPOLegend aLegend, string aGroupCaption, ArrayList rules, int aLegendRowItemCount)
		{
			// Entries are white rectangles with black borders, 32 wide and 8, 12 or 16 high for
			// Small, Medium or Large. Any other size value keeps the 32x12 default.
			if (aLegend == null || rules.Count == 0) return;

			if(aLegendRowItemCount <= 0)
				aLegendRowItemCount = rules.Count;

			AlfaPOLegendGroup grp = aLegend.CreateGroup(aGroupCaption);
			grp.Layout = AlfaPOLegendLayoutType.Horizontal;
			grp.ColumnCount = aLegendRowItemCount;

			for (int i=0; i<rules.Count; i++)
			{
				ReportSizeRuleInfo rule = (ReportSizeRuleInfo)rules[i];
				
				Size itemSize = new Size(32, 12);
				switch (rule.Size)
				{
					case ReportSizeRule.ItemSize.Small:
						itemSize = new Size(32, 8);
						break;
					case ReportSizeRule.ItemSize.Medium:
						itemSize = new Size(32, 12);
						break;
					case ReportSizeRule.ItemSize.Large:
						itemSize = new Size(32, 16);
						break;
				}
				grp.CreateRectangleWithCaption(Tr.TranslateMM(rule.Name), "", Color.White, Color.Black, itemSize);
			}
		}
		#region IReportQuery interface implementation

		public string NativeSqlEditor
		{
			set { query = value.Trim(); }
			get { return query; }
		}

		public string AQLEditor
		{
			set { query = value.Trim(); }
			get { return query; }
		}
		
		#endregion
	}
}
