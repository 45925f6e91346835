/*
 * Holds one indicator type loaded from a data row and converts between its numeric values, text
 * labels and UI styles. ReadFromReference selects the SqlAttributes columns and hands row 0 to
 * SetAttributes, which fills the fields and ends with Init. Init parses the Range text into either
 * a numeric min/max pair or a set of labelled values kept in semValueHash and dsRange.
 * GetSemanticValue and GetNumericValue read that hash in opposite directions. UI item definitions,
 * stored as JSON, map value intervals to style items and captions; GetUIItemsDataSet turns them
 * into an editable grid and GetUIItemsDataSetText turns such a grid back into JSON.
 */
using System;
using System.Data;
using System.Collections;
using System.Text;
using System.Linq;
using System.Collections.Generic;
using Newtonsoft.Json;
using QuanoLix;
using AlfaCore.UIThemes.Models;
using AlfaCore.ModelSource.ModelSourceServices;

namespace AlfaCore
{
	public class IndicatorType : IndicatorVisualization, IComparable
	{
		/// <summary>
		/// These names are both the column list in SqlAttributes and the keys SetAttributes reads,
		/// so renaming one changes the query and the read together.
		/// </summary>
		public const string NamePropName = "Name";
		public const string ShortNamePropName = "ShortName";
		public const string EvaluationTypePropName = "EvaluationType";
		public const string DescriptionPropName = "Description";
		public const string ValuePropName = "Value";
		public const string RangePropName = "Range";
		public const string TechnicalNamePropName = "TechnicalName";
		public const string IconGroupPropName = "IconGroup";
		public const string IconsPropName = "Icons";
		public const string ComputationRulesPropName = "ComputationRules";
		public const string WeightPropName = "Weight";
		public const string HideNumbersPropName = "HideNumbers";
		public const string GenerationPropName = "Generation";
		public const string ExternComputedPropName = "ExternComputed";
		public const string ViewTypePropName = "ViewType";
		public const string ViewNamePropName = "ViewName";
		public const string IsGlobalPropName = "IsGlobal";
		public const string AddToContentRepositoryPropName = "AddToContentRepository";
		public const string UIGroupNamePropName = "UIGroupName";
		public const string UIItemsRangePropName = "UIItemsRange";
		public const string DrillDownViewPropName = "DrillDownView";
		public const string MeasurementUnitPropName = "MeasurementUnit";
		public const string UseDefaultCurrencyAsMeasurementUnitPropName = "UseDefaultCurrencyAsMeasurementUnit";
		public const string CaptionPropName = "Caption";
		public const string ColorValueUIItemPropName = "ColorValueUIItem";
		public const string OrdinalNumberPropName = "OrdinalNumber";

		public const string ClassName = "IndicatorType";
		public const string CurrencyClassName = "Currency";
		public const string CurrencyClassIsDefaultPropName = "IsDefault";

		protected EvaluationType evType;

		//Границы показателя, определяемые диапазонами значений
		protected AlfaReference reference = AlfaReference.Empty;
		protected AlfaReference evTypeReference = AlfaReference.Empty;
		protected String shortName = "";
		protected String comments = "";
		protected String techName = "";
		protected AlfaDataSet dsRange = null;
		/// <summary>
		/// double.MinValue is the "no value" marker here: GetSemanticValue returns an empty string
		/// for it, and Init uses it to spot the first parsed bound.
		/// </summary>
		protected double defaultValue = double.MinValue;
		protected String range = "";
		protected double minValue = double.MinValue;
		/// <summary>
		/// Starts at double.MinValue, not MaxValue, and keeps it unless Init or the setter assigns
		/// a value.
		/// </summary>
		protected double maxValue = double.MinValue;
		protected double weight = double.MinValue;
		protected int generation = 0;

