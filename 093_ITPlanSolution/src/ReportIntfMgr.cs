/*
 * Holds the configuration and runtime state of report indicator rules and builds legend groups
 * from them, and applies query-driven color rules to report items. An indicator rule keeps a rule
 * type, a query and the names of result columns. It reads and writes these as attributes of one
 * XML element. During evaluation it also collects indicator types and legend groups, which the
 * static legend helpers turn into legend groups with range-captioned icons. The color rule manager
 * runs each color rule's query in InitRules and maps object references to color information in a
 * shared hashtable. ApplyRules only reads that hashtable, so InitRules must run first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using AlfaCore;
using QuanoLix;
using QuanoLix.Utilities;
using PrideRen;

namespace ITPlanSolution
{
	#region ReportRules.cs

	#region IntfReportRule: ReportIndicatorRule

	/// <summary>
	/// Each column property names a column in the rule's query result. Runtime members (IndType,
	/// AllIndTypes, LegendGroups, LegendGroupEntries) are filled during evaluation and dropped by
	/// ClearRuntimeInfo; they are never serialized.
	/// </summary>
	public class ReportIndicatorRule: IReportQuery, IAlfaXmlSerializable, INameable
	{
		public const string XMLTAG = "IndicatorRule";
	
		/// <summary>
		/// ClassName has value 0, so it is the default for a new rule. It is also what a failed or
		/// missing Type attribute yields, which is why WriteXml omits the attribute for it.
		/// </summary>
		public enum RuleType : byte
		{
			ClassName, ObjectQuery, TypeQuery, IconQuery, PictureQuery
		}
	
		RuleType type;
		string name = "";
		string className = "";
		string evaluationType = "";
		string indicatorType = "";
		string query = "";

		/// <summary>
		/// Starts at 1 and, unlike the other settings, is always written to XML.
		/// </summary>
		int indicatorIndex = 1;
		/// <summary>
		/// Zero or a negative value makes AddToLegend use the indicator type's icon count as the
		/// column count. WriteXml writes no attribute when the value is zero.
		/// </summary>
		int legendRowItemCount = 0;

		string iconColumn = "";
		string objectColumn = "";
		string navigationObjectColumn = "";
		string viewColumn = "";
		string tooltipColumn = "";
		string legendEntryColumn = "";
		string legendGroupColumn = "";
		public string LegendCaption { get; set; } = string.Empty;
		public string LegendCaptionColumn { get; set; } = string.Empty;

		public string IndicatorTypeReferenceColumn { get; set; } = string.Empty;
		public string IndicatorTypeValueColumn { get; set; } = string.Empty;
		public string PictureColumn { get; set; } = string.Empty;

		/// <summary>
		/// For IconQuery and PictureQuery rules, AddToLegend attaches these prebuilt groups to the
		/// legend as they are, instead of deriving groups from indicator types.
		/// </summary>
		Dictionary<string,AlfaPOLegendGroup> legendGroups = new Dictionary<string, AlfaPOLegendGroup>();
		Dictionary<Tuple<string,string>, AlfaPOLegendItem> legendGroupEntries = new Dictionary<Tuple<string,string>, AlfaPOLegendItem>();
		/// <summary>
		/// Both stay null until assigned or until AddIndType runs; AddToLegend checks each one for
		/// null.
		/// </summary>
		AlfaCore.IndicatorType indType = null;
		AlfaCore.IndicatorTypeArray allIndTypes = null;

		public ReportIndicatorRule()
		{
		}

		public string XmlElementTag
		{
			get { return XMLTAG; }
		}
		
		public string IconColumn
		{
			get { return iconColumn; }
			set { iconColumn = value; }
		}

		public string ObjectColumn
		{
			get { return objectColumn; }
			set { objectColumn = value; }
		}
		
		public string ViewColumn
		{
			get { return viewColumn; }
			set { viewColumn = value; }
		}
		
		public string TooltipColumn
		{
			get { return tooltipColumn; }
			set { tooltipColumn = value; }
		}

		public string NavigationObjectColumn
		{
			get { return navigationObjectColumn; }
			set { navigationObjectColumn = value; }
		}
		
		public string LegendGroupColumn
		{
			get { return legendGroupColumn; }
			set { legendGroupColumn = value; }
		}
		
		public string LegendEntryColumn
		{
			get { return legendEntryColumn; }
			set { legendEntryColumn = value; }
		}

		public int LegendRowItemCount
		{
			get { return legendRowItemCount; }
			set { legendRowItemCount = value; }
		}
		
		public RuleType Type
		{
			get { return type; }
			set { type = value; }
		}
		
		public string Name
		{
			get { return name; }
			set { name = value; }
		}

		public string ClassName
		{
			get { return className; }
			set { className = value; }
		}

		public string EvaluationType
		{
			get { return evaluationType; }
			set { evaluationType = value; }
		}
		
		public string IndicatorType
		{
			get { return indicatorType; }
			set { indicatorType = value; }
		}

		public string Query
		{
			get { return query; }
			set { query = value; }
		}

		public AlfaCore.IndicatorType IndType
		{
			get { return indType; }
			set { indType = value; }
		}
		public AlfaCore.IndicatorTypeArray AllIndTypes
		{
			get { return allIndTypes; }
			set { allIndTypes = value; }
		}
		
		public Dictionary<string,AlfaPOLegendGroup> LegendGroups
		{
			get { return legendGroups; }
		}
		
		public Dictionary<Tuple<string,string>, AlfaPOLegendItem> LegendGroupEntries
		{
			get { return legendGroupEntries; }
		}

		/// <summary>
		/// Erzeugte Runtime-Info wieder freigeben
		/// </summary>
		public void ClearRuntimeInfo()
		{
			// The dictionaries are replaced rather than cleared, so a legend that already received
			// these groups through AddToLegend keeps them.
			indType = null;
			allIndTypes = null;
			legendGroups = new Dictionary<string, AlfaPOLegendGroup>();
			legendGroupEntries = new Dictionary<Tuple<string,string>, AlfaPOLegendItem>();
		}

		/// <summary>
		/// A null argument is ignored. The array is created on first use, and a type that IndexOf
		/// already finds is not added again, so repeated calls for one type keep a single entry.
		/// </summary>
		public void AddIndType(AlfaCore.IndicatorType anIndType)
		{
			if (anIndType == null)
				return;
			if (this.allIndTypes == null)
				allIndTypes = new AlfaCore.IndicatorTypeArray();
			
			if (allIndTypes.IndexOf(anIndType) == -1)
				allIndTypes.Add(anIndType);
		}
		
		/// <summary>
		/// Reads only the attributes of the current element; unknown attribute names fall through
		/// the switch and are ignored.
		/// </summary>
		public void ReadXml(System.Xml.XmlReader reader)
		{
			for (int i=0; i<reader.AttributeCount; i++)
			{
				reader.MoveToAttribute(i);
				switch (reader.Name)
				{
					case "Name":
						name = reader.Value;
						break;
					case "ClassName":
						this.className = reader.Value;
						break;
					case "EvaluationType":
						this.evaluationType = reader.Value;
						break;
					case "IndicatorType":
						this.indicatorType = reader.Value;
						break;
					case "Query":
						this.query = reader.Value;
						break;
					case "IconColumn":
						this.iconColumn = reader.Value;
						break;
					case "PictureColumn":
						this.PictureColumn = reader.Value;
						break;
					case "ObjectColumn":
						this.objectColumn = reader.Value;
						break;
					case "ViewColumn":
						this.viewColumn = reader.Value;
						break;
					case "TooltipColumn":
						this.tooltipColumn = reader.Value;
						break;
					case "NavigationObjectColumn":
						this.navigationObjectColumn = reader.Value;
						break;
					case "LegendGroupColumn":
						this.legendGroupColumn = reader.Value;
						break;
					case "LegendEntryColumn":
						this.legendEntryColumn = reader.Value;
						break;
					case "LegendCaption":
						this.LegendCaption = reader.Value;
						break;
					case "LegendCaptionColumn":
						this.LegendCaptionColumn = reader.Value;
						break;
					case "IndicatorTypeReferenceColumn":
						this.IndicatorTypeReferenceColumn = reader.Value;
						break;						
					case "IndicatorTypeValueColumn":
						this.IndicatorTypeValueColumn = reader.Value;
						break;
						
					case "Type":
						// If the text is not a RuleType name, TryParse sets type to its default,
						// ClassName, not to the previous value.
						System.Enum.TryParse(reader.Value, out type);
						break;
					case "LegendRowItemCount":
						try
						{
							// An attribute that does not parse as an integer is swallowed and
							// leaves the current value in place. The same holds for IndicatorIndex
							// below.
							LegendRowItemCount = System.Xml.XmlConvert.ToInt32(reader.Value);
						}
						catch
						{
						}

						break;
					case "IndicatorIndex":
						try
						{
							IndicatorIndex = System.Xml.XmlConvert.ToInt32(reader.Value);
						}
						catch
						{
						}
						break;
				}
			}
			
			// Returning to the element is needed before IsEmptyElement can be checked. The loop
			// then consumes content up to the first end element, so any child nodes are skipped.
			reader.MoveToElement();
			if (!reader.IsEmptyElement)
			{
				while (reader.Read())
				{
					if (reader.NodeType == System.Xml.XmlNodeType.EndElement)
						return;
				}
			}
		}

		/// <summary>
		/// Braces keep delimiters inside either name from blurring the split; for example "Risk"
		/// and "Level" give "{Risk}/{Level}".
		/// </summary>
		public static string GetQualifiedName(string anEvaluationType, string anIndicatorType)
		{
			//We have to ensure that names with delimiters are handled correctly, so we use the following format:
			//{evaluationType}/{indicatorName}
			return "{"+anEvaluationType+"}"+"/"+"{"+anIndicatorType+"}";
		}
	
		/// <summary>
		/// Works in two passes over the rules, which must all be ReportIndicatorRule instances
		/// because of the cast. Pass one gathers distinct indicator types by Reference, and pass
		/// two creates one legend group for each type that has icons. An empty list adds nothing.
		/// </summary>
		public static void AddToLegend(AlfaPOLegend aLegend, System.Collections.ArrayList rules)
		{
			if (rules.Count == 0)
				return;
				
			AlfaCore.IndicatorTypeArray allInds = new AlfaCore.IndicatorTypeArray();
			System.Collections.Hashtable completeIndHash = new Hashtable();
			System.Collections.Hashtable rowElementCount = new System.Collections.Hashtable();
		
			Dictionary<AlfaReference, string> captionLookup = new Dictionary<AlfaReference, string>();

			for (int i=0; i<rules.Count; i++)
			{
				var rule = (ReportIndicatorRule) rules[i];
				if (rule.Type == RuleType.IconQuery || rule.Type == RuleType.PictureQuery)
				{
					foreach (var g in rule.LegendGroups.Values)
					{
						// The group is linked to this legend before it is added to the legend's
						// groups.
						g.SetLegend(aLegend);
						aLegend.Groups.Add(g);
					}
				}
				else
				{
					if (rule.AllIndTypes != null)
					{
						for (int j=0; j<rule.AllIndTypes.Count; j++)
						{
							var ind = rule.AllIndTypes[j];
							// The first rule that supplies a reference decides its row item count
							// and caption. Later rules naming the same type are ignored, so the
							// order of the rule list matters.
							if (completeIndHash[ind.Reference] == null)
							{
								// A caption customized on the indicator type wins over the rule's
								// LegendCaption.
								var cap = ind.CustomizedLegendCaption.IsEmptyOrNull() ? rule.LegendCaption : ind.CustomizedLegendCaption;

								allInds.Add(ind);
								completeIndHash[ind.Reference] = ind;
								rowElementCount[ind.Reference] = rule.LegendRowItemCount;
								captionLookup[ind.Reference] = cap;

							}
						}
					}
					// A rule's single IndType is checked after its AllIndTypes. If it is already
					// in that array, the caption chosen there stays, even when IndType would use
					// the rule's LegendCaption.
					if (rule.IndType != null)
					{
						if (completeIndHash[rule.IndType.Reference] == null)
						{
							allInds.Add(rule.IndType);
							completeIndHash[rule.IndType.Reference] = rule.IndType;
							rowElementCount[rule.IndType.Reference] = rule.LegendRowItemCount;
							captionLookup[rule.IndType.Reference] = rule.LegendCaption;
						}
					}
				}
			}
			
			for (int i=0; i<allInds.Count; i++)
			{
				var ind = allInds[i];
				if (ind.Icons.Count == 0)
					continue;
					
				// Trace: a stored count of 0 with 5 icons gives 5 columns; a stored 3 gives 3
				// columns; a missing entry gives 0 and so also falls back to the icon count.
				int rowItemCount = 0;
				object originalRowItemCount = rowElementCount[ind.Reference];
				if (originalRowItemCount != null)
					rowItemCount = (int) originalRowItemCount;

				if (rowItemCount <= 0)
					rowItemCount = ind.Icons.Count;

				string customCaption; 
				captionLookup.TryGetValue(ind.Reference, out customCaption);

				// Without a custom caption, the group is titled with the translated evaluation
				// type and indicator names joined by a colon. A custom caption is translated as a
				// whole.
				string groupCaption = customCaption.IsEmptyOrNull() ? Tr.TranslateMM(ind.EvaluationType.Name) + ":" +Tr.TranslateMM(ind.Name) : Tr.TranslateMM(customCaption);
				CreateIndicatorTypeLegendGroup(aLegend, ind, groupCaption, rowItemCount);
			}
		}

		/// <summary>
		/// Builds one horizontal group with the given column count and adds one small icon per
		/// usable icon entry. An empty caption falls back to evaluation type and indicator type
		/// names joined by " : ".
		/// </summary>
		public static void CreateIndicatorTypeLegendGroup(AlfaPOLegend aLegend, AlfaCore.IndicatorType aType, string aGroupCaption, int aColumnCount = 1)
		{
			if (aGroupCaption.IsEmptyOrNull())
			{
				aGroupCaption = Tr.TranslateMM(aType.EvaluationType.Name)+" : "+Tr.TranslateMM(aType.Name);
			}
			var legendGroup = aLegend.CreateGroup(aGroupCaption);
			legendGroup.Layout = AlfaPOLegendLayoutType.Horizontal;
			legendGroup.ColumnCount = aColumnCount;
			for (int i=0; i<aType.Icons.Count; i++)
			{
				var icn = (AlfaCore.IndicatorTypeIcon) aType.Icons[i];
				// An icon with no picture cannot be shown, so it gets no entry.
				if (icn.picture == "")
					continue;
						
				// Both bounds equal to Double.MinValue mark an icon without a range; it is
				// skipped.
				if (icn.minVal == Double.MinValue && icn.maxVal == Double.MinValue)
					continue;
								
				// F2 formats with the current culture, so the decimal separator may differ between
				// clients.
				string minVal = icn.minVal.ToString("F2");
				string maxVal = icn.maxVal.ToString("F2");
				string caption = Tr.TranslateMM(icn.caption);
				// An icon's own translated caption is used when present; otherwise the caption
				// comes from its range.
				if (caption == "")
				{
					if (icn.minVal == Double.MinValue && icn.maxVal == Double.MaxValue)
					{
						// A fully open range (MinValue to MaxValue) has nothing to show and is
						// skipped.
						continue;
					}
					else
					{
						// The open-bound checks run after the closed-range one and overwrite it.
						// Traces: 10 and 20 give "10.00:20.00"; MinValue and 20 give "< 20.00"; 10
						// and MaxValue give "> 10.00".
						if (icn.minVal != Double.MinValue && icn.maxVal != Double.MaxValue)
							caption = minVal+":"+maxVal;
						if (icn.minVal == Double.MinValue)
							caption = "< "+icn.maxVal.ToString("F2");
						if (icn.maxVal == Double.MaxValue)
							caption = "> "+icn.minVal.ToString("F2");
					}
				}
				// Caption is non-empty here on every path that reaches this test; the check only
				// guards the icon call.
				if (caption != "")
				{
					legendGroup.CreateIcon(icn.picture, AlfaIconType.Small, caption);
				}
			}
		}
		
#region IXmlSerializable Members

		/// <summary>
		/// Writes one XMLTAG element whose attributes mirror the names ReadXml accepts. Empty
		/// values are left out, so reading them back leaves the defaults in place.
		/// </summary>
		public void WriteXml(QuanoLix.AlfaXmlWriter xmlWriter)
		{
			xmlWriter.WriteStartElement(XMLTAG);
		
			if (!string.IsNullOrEmpty(name))
				xmlWriter.WriteAttributeString("Name", name);
			if (!string.IsNullOrEmpty(className))
				xmlWriter.WriteAttributeString("ClassName", className);

			if (!string.IsNullOrEmpty(evaluationType))
				xmlWriter.WriteAttributeString("EvaluationType", evaluationType);
			if (!string.IsNullOrEmpty(indicatorType))
				xmlWriter.WriteAttributeString("IndicatorType", indicatorType);

			if (!string.IsNullOrEmpty(query))
				xmlWriter.WriteAttributeString("Query", query);
		
			// ClassName is the enum default and the value ReadXml falls back to, so leaving it out
			// changes nothing on reload.
			if (type != RuleType.ClassName) //(As default (0) is always class)
				xmlWriter.WriteAttributeString("Type", type.ToString());
		
			if (legendRowItemCount != 0)
				xmlWriter.WriteAttributeString("LegendRowItemCount", System.Xml.XmlConvert.ToString(this.legendRowItemCount));

			// IndicatorIndex is written even at its default of 1.
			xmlWriter.WriteAttributeString("IndicatorIndex", System.Xml.XmlConvert.ToString(this.IndicatorIndex));

			if (iconColumn != "")
				xmlWriter.WriteAttributeString("IconColumn", iconColumn);
			if (PictureColumn.HasContent())
				xmlWriter.WriteAttributeString("PictureColumn", PictureColumn);

			if (objectColumn != "")
				xmlWriter.WriteAttributeString("ObjectColumn", objectColumn);
				
			if (viewColumn != "")
				xmlWriter.WriteAttributeString("ViewColumn", viewColumn);
				
			if (tooltipColumn != "")
				xmlWriter.WriteAttributeString("TooltipColumn", tooltipColumn);

			if (navigationObjectColumn != "")
				xmlWriter.WriteAttributeString("NavigationObjectColumn", navigationObjectColumn);
			
			if (legendGroupColumn != "")
				xmlWriter.WriteAttributeString("LegendGroupColumn", legendGroupColumn);
			
			if (this.LegendEntryColumn != "")
				xmlWriter.WriteAttributeString("LegendEntryColumn", legendEntryColumn);

			if (!LegendCaption.IsEmptyOrNull())
			{
				xmlWriter.WriteAttributeString("LegendCaption", LegendCaption);
			}
			
			if (!this.LegendCaptionColumn.IsEmptyOrNull())
			{
				xmlWriter.WriteAttributeString("LegendCaptionColumn", LegendCaptionColumn);
			}
			
			if (!IndicatorTypeReferenceColumn.IsEmptyOrNull())
			{
				xmlWriter.WriteAttributeString("IndicatorTypeReferenceColumn", IndicatorTypeReferenceColumn);
			}
			
			if (!IndicatorTypeValueColumn.IsEmptyOrNull())
			{
				xmlWriter.WriteAttributeString("IndicatorTypeValueColumn", IndicatorTypeValueColumn);
			}

			xmlWriter.WriteEndElement();
		}

#endregion

		/// <summary>
		/// Tries, in order: name; then evaluationType with " / indicatorType" appended; then
		/// className; then query; then the runtime type name. Example: no name, evaluationType
		/// "Risk" and indicatorType "Level" give "Risk / Level". An indicatorType without an
		/// evaluationType is never shown.
		/// </summary>
		public override string ToString()
		{
			string s = this.name;
			if (s == "")
			{
				if (evaluationType != "")
					s = this.evaluationType;
				if (s != "" && this.indicatorType != "")
					s = s+" / "+indicatorType;
			}
			if (s == "")
				s = this.className;
			if (s == "" && this.query != "")
			{
				s = this.query;
				// Line breaks and tabs become spaces, so a multi-line query displays on one line.
				s = s.Replace('\r', ' ');
				s = s.Replace('\n', ' ');
				s = s.Replace('\t', ' ');
			}
			if (s == "")
				s = base.ToString();
			return s;
		}
		
		/// <summary>
		/// Both editor properties read and write the same query field, trimming on set; a null
		/// value cannot be assigned because Trim is called on it.
		/// </summary>
		public string NativeSqlEditor
		{
			get { return this.query; }
			set { this.query = value.Trim(); }
		}
	
		public string AQLEditor
		{
			get { return this.query; }
			set { this.query = value.Trim(); }
		}
		
		public int IndicatorIndex
		{
			get { return indicatorIndex; }
			set { indicatorIndex = value; }
		}
		
		/// <summary>
		/// Adds the legend caption and the strings ScanReportQuery finds in the query. A failing
		/// scan is swallowed, so strings already collected are kept.
		/// </summary>
		public void GetTranslatedStrings(QuanoLix.AlfaStrArray result, AlfaCore.AlfaModelSource ms)
		{
			if (!string.IsNullOrEmpty(this.LegendCaption))
				result.Add(this.LegendCaption);
			if (!string.IsNullOrEmpty(this.query))
			{
				try
				{
					AlfaCore.AlfaTranslationScanner.ScanReportQuery(this.query, result, ms);
				}
				catch
				{
				}
			}
		}
	}

	#endregion IntfReportRule: ReportIndicatorRule
	#region ReportColorRule

	#region ReportColorRuleManager

	/// <summary>
	/// Assigns colors to report items by object reference, based on the results of each color
	/// rule's query.
	/// </summary>
	public class ReportColorRuleManager: ReportRuleManager
	{
		/// <summary>
		/// Maps AlfaReference keys to the ReportColorRule for ObjectQuery rules, or to a
		/// ReportColorRuleInfo for ColorQuery rules. The first rule that claims a reference keeps
		/// it.
		/// </summary>
		protected Hashtable objRefRuleHash = new Hashtable();

		#region ReportColorRuleManager Members

		public ReportColorRuleManager(IAlfaContext aCntx, IReportContext aReportContext)
			: base(aCntx, aReportContext)
		{
		}
	
		/// <summary>
		/// Always reports itself as non-empty, so callers never skip this manager as having no
		/// rules.
		/// </summary>
		public override bool IsEmpty { get { return false; } }

		public Hashtable ObjRefRuleHash { get {return objRefRuleHash; } }
	
		/// <summary>
		/// Rebuilds the reference map from scratch. Earlier rules in the list take precedence,
		/// because later rules never overwrite an existing key.
		/// </summary>
		public override void InitRules(ArrayList rules)
		{
			objRefRuleHash.Clear();
            for (int i = 0; i < rules.Count; i++)
            {
                var rule = (ReportColorRule)rules[i];
                rule.ClearRuntimeInfo();
                switch (rule.Type)
                {
                    case ReportColorRule.RuleType.ObjectQuery:
                        {
                            // Unlike ColorQuery, this call has no try block, so any exception from
                            // running the query leaves InitRules. A null or empty result skips the
                            // rule.
                            AlfaDataSet ds = GetRuleDataSet(rule.Query);
                            if (AlfaDataSet.IsNullOrEmpty(ds))
                                continue;

                            // Only when the rule has no icon: the icon and class caption are taken
                            // from the class and stereotype of the first result row's object.
                            if (string.IsNullOrEmpty(rule.Icon))
                            {
                                string classStr = string.Empty, stereoStr = string.Empty;
                                string clsAndStereo = cntx.GetClassAndStereotypeName(ds[0].Reference);

                                AlfaViewSchemeItem.GetClassAndStereotypeName(clsAndStereo, ref classStr, ref stereoStr);
                                string icon = cntx.ModelSource.Solution.GetClassPic(clsAndStereo);
                                rule.Icon = icon;
                                rule.ClassName = cntx.GetClassAndStereotypeCaption(clsAndStereo, true, false);
                            }

                            for (int j = 0; j < ds.Count; j++)
                            {
                                var objRef = ds[j].Reference;
                                if (objRefRuleHash[objRef] == null)
                                {
                                    objRefRuleHash.Add(objRef, rule);
                                }
                            }
                            break;
                        }
                    case ReportColorRule.RuleType.ColorQuery:
                        {
                            AlfaCore.AlfaDataSet ds = null;
                            try
                            {
                                ds = GetRuleDataSet(rule.Query);
                            }
                            catch
                            {
                            }

                            if (AlfaDataSet.IsNullOrEmpty(ds))
                                continue;

                            // Expected columns: 0 group caption, 1 back color, 2 fore color, 3
                            // border color. Fewer than two columns skip the rule.
                            if (ds.Columns.Count < 2)
                                continue;

                            // Missing fore or border columns are appended and filled with the
                            // rule's own colors as HTML strings. For example, a two-column result
                            // gains both columns, so indexes 2 and 3 are always valid below.
                            if (ds.Columns.Count < 3)
                            {
                                ds.AddColumn("ForeColor", QuanoLix.AlfaValueType.Picture, false);
                                string foreColorStr = ColorTranslator.ToHtml(rule.ForeColor);
                                for (int j = 0; j < ds.Count; j++)
                                    ds[j][2].Set(foreColorStr);
                            }
                            if (ds.Columns.Count < 4)
                            {
                                ds.AddColumn("BorderColor", QuanoLix.AlfaValueType.Picture, false);
                                string borderColorStr = ColorTranslator.ToHtml(rule.BorderColor);
                                for (int j = 0; j < ds.Count; j++)
                                    ds[j][3].Set(borderColorStr);
                            }
                            // Rows with the same caption and color strings share one info object
                            // and one GroupColors entry. This set is reset for each rule, so equal
                            // keys in different rules yield separate infos.
                            Hashtable ruleInfoHash = new Hashtable();
                            for (int j = 0; j < ds.Count; j++)
                            {
                                var objRef = ds[j].Reference;
                                if (objRefRuleHash[objRef] == null)
                                {
                                    string groupCaption = ds[j].GetString(0, true);
                                    string backColorStr = ds[j].GetString(1, true);
                                    string foreColorStr = ds[j].GetString(2, true);
                                    string borderColorStr = ds[j].GetString(3, true);
                                    string keyString = ReportColorRuleInfo.GetKeyString(groupCaption, backColorStr, foreColorStr, borderColorStr);
                                    ReportColorRuleInfo ruleInfo = (ReportColorRuleInfo)ruleInfoHash[keyString];
                                    if (ruleInfo == null)
                                    {
                                        // Each color starts as the rule's color and is replaced
                                        // only if its string parses, so a blank or invalid string
                                        // keeps the rule's default.
                                        Color backColor = rule.BackColor;
                                        Color foreColor = rule.ForeColor;
                                        Color borderColor = rule.BorderColor;
                                        try
                                        {
                                            backColor = ColorTranslator.FromHtml(backColorStr);
                                        }
                                        catch
                                        {
                                        }
                                        try
                                        {
                                            foreColor = ColorTranslator.FromHtml(foreColorStr);
                                        }
                                        catch
                                        {
                                        }
                                        try
                                        {
                                            borderColor = ColorTranslator.FromHtml(borderColorStr);
                                        }
                                        catch
                                        {
                                        }
                                        ruleInfo = new ReportColorRuleInfo(groupCaption, backColor, foreColor, borderColor);
                                        ruleInfoHash.Add(keyString, ruleInfo);
                                        rule.GroupColors.Add(ruleInfo);
                                    }
                                    objRefRuleHash.Add(objRef, ruleInfo);
                                }
                            }
                            break;
                        }

                }
            }
		}
	
		/// <summary>
		/// Only items that are both colorable and referencable are considered. A color component
		/// equal to Color.Empty is not applied, so the item keeps its current value for it.
		/// </summary>
		public override void ApplyRules(ArrayList items)
		{
			for (int i=0; i<items.Count; i++)
			{
				object item = items[i];
				if (item is IColorable)
				{
					if (item is IReferencable)
					{
						QuanoLix.AlfaReference objRef = ((IReferencable) item).Reference;
						ReportColorRuleInfo ruleInfo = (ReportColorRuleInfo) objRefRuleHash[objRef];
						if (ruleInfo != null)
						{
							if (ruleInfo.BackColor != Color.Empty)
								((IColorable) item).BackColor = ruleInfo.BackColor;
							if (ruleInfo.ForeColor != Color.Empty)
								((IColorable) item).ForeColor = ruleInfo.ForeColor;
							if (ruleInfo.BorderColor != Color.Empty)
								((IColorable) item).BorderColor = ruleInfo.BorderColor;
						}
					}
				}
			}
		}
		#endregion ReportColorRuleManager
	}

	#endregion ReportColorRuleManager

	#endregion ReportColorRule
	#endregion ReportRules.cs
}