		/// <summary>
		/// Keys are the parsed left bounds of the Range entries as boxed doubles, and values are
		/// their AlfaStrValue labels; Init clears it and fills it again.
		/// </summary>
		protected Hashtable semValueHash = new Hashtable();
		/// <summary>
		/// Used by GetSemanticValue so its number fallback, for example 1234.5 as "1,234.50", does
		/// not follow the thread culture; GetSemanticValueTr formats with the current culture
		/// instead.
		/// </summary>
		protected System.Globalization.CultureInfo enCulture = new System.Globalization.CultureInfo("en-GB");

		/// <summary>
		/// Filled by SetAttributes from the UIItemsRange JSON and searched in stored order by
		/// GetItemSelectorByValue.
		/// </summary>
		private IndicatorUIItemDef[] indicatorUIItems = Array.Empty<IndicatorUIItemDef>();

		/// <summary>
		/// GetUIItemsDataSet writes these columns and GetUIItemsDataSetText reads them, so the two
		/// must agree for the grid to round-trip.
		/// </summary>
		private const string NameColName = nameof(IndicatorUIItemDef.ItemName);
		private const string MinColName = "Min";
		private const string MaxColName = "Max";
		private const string CaptionColName = nameof(IndicatorUIItemDef.Caption);

		public bool ExternComputed { get; set; } = false;
		public bool IsGlobal { get; set; } = false;
		public bool AddToContentRepository { get; set; } = false;
		public UIItemQualifiedName ColorValueUIItem { get; set; } = null!;
		public int OrdinalNumber { get; set; }

		public string MeasurementUnitSuffix { get; set; } = "";

		public string UIGroupName { get; set; } = string.Empty;
		public string DrillDownViewName { get; set; } = string.Empty;
		public AlfaViewType DrillDownViewType { get; set; }

		protected IndicatorTypeComputationRuleArray computationRules = new IndicatorTypeComputationRuleArray();

		public string ViewName { get; set; } = "";

		public Visualizaitons ViewType { get; set; } = Visualizaitons.Widget;

		public Dictionary<string, string> Styles = new Dictionary<string, string>();

		public string CustomizedLegendCaption { get; set; } = string.Empty;

		/// <summary>
		/// Stored as text in the ViewType column and parsed by name in SetAttributes. The first
		/// four members take 0 to 3, and the rest are fixed at 5, 6 and 8.
		/// </summary>
		public enum Visualizaitons
		{
			[System.ComponentModel.Description("Single Item Cards")]
			Widget,
			[System.ComponentModel.Description("Grouped Cards")]
			Icon,
			[System.ComponentModel.Description("Value")]
			Value,
			[System.ComponentModel.Description("Single and Grouped Item Cards")]
			IconAndWidget,
			[System.ComponentModel.Description("Graphic")]
			Graphic = 5,
			[System.ComponentModel.Description("Report")]
			Report = 6,
			[System.ComponentModel.Description("Chart")]
			Chart = 8,
		}

		public IndicatorType() : base()
		{
		}

		public IndicatorType(String aName, EvaluationType aType)
		{
			name = aName;
			evType = aType;
		}

		public IndicatorType(AlfaReference aRef, String aName, String aTechName, EvaluationType aType)
		{
			this.reference = aRef;
			name = aName;
			techName = aTechName;
			evType = aType;
		}

		/// <summary>
		/// Orders by Generation alone; an argument that is not an IndicatorType causes an
		/// InvalidCastException.
		/// </summary>
		public int CompareTo(object anObj)
		{
			IndicatorType aSem = (IndicatorType)anObj;
			return generation.CompareTo(aSem.Generation);
		}

		public AlfaReference Reference
		{
			get { return reference; }
			set { reference = value; }
		}
		public int Generation
		{
			get { return generation; }
			set { generation = value; }
		}
		public AlfaReference EvTypeReference
		{
			get { return evTypeReference; }
			set { evTypeReference = value; }
		}
		//Диапазон значений показателя
		public AlfaDataSet RangeDataSet
		{
			// Stays null when Range is empty, blank or in the "Number:" form, because Init builds
			// it only for a list of labelled values.
			get { return dsRange; }
		}
		public double MaxValue
		{
			get { return maxValue; }
			set { maxValue = value; }
		}
		public double MinValue
		{
			get { return minValue; }
			set { minValue = value; }
		}
		public String ShortName
		{
			get { return shortName; }
			set { shortName = value; }
		}

		public String TechName
		{
			get { return techName; }
			set { techName = value; }
		}
		public String Comments
		{
			get { return comments; }
			set { comments = value; }
		}
		public EvaluationType EvaluationType
		{
			get { return evType; }
			set { evType = value; }
		}
		public double DefaultValue
		{
			get { return defaultValue; }
			set { defaultValue = value; }
		}

		/// <summary>
		/// Текст, представляющий диапазоны значений показателя.
		/// </summary>
		public String Range
		{
			get { return range; }
			set { range = value; }
		}

		/// <summary>
		/// Read-only here; SetAttributes fills the inherited iconGroup field from the IconGroup
		/// column.
		/// </summary>
		public string IconGroup
		{
			get { return iconGroup; }
		}
		public double Weight
		{
			get { return weight; }
			set { weight = value; }
		}

		/// <summary>
		/// Возвращает содержимое отображаемого имени параметра, например, для полного имени "Показатели.Глобальные показатели.Мои расходы"
		/// для заголовка Show Trend возвращается "Мои расходы"
		/// </summary>
		public string GetIndicatorPrintName()
		{
			var list = (List<String>)new AlfaStrArray(name, '.');
			return list[list.Count - 1];
		}

		/// <summary>
		/// Comma-joined column list for the select in ReadFromReference; every column SetAttributes
		/// reads must appear here, or the dataset lacks it.
		/// </summary>
		public static string SqlAttributes = string.Join(",", new string[]
		{
			NamePropName,
			ShortNamePropName,
			EvaluationTypePropName,
			DescriptionPropName,
			ValuePropName,
			RangePropName,
			TechnicalNamePropName,
			IconGroupPropName,
			IconsPropName,
			ComputationRulesPropName,
			WeightPropName,
			HideNumbersPropName,
			GenerationPropName,
			ExternComputedPropName,
			ViewTypePropName,
			ViewNamePropName,
			IsGlobalPropName,
			AddToContentRepositoryPropName,
			UIGroupNamePropName,
			UIItemsRangePropName,
			DrillDownViewPropName,
			MeasurementUnitPropName,
			CaptionPropName,
			ColorValueUIItemPropName,     
			OrdinalNumberPropName,     
			UseDefaultCurrencyAsMeasurementUnitPropName
		});

		/// <summary>
		/// Leaves the object unchanged when the class name is empty or no row comes back; otherwise
		/// only row 0 is used.
		/// </summary>
		public void ReadFromReference(IAlfaContext aCntx, AlfaReference aRef)
		{
			var sClassName = aCntx.GetClassName(aRef);
			if (sClassName == "")
			{
				return;
			}

			AlfaSql aSql = new AlfaSelectSql(sClassName, aRef, SqlAttributes, "");
			AlfaDataSet semDS = aCntx.GetDataSet(aSql);

			if (semDS.Count == 0)
			{
				return;
			}

			SetAttributes(aCntx, semDS, 0);
		}

		public IndicatorTypeComputationRuleArray ComputationRules
		{
			get { return computationRules; }
		}

		/// <summary>
		/// With ExternComputed set, the indicator is neither editable nor computable. Otherwise it
		/// is computable when it has at least one rule and editable when it has none.
		/// </summary>
		public bool IsComputation
		{
			get { return computationRules.Count != 0; }
		}
		public bool IsEditable
		{
			get { return !ExternComputed && !IsComputation; }
		}
		public bool IsComputable
		{
			get { return !ExternComputed && IsComputation; }
		}

		/// <summary>
		/// Returns null when there are no rules. GlobalIndicatorHost is mapped to an empty class
		/// name, so it matches rules without a base class. The fallback search for an empty base
		/// class runs only when the flag is set and the class name is not already empty, since an
		/// empty name was searched first.
		/// </summary>
		public IndicatorTypeComputationRule GetComputationRule(IAlfaContext aCntx, AlfaReference aSemRef, bool bGetRulesWithoutBaseClass = false)
		{
			if (computationRules.Count == 0)
			{
				return null;
			}

			var sSemClassName = aCntx.GetClassName(aSemRef);
			if (sSemClassName == "GlobalIndicatorHost")
			{
				sSemClassName = "";
			}

			IndicatorTypeComputationRule aRule = computationRules.FindByBaseClass(sSemClassName);
			if (aRule == null && bGetRulesWithoutBaseClass && !string.IsNullOrEmpty(sSemClassName))
			{
				aRule = computationRules.FindByBaseClass(string.Empty);
			}

			return aRule;
		}

		/// <summary>
		/// Returns null for an empty group name or a group missing from the theme's style groups.
		/// Otherwise it builds one row per style in the group, in group order. Stored definitions
		/// whose item is not in the group are left out.
		/// </summary>
		public AlfaDataSet? GetUIItemsDataSet(AlfaModelSource ms, string? anUIGroupName)
		{
			if (string.IsNullOrEmpty(anUIGroupName))
				return null;
			var uiGroup = ms.ThemeManager.StyleGroups.FirstOrDefault(gr => anUIGroupName == gr.Name);
			if (uiGroup == null)
				return null;
			var rangeDataSet = new AlfaDataSet() { ModelSource = ms };
			rangeDataSet.AddColumn(NameColName, AlfaValueType.String, false);
			rangeDataSet.AddColumn(MinColName, AlfaValueType.Real, false);
			rangeDataSet.AddColumn(MaxColName, AlfaValueType.Real, false);
			rangeDataSet.AddColumn(CaptionColName, AlfaValueType.String, false);
			rangeDataSet.Info = new ( ) ;
			rangeDataSet.Info.RowHeight = 23;
			rangeDataSet.Info.ShowRowNumbers = false ;
			rangeDataSet.Info.CreateColInfo(Tr.Translate("UI Item"), rangeDataSet.Columns.IndexOf(NameColName), 22, true) ;
			
			rangeDataSet.Info.CreateColInfo(Tr.Translate("Min. Value"), rangeDataSet.Columns.IndexOf(MinColName), 15) ;
			
			rangeDataSet.Info.CreateColInfo(Tr.Translate("Max. Value"), rangeDataSet.Columns.IndexOf(MaxColName), 15 ) ;

			rangeDataSet.Info.CreateColInfo(Tr.Translate("Caption"),
				rangeDataSet.Columns.IndexOf(CaptionColName),
				46);

			// The sorted list of style names is built once and copied for each row below, so
			// selecting a value in one row's copy leaves the others as they are.
			AlfaDataSet availableStylesDs = ms.Context.CreateStringDataSet(uiGroup.UIStyles.Select(st => st.Name).OrderBy(it => it), false, true, false);
			var nameColIdx = rangeDataSet.GetColIndex(NameColName);
			foreach (var itemName in uiGroup.UIStyles.Select(st => st.Name))
			{
				// A style with no stored definition gets the interval 0 to 0 and its own name as
				// caption, so it matches only the value 0 in GetItemSelectorByValue.
				IndicatorUIItemDef itemDef = indicatorUIItems.FirstOrDefault(it => it.ItemName == itemName)
					?? new IndicatorUIItemDef(itemName, 0, 0, itemName); 
				AlfaDataSetRow row = rangeDataSet.AddEmptyRow();
				rangeDataSet.SetValue(row, NameColName, itemDef.ItemName );
				rangeDataSet.SetValue(row, MinColName, itemDef.MinValue);
				rangeDataSet.SetValue(row, MaxColName, itemDef.MaxValue);
				rangeDataSet.SetValue(row, CaptionColName, Tr.Translate(itemDef.Caption));
				AlfaDataSet valueRange = new();
				valueRange.CopyFrom(availableStylesDs);
				valueRange.Select(itemDef.ItemName, true);
				row.CreateCellInfo(nameColIdx, valueRange);
			}

			return rangeDataSet;
		}

		/// <summary>
		/// Inverse of GetUIItemsDataSet. The item name comes from the selected value of the Name
		/// cell's range, not from the cell text, and is empty when that cell has no range. A null
		/// or empty dataset gives an empty string, which SetAttributes reads as no items.
		/// </summary>
		public static string GetUIItemsDataSetText(AlfaDataSet? ds)
		{
			if (AlfaDataSet.IsNullOrEmpty(ds))
				return string.Empty;
			int nameColIndex = ds!.GetColIndex(NameColName);
			int minColIndex = ds!.GetColIndex(MinColName);
			int maxColIndex = ds!.GetColIndex(MaxColName);
			int captionColIndex = ds!.GetColIndex(CaptionColName);
			var strval = JsonConvert.SerializeObject(ds!.Rows.Enumerate().Select(row =>
			{
				var refencedNameRange = row.GetCellInfo(nameColIndex)?.Range;
				string itemName = AlfaDataSet.IsNullOrEmpty(refencedNameRange) ? string.Empty : refencedNameRange!.GetSelectedValue(0);
				double minValue = row.GetReal(minColIndex);
				double maxValue = row.GetReal(maxColIndex);
				string caption = row.GetString(captionColIndex, true);
				return new IndicatorUIItemDef(itemName, minValue, maxValue, caption);
				})
				.ToArray());
			return strval;
		}

		/// <summary>
		/// Fills the object from row iRow. Init must stay last, because it reads range and
		/// bHideNumbers, which are assigned above.
		/// </summary>
		public void SetAttributes(IAlfaContext aCntx, AlfaDataSet ds, int iRow)
		{
			this.reference = ds[iRow].Reference;
			this.evTypeReference = ds.GetReference(iRow, EvaluationTypePropName);
			this.name = ds.GetString(iRow, NamePropName);
			this.NameInvariant = ds.GetString(iRow, NamePropName, false);
			this.shortName = ds.GetString(iRow, ShortNamePropName);
			this.techName = ds.GetString(iRow, TechnicalNamePropName);
			this.comments = ds.GetString(iRow, DescriptionPropName);
			this.range = ds.GetString(iRow, RangePropName, false);
			this.iconGroup = ds.GetString(iRow, IconGroupPropName, false);
			this.defaultValue = ds.GetReal(iRow, ValuePropName);
			this.weight = ds.GetReal(iRow, WeightPropName);
			this.bHideNumbers = ds.GetBool(iRow, HideNumbersPropName);
			this.generation = ds.GetInt(iRow, GenerationPropName);
			ExternComputed = ds.GetBool(iRow, ExternComputedPropName);
			IsGlobal = ds.GetBool(iRow, IsGlobalPropName);
			AddToContentRepository = ds.GetBool(iRow, AddToContentRepositoryPropName);
			ViewName = ds.GetString(iRow, ViewNamePropName, false);
			UIGroupName = ds.GetString(iRow, UIGroupNamePropName, false);
			this.OrdinalNumber = ds.GetInt(iRow, OrdinalNumberPropName);
			// Empty or unknown text falls back to Widget. Enum.TryParse also accepts numeric
			// strings, so "5" gives Graphic.
			if (Enum.TryParse(ds.GetString(iRow, ViewTypePropName, false), true, out Visualizaitons iViewType))
				ViewType = iViewType;
			else
				ViewType = Visualizaitons.Widget;

			// Text from the Icons column is passed on to SetIconsFromText.
			string computationRulesText = ds.GetString(iRow, IconsPropName);

			SetIconsFromText(computationRulesText);
			var uiItemsRange = ds.GetString(iRow, UIItemsRangePropName);
			// A blank column gives no items; text that is not valid JSON makes JsonConvert throw,
			// and SetAttributes stops before Init.
			indicatorUIItems = string.IsNullOrEmpty(uiItemsRange) ? Array.Empty<IndicatorUIItemDef>() : JsonConvert.DeserializeObject<IndicatorUIItemDef[]>(uiItemsRange);

			// When the column is empty, or ParseViewLink returns the default view type, the
			// drill-down type and name are both cleared.
			string drilldownViewRef = ds.GetString(iRow, DrillDownViewPropName);
			if (string.IsNullOrEmpty(drilldownViewRef))
			{
				this.DrillDownViewType = default;
				this.DrillDownViewName = string.Empty;
			}
			else
			{
				// ParseViewLink gets this copy by ref and may rewrite it; whatever is left becomes
				// DrillDownViewName.
				string viewRef = drilldownViewRef;
				var viewType = AlfaObjectDef.ParseViewLink(ref viewRef);
				if (viewType == default)
				{
					DrillDownViewType = default;
					DrillDownViewName = string.Empty;
				}
				else
				{
					DrillDownViewType = viewType;
					DrillDownViewName = viewRef;
				}
			}

			var itemQName = UIItemQualifiedName.FromDBValue(ds.GetString(iRow, ColorValueUIItemPropName, false));
			this.ColorValueUIItem = itemQName;
			Init();
		}

		/// <summary>
		/// Clears dsRange and the hash first, so calling it again after Range changes rebuilds
		/// both. An empty Range returns early and leaves min and max as they were.
		/// </summary>
		protected void Init()
		{
			dsRange = null;
			semValueHash.Clear();
			range = range.Trim();
			if (range == "") { return; }

			AlfaStrArray arRange = new AlfaStrArray();
			arRange.Set(range);

			// Blank entries are removed walking backwards, so RemoveAt does not shift entries not
			// yet checked.
			for (int i = arRange.Count - 1; i >= 0; i--)
			{
				if (arRange[i].Trim() == "")
				{
					arRange.RemoveAt(i);
				}
			}
			if (arRange.Count == 0)
			{
				return;
			}

			// The numeric form applies only to a single entry that starts with "Number:". For
			// example, "Number:0-100" gives min 0 and max 100. Only a split into exactly two parts
			// is parsed, and a side that fails to parse keeps its previous value.
			if (arRange.Count == 1 && arRange[0].IndexOf("Number:") == 0)
			{
				AlfaStrArray arNumberRange = new AlfaStrArray(arRange[0].Replace("Number:", ""), '-');
				if (arNumberRange.Count == 2)
				{
					if (double.TryParse(arNumberRange[0],
						System.Globalization.NumberStyles.AllowLeadingSign | System.Globalization.NumberStyles.AllowDecimalPoint,
						System.Globalization.CultureInfo.InvariantCulture, out double dVal))
					{
						minValue = dVal;
					}
					if (double.TryParse(arNumberRange[1],
						System.Globalization.NumberStyles.AllowLeadingSign | System.Globalization.NumberStyles.AllowDecimalPoint,
						System.Globalization.CultureInfo.InvariantCulture, out dVal))
					{
						maxValue = dVal;
					}
				}
				// Clearing range keeps RangeDataSet null, and a later Init returns early without
				// touching min and max.
				range = "";
				return;
			}

			double min = double.MinValue;
			double max = double.MinValue;
			// A one-column string dataset that starts with one empty row ahead of the labelled
			// values.
			dsRange = new AlfaDataSet("", "");
			dsRange.AddColumn(ValuePropName, AlfaValueType.String, false);
			dsRange.AddEmptyRow();

			for (int i = 0; i < arRange.Count; i++)
			{
				string s = arRange[i].Trim();
				string sLeftBound = s;
				string sRightBound = s;
				// Only a dash after position 0 splits an entry. "3-Good" gives 3 and "Good", "3-"
				// gives 3 for both sides, and "-1" keeps "-1" for both.
				int iIndex = s.IndexOf("-");
				if (iIndex > 0)
				{
					sLeftBound = s.Substring(0, iIndex).Trim();
					sRightBound = sLeftBound;
					if (iIndex < s.Length - 1)
						sRightBound = s.Substring(iIndex + 1).Trim();
				}

				// Parsed with the invariant culture and without thousands separators; an entry
				// whose left part is not a number adds no row and no label.
				if (double.TryParse(sLeftBound,
					System.Globalization.NumberStyles.AllowLeadingSign | System.Globalization.NumberStyles.AllowDecimalPoint,
					System.Globalization.CultureInfo.InvariantCulture, out double curVal))
				{
					// Math.Max works because max starts at double.MinValue. min needs the special
					// case, since Math.Min with that starting value would never change.
					max = Math.Max(max, curVal);
					if (min == double.MinValue)
					{
						min = curVal;
					}
					else
					{
						min = Math.Min(min, curVal);
					}

					// With duplicate left bounds, the first entry wins and later ones are dropped.
					if (!semValueHash.ContainsKey(curVal))
					{
						AlfaDataSetRow aRow = dsRange.AddEmptyRow();
						// With numbers shown, the label is the whole entry, for example "3-Good",
						// and its translation swaps in only the translated right part. With
						// numbers hidden, the label is just "Good". TranslatedDatum is set only
						// when the translation differs.
						if (!bHideNumbers)
						{
							AlfaStrValue str = new AlfaStrValue(s);
							String sTranslated = Tr.TranslateMM(sRightBound);
							if (!sTranslated.Equals(sRightBound))
							{
								str.TranslatedDatum = s.Replace(sRightBound, sTranslated);
							}
							semValueHash[curVal] = str;
							aRow[0].Set(str);
						}
						else
						{
							AlfaStrValue str = new AlfaStrValue(sRightBound);
							String sTranslated = Tr.TranslateMM(sRightBound);
							if (!sTranslated.Equals(sRightBound))
							{
								str.TranslatedDatum = sTranslated;
							}
							semValueHash[curVal] = str;
							aRow[0].Set(str);
						}
					}
				}
			}

			// If no entry parsed, both stay double.MinValue and dsRange holds only its empty first
			// row.
			maxValue = max;
			minValue = min;
		}

		/// <summary>
		/// Looks up an exact double key and returns the untranslated Datum; a miss returns the
		/// number formatted with two decimals.
		/// </summary>
		public string GetSemanticValue(double aVal)
		{
			if (aVal == double.MinValue) { return ""; }

			AlfaStrValue aValue = (AlfaStrValue)semValueHash[aVal];
			if (aValue == null) { return aVal.ToString("N2", enCulture); }

			return aValue.Datum;
		}
		/// <summary>
		/// Returns a copy, so the caller can change it without altering the label kept in the hash.
		/// </summary>
		public AlfaStrValue GetSemanticValueTr(double aVal)
		{
			if (aVal == double.MinValue) { return new AlfaStrValue(); }
			AlfaStrValue aValue = (AlfaStrValue)semValueHash[aVal];
			if (aValue == null) { return new AlfaStrValue(aVal.ToString("N2")); }

			return (AlfaStrValue)aValue.GetCopy();
		}
		/// <summary>
		/// Empty input gives double.MinValue. A label is first matched against the hash by linear
		/// search. Otherwise the text before the first dash is parsed in the current culture with
		/// thousands allowed, for example "7-High" gives 7. Anything else throws
		/// AlfaSolutionException.
		/// </summary>
		public double GetNumericValue(String aSemValue)
		{
			if (aSemValue == "")
			{
				return double.MinValue;
			}

			IDictionaryEnumerator aEnum = semValueHash.GetEnumerator();
			if (aEnum != null)
			{
				while (aEnum.MoveNext())
				{
					if (((AlfaStrValue)aEnum.Value).Datum == aSemValue)
					{
						return ((double)aEnum.Key);
					}
				}
			}
			int ind = aSemValue.IndexOf("-");
			if (ind > 0)
			{
				aSemValue = aSemValue.Substring(0, ind).Trim();
			}
			if (double.TryParse(aSemValue, System.Globalization.NumberStyles.AllowLeadingSign |
											System.Globalization.NumberStyles.AllowDecimalPoint |
											System.Globalization.NumberStyles.AllowThousands,
											System.Threading.Thread.CurrentThread.CurrentCulture, out double ret))
			{
				return ret;
			}
			throw new QuanoLix.AlfaSolutionException(string.Format(Tr.Translate("Invalid indicator value {0}"), aSemValue));
		}

		/// <summary>
		/// Bounds are inclusive. double.MinValue selects only items spanning MinValue to MaxValue,
		/// and when intervals overlap, callers take the first match in stored order.
		/// </summary>
		private IEnumerable<IndicatorUIItemDef> GetItemSelectorByValue(double	val)
		{
			if (val != double.MinValue)
				return indicatorUIItems.Where(itm => itm.MinValue <= val && itm.MaxValue >= val);
			else
				return indicatorUIItems.Where(itm => itm.MinValue == double.MinValue && itm.MaxValue == double.MaxValue);
		}

		/// <summary>
		/// Returns an empty list when there is no UI group or no matching item; otherwise it asks
		/// the theme manager for that item's style in the user's current theme.
		/// </summary>
		public IList<EffectiveUIStyleAttribute> GetIndicatorUIStyle(AlfaModelSource ms, double val)
		{
			if (string.IsNullOrEmpty(UIGroupName))
			{
				return Array.Empty<EffectiveUIStyleAttribute>();
			}

			var targetUIItemName = GetItemSelectorByValue(val).Select(itm => itm.ItemName).FirstOrDefault();
			if(string.IsNullOrEmpty(targetUIItemName))
				return Array.Empty<EffectiveUIStyleAttribute>();

			return ms.ThemeManager.GetCurrentStyle(ms.User.GetCurrentUIThemeReference(ms), UIGroupName, targetUIItemName);
		}

		/// <summary>
		/// Caption of the first matching item, or an empty string when none matches.
		/// </summary>
		public string GetIndicatorThresholdCaption(double val) 
		{
			return GetItemSelectorByValue(val)
				.Select(itm => itm.Caption)
				.DefaultIfEmpty(string.Empty).First()!;
		}

		/// <summary>
		/// Reads Symbol from the Currency row flagged IsDefault; returns an empty string when no
		/// row comes back.
		/// </summary>
		public static string GetDefaultCurrencySymbol(IAlfaDataSetService dsService)
		{
			string sSymbol = "";
			AlfaSql aSql = new AlfaSql(CurrencyClassName, "Symbol", "");
			aSql.Where = CurrencyClassIsDefaultPropName + " = True";
			AlfaDataSet currencyDS = dsService.GetDataSet(aSql);
			if (!AlfaDataSet.IsNullOrEmpty(currencyDS))
			{
				sSymbol = currencyDS.GetString(0, "Symbol", true);
			}
			return sSymbol;
		}

		/// <summary>
		/// Property names are the JSON keys in UIItemsRange and also give two of the grid column
		/// names through nameof.
		/// </summary>
		private record IndicatorUIItemDef(string ItemName, double MinValue, double MaxValue, string Caption);
	}
}
