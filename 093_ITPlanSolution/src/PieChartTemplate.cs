/*
 * Declares design-time property templates for business charts and the descriptors that present
 * them in a property grid. Each template is a class whose fields carry AlfaDMember attributes
 * giving a display label, a member string and a group, and templates inherit from one another so
 * chart kinds share common members. Each descriptor passes a BusinessChartReportDef and its
 * template's assembly-qualified type name to AlfaObjDescriptor. Some descriptors then hide
 * members, offer fixed value lists, or convert between stored values and displayed text. Hiding is
 * done in the constructors, so it reflects the report definition as it was when the descriptor was
 * built.
 */
using System;

using System.Collections;

using System.ComponentModel;

using System.Drawing;

using System.Drawing.Drawing2D;

using System.Globalization;


using System.Collections.Generic;

using AlfaCore;

using PrideRen;

using System.Linq;

using QuanoLix;



using Color = System.Drawing.Color;

using StandardValuesCollection = System.ComponentModel.TypeConverter.StandardValuesCollection;

using ChartAppearances = PrideRen.AlfaCombinationchartBusinessGraphic.ChartAppearances;



namespace ITPlanSolution

{
	/// <summary>
	/// Template for pie charts, adding its own members to the five common ones inherited from
	/// BChartCommonTemplate.
	/// </summary>
	[AlfaClass("AlfaDesignTemplate")]

	public class PieChartTemplate : BChartCommonTemplate

	{

		/// <summary>
		/// The descriptors in this file refer to members by the attribute's second string, not by
		/// the C# field name, so renaming a field does not change how it is found.
		/// </summary>
		[AlfaDMember("Total Unit Of Measure", "TotalUnitOfMeasure", Group = "Common")]

		public int TotalUnitOfMeasure;

		[AlfaDMember("Total Prefix", "TotalPrefix", Group = "Common")]

		public int TotalPrefix;

		[AlfaDMember("Total Suffix", "TotalSuffix", Group = "Common")]

		public int TotalSuffix;

		[AlfaDMember("Pie Radius", "PieRadius", Group = "Common")]

		public int PieRadius;

		[AlfaDMember("Doughnut Radius", "DoughnutRadius", Group = "Common")]

		public int DoughnutRadius;

		[AlfaDMember("Show Percent Values", "ShowPercentValues", Group = "Common")]

		public int ShowPercentValues;



		public PieChartTemplate()

		{		

		}



	}



	/// <summary>
	/// Grid descriptor for a report definition shown through PieChartTemplate; apart from the
	/// template it adds no behaviour.
	/// </summary>
	public class PieChartDescriptor : AlfaObjDescriptor

	{

		/// <summary>
		/// The template is named as "FullName,AssemblyName", for example
		/// "ITPlanSolution.PieChartTemplate," followed by this assembly's simple name.
		/// </summary>
		public PieChartDescriptor(IAlfaPropertyGrid aGrid, BusinessChartReportDef anObject)

			: base(aGrid, anObject, "Report Description", typeof(PieChartTemplate).FullName + "," +

				   typeof(PieChartTemplate).Assembly.GetName().Name)

		{

		}

		/// <summary>
		/// Passes every change straight to the base, so edits behave exactly as in
		/// AlfaObjDescriptor.
		/// </summary>
		public override bool ChangeMember(AlfaMemberDescriptor md, object aVal)

		{

			return base.ChangeMember(md, aVal);

		}

	}



	/// <summary>
	/// Root template for most chart kinds here: decimals, legend, tooltip and number prefix/suffix.
	/// Pie, sunburst and the value-tag chain derive from it.
	/// </summary>
	[AlfaClass("AlfaDesignTemplate")]

	public class BChartCommonTemplate

	{

		[AlfaDMember("Decimals", "Decimals", Group = "Common")]

		public int Decimals;

		[AlfaDMember("Show Legend", "ShowLegend", Group = "Common")]

		public int ShowLegend;

		[AlfaDMember("Show Tooltip", "ShowTooltip", Group = "Common")]

		public int ShowTooltip;

		[AlfaDMember("Number Prefix", "NumberPrefix", Group = "Common")]

		public int NumberPrefix;

		[AlfaDMember("Number Suffix", "NumberSuffix", Group = "Common")]

		public int NumberSuffix;



		public BChartCommonTemplate()

		{

		}



	}



	/// <summary>
	/// Adds the value tag colour member; the Y-axis, axes/plot, scatter, combination, waterfall and
	/// multilevel pie templates all inherit it through this class.
	/// </summary>
	[AlfaClass("AlfaDesignTemplate")]

	public class ValueTagColorTemplate : BChartCommonTemplate

	{

		[AlfaDMember("Value Tag Color", "ValueTagColor", Group = "Common")]

		public int ValueTagColor;

		public ValueTagColorTemplate()

		{

		}



	}



	/// <summary>
	/// Descriptor over ValueTagColorTemplate; its ChangeMember override only delegates to the base.
	/// </summary>
	public class ValueTagColorDescriptor : AlfaObjDescriptor

	{

		public ValueTagColorDescriptor(IAlfaPropertyGrid aGrid, BusinessChartReportDef anObject)

			: base(aGrid, anObject, "Report Description", typeof(ValueTagColorTemplate).FullName + "," +

				   typeof(ValueTagColorTemplate).Assembly.GetName().Name)

		{

		}

		public override bool ChangeMember(AlfaMemberDescriptor md, object aVal)

		{

			return base.ChangeMember(md, aVal);

		}

	}



	/// <summary>
	/// Adds Y-axis minimum and maximum on top of the value tag chain; the waterfall and axes/plot
	/// templates build on it.
	/// </summary>
	[AlfaClass("AlfaDesignTemplate")]

	public class YAxisMinMaxValueTemplate : ValueTagColorTemplate

	{

		/// <summary>
		/// The member string ends in "Design", so the grid entry is "YAxisMinValueDesign" even
		/// though the field is YAxisMinValue.
		/// </summary>
		[AlfaDMember("Y Minimum Value", "YAxisMinValueDesign", Group = "Common")]

		public int YAxisMinValue;

		[AlfaDMember("Y Maximum Value", "YAxisMaxValueDesign", Group = "Common")]

		public int YAxisMaxValue;



		public YAxisMinMaxValueTemplate()

		{

		}



	}



	/// <summary>
	/// Descriptor over YAxisMinMaxValueTemplate with no overrides.
	/// </summary>
	public class YAxisMinMaxValueDescriptor : AlfaObjDescriptor

	{

		public YAxisMinMaxValueDescriptor(IAlfaPropertyGrid aGrid, BusinessChartReportDef anObject)

			: base(aGrid, anObject, "Report Description", typeof(YAxisMinMaxValueTemplate).FullName + "," +

				   typeof(YAxisMinMaxValueTemplate).Assembly.GetName().Name)

		{

		}



	}



	/// <summary>
	/// Adds axis, plot border and canvas styling; the scatter and combination templates derive from
	/// it.
	/// </summary>
	public class AxesAndPlotAppearanceTemplate : YAxisMinMaxValueTemplate

	{

		/// <summary>
		/// Same text as the "Common" literal used by the other templates, so these members share
		/// that group; it is protected so derived templates can reuse it.
		/// </summary>
		protected const string CommonGroupName = "Common";



		[AlfaDMember("X-Axis Color", "XAxisColor", Group = CommonGroupName)]

		public int XAxisColor;

		[AlfaDMember("X-Axis Thickness", "XAxisThickness", Group = CommonGroupName)]

		public int XAxisThickness;

		[AlfaDMember("Y-Axis Color", "Y1AxisColor", Group = CommonGroupName)]

		public int Y1AxisColor;

		[AlfaDMember("Y-Axis Thickness", "Y1AxisThickness", Group = CommonGroupName)]

		public int Y1AxisThickness;

		[AlfaDMember("Plot Border Color", "PlotBorderColor", Group = CommonGroupName)]

		public int PlotBorderColor;

		[AlfaDMember("Plot Border Thickness", "PlotBorderThickness", Group = CommonGroupName)]

		public int PlotBorderThickness;

		[AlfaDMember("Canvas Background Color", "CanvasBackgroundColor", Group = CommonGroupName)]

		public int CanvasBackgroundColor;

		[AlfaDMember("Canvas Background Opacity", "CanvasBackgroundOpacity", Group = CommonGroupName)]

		public int CanvasBackgroundOpacity;



		public AxesAndPlotAppearanceTemplate()

		{

		}



	}



	public class AxesAndPlotAppearanceDescriptor : AlfaObjDescriptor

	{

		public AxesAndPlotAppearanceDescriptor(IAlfaPropertyGrid aGrid, BusinessChartReportDef anObject)

			: base(aGrid, anObject, "Report Description", typeof(AxesAndPlotAppearanceTemplate).FullName + "," +

				   typeof(AxesAndPlotAppearanceTemplate).Assembly.GetName().Name)

		{

		}



	}



	/// <summary>
	/// Scatter template: the full axes/plot member set plus X-axis bounds.
	/// </summary>
	[AlfaClass("AlfaDesignTemplate")]

	public class ScatterChartAdditionalAttibutesTemplate : AxesAndPlotAppearanceTemplate

	{

		/// <summary>
		/// Member strings here are scatter-specific ("ScatterChartXAxisMinValueDesignTime"),
		/// distinct from the Y-axis ones inherited from YAxisMinMaxValueTemplate.
		/// </summary>
		[AlfaDMember("X Minimum Value", "ScatterChartXAxisMinValueDesignTime", Group = "Common")]

		public int XAxisMinValue;

		[AlfaDMember("X Maximum Value", "ScatterChartXAxisMaxValueDesignTime", Group = "Common")]

		public int XAxisMaxValue;



		public ScatterChartAdditionalAttibutesTemplate()

		{

		}



	}



	/// <summary>
	/// Descriptor for scatter charts. It shows the inherited members except the value tag colour.
	/// </summary>
	public class ScatterChartAdditionalAttibutesDescriptor : AlfaObjDescriptor

	{

		public ScatterChartAdditionalAttibutesDescriptor(IAlfaPropertyGrid aGrid, BusinessChartReportDef anObject)

			: base(aGrid, anObject, "Report Description",

				   typeof(ScatterChartAdditionalAttibutesTemplate).FullName + "," +

				   typeof(ScatterChartAdditionalAttibutesTemplate).Assembly.GetName().Name)

		{

			// ValueTagColor comes down the chain ValueTagColorTemplate → YAxisMinMaxValueTemplate
			// → AxesAndPlotAppearanceTemplate. The scatter grid is the only one that hides it, and
			// it does so at construction.
			SetMemberVisible("ValueTagColor", false);

		}



	}



	/// <summary>
	/// Combination chart template: axes/plot members plus a secondary Y axis, an appearance choice
	/// and bar 3D colouring.
	/// </summary>
	[AlfaClass("AlfaDesignTemplate")]

	public class CombinationChartPropsTemplate : AxesAndPlotAppearanceTemplate

	{

		/// <summary>
		/// The five secondary Y-axis members are shown or hidden together by
		/// CombinationChartPropsDescriptor.SetMembersVisibility.
		/// </summary>
		[AlfaDMember("Secondary Y-Axis Color", "Y2AxisColor", Group = "Common")]

		public int Y2AxisColor;

		[AlfaDMember("Secondary Y-Axis Thickness", "Y2AxisThickness", Group = "Common")]

		public int Y2AxisThickness;

		[AlfaDMember("Secondary Minimum Y-Value", "Y2AxisMinValueDesignTime", Group = "Common")]

		public int Y2AxisMinValue;

		[AlfaDMember("Secondary Maximum Y-Value", "Y2AxisMaxValueDesignTime", Group = "Common")]

		public int Y2AxisMaxValue;

		[AlfaDMember("Secondary Y-Number Prefix", "Y2AxisNumberPrefix", Group = "Common")]

		public string Y2AxisNumberPrefix;

		/// <summary>
		/// Declared with HasConverter and not editable. CombinationChartPropsDescriptor supplies
		/// its pick list and its text conversion.
		/// </summary>
		[AlfaDMember("Chart Appearance", "ChartAppearance", Group = "Common", HasConverter = true, IsEditable = false)]

		public string ChartAppearance;

		[AlfaDMember("3D Effect on Bar", "UseBar3DColoring", Group = "Common")]

		public bool Use3DColoring;



		public CombinationChartPropsTemplate()

		{

		}



	}



	/// <summary>
	/// Descriptor for combination charts. It hides the secondary Y-axis members unless the report
	/// shows that axis, and maps the ChartAppearance member between enum values and the strings
	/// "2-D" and "3-D".
	/// </summary>
	public class CombinationChartPropsDescriptor : AlfaObjDescriptor

	{

		public CombinationChartPropsDescriptor(IAlfaPropertyGrid aGrid, BusinessChartReportDef anObject)

			: base(aGrid, anObject, "Report Description", typeof(CombinationChartPropsTemplate).FullName + "," +

				   typeof(CombinationChartPropsTemplate).Assembly.GetName().Name)

		{

			// Runs once here; if ShowSecondaryYAxis changes later, SetMembersVisibility must be
			// called again for the grid to follow.
			this.SetMembersVisibility();

		}



		/// <summary>
		/// ChartAppearance gets a value list; every other member is decided by the base.
		/// </summary>
		public override bool HasMemberCollection(AlfaMemberDescriptor md)

		{

			return md.Name == "ChartAppearance" || base.HasMemberCollection(md);

		}



		/// <summary>
		/// Exclusive means only the listed values are offered for ChartAppearance; other members
		/// defer to the base.
		/// </summary>
		public override bool IsMemberCollectionExclusive(AlfaMemberDescriptor md)

		{

			return md.Name == "ChartAppearance" || base.IsMemberCollectionExclusive(md);

		}



		/// <summary>
		/// For ChartAppearance the list holds the enum keys of the map (As2D, As3D), in map order;
		/// their text comes from ConvertMemberTo.
		/// </summary>
		public override StandardValuesCollection GetMemberCollection(AlfaMemberDescriptor md)

		{

			if (md.Name != "ChartAppearance")

			{

				return base.GetMemberCollection(md);

			}



			return new StandardValuesCollection(_chartAppearanceConversionMap.Select(el => el.Key).ToArray());

		}



		/// <summary>
		/// Converts a stored ChartAppearances value to its display string; other members use the
		/// base conversion.
		/// </summary>
		public override object ConvertMemberTo(AlfaMemberDescriptor md, CultureInfo ci, object val, Type aType)

		{

			if (md.Name != "ChartAppearance")

			{

				return base.ConvertMemberTo(md, ci, val, aType);

			}



			// The cast requires val to be a boxed ChartAppearances. A null val throws
			// NullReferenceException, and any other type throws InvalidCastException. A value
			// missing from the map converts to null.
			return GetStringFromAppearance((ChartAppearances)val);

		}



		/// <summary>
		/// Converts the chosen display text back to a ChartAppearances value; other members use the
		/// base conversion.
		/// </summary>
		public override object ConvertMemberFrom(AlfaMemberDescriptor md, CultureInfo ci, object val)

		{

			if (md.Name != "ChartAppearance")

			{

				return base.ConvertMemberFrom(md, ci, val);

			}



			// val must be a string or the cast throws. Text not in the map, such as "4-D", yields
			// default(ChartAppearances), the enum's zero value.
			return this.GetAppearanceFromString((string)val);

		}



		/// <summary>
		/// Visibility of all five secondary Y-axis members follows the report definition's
		/// ShowSecondaryYAxis flag.
		/// </summary>
		public void SetMembersVisibility()

		{

			// BaseObject is the BusinessChartReportDef passed to the constructor. If any of the
			// five names below is not found, FindMember's null makes the Visible assignment throw.
			var showSecondaryYAxis = ((BusinessChartReportDef)BaseObject).ShowSecondaryYAxis;



			((AlfaObjPropDescriptor)this.FindMember("Y2AxisMaxValueDesignTime")).Visible = showSecondaryYAxis;

			((AlfaObjPropDescriptor)this.FindMember("Y2AxisMinValueDesignTime")).Visible = showSecondaryYAxis;

			((AlfaObjPropDescriptor)this.FindMember("Y2AxisNumberPrefix")).Visible = showSecondaryYAxis;

			((AlfaObjPropDescriptor)this.FindMember("Y2AxisColor")).Visible = showSecondaryYAxis;

			((AlfaObjPropDescriptor)this.FindMember("Y2AxisThickness")).Visible = showSecondaryYAxis;

		}



		/// <summary>
		/// Linear search of the two-entry map by string, comparing with string.Equals, so case and
		/// the hyphen must match exactly.
		/// </summary>
		private ChartAppearances GetAppearanceFromString(string aVal)

		{

			return _chartAppearanceConversionMap.Where(el => el.Value.Equals(aVal)).Select(el => el.Key).FirstOrDefault();

		}



		/// <summary>
		/// Reverse lookup by enum key. For example, As3D yields "3-D".
		/// </summary>
		private string GetStringFromAppearance(ChartAppearances aVal)

		{

			return _chartAppearanceConversionMap.Where(el => el.Key == aVal).Select(el => el.Value).FirstOrDefault();

		}



		/// <summary>
		/// Single source of truth for both conversion directions and for the pick list. Adding a
		/// pair here extends all three.
		/// </summary>
		private static readonly KeyValuePair<ChartAppearances, string>[] _chartAppearanceConversionMap = new[]

       {new KeyValuePair<ChartAppearances, string>(ChartAppearances.As2D, "2-D"),

            new KeyValuePair<ChartAppearances, string>(ChartAppearances.As3D, "3-D")

            };

	}



	/// <summary>
	/// Multilevel pie template. The Width and Height fields are shown under the labels and member
	/// strings "Pie Border Thickness"/"PieBorderThickness" and "Pie Border Color"/"PieBorderColor".
	/// </summary>
	[AlfaClass("AlfaDesignTemplate")]

	public class MultilevelPiechartTemplate : ValueTagColorTemplate

	{

		/// <summary>
		/// This Width is a separate field from BusinessChartReportTemplate.Width; this class does
		/// not derive from that template.
		/// </summary>
		[AlfaDMember("Pie Border Thickness", "PieBorderThickness", Group = "Common")]

		public int Width;

		[AlfaDMember("Pie Border Color", "PieBorderColor", Group = "Common")]

		public int Height;

		[AlfaDMember("Pie Radius", "PieRadius", Group = "Common")]

		public int PieRadius;

		[AlfaDMember("Pie Inner Radius", "PieInnerRadius", Group = "Common")]

		public int PieInnerRadius;

		[AlfaDMember("Show Percent Values", "ShowPercentValues", Group = "Common")]

		public int ShowPercentValues;



		public MultilevelPiechartTemplate()

		{

		}



	}



	/// <summary>
	/// Descriptor over MultilevelPiechartTemplate; ChangeMember only delegates to the base.
	/// </summary>
	public class MultilevelPiechartDescriptor : AlfaObjDescriptor

	{

		public MultilevelPiechartDescriptor(IAlfaPropertyGrid aGrid, BusinessChartReportDef anObject)

			: base(aGrid, anObject, "Report Description", typeof(MultilevelPiechartTemplate).FullName + "," +

				   typeof(MultilevelPiechartTemplate).Assembly.GetName().Name)

		{

		}

		public override bool ChangeMember(AlfaMemberDescriptor md, object aVal)

		{

			return base.ChangeMember(md, aVal);

		}

	}



	/// <summary>
	/// Sunburst template: the common members plus inner radius and angle settings.
	/// </summary>
	[AlfaClass("AlfaDesignTemplate")]

	public class SunburstChartTemplate : BChartCommonTemplate

	{

		/// <summary>
		/// Uses the member string "PieInnerRadius", the same one MultilevelPiechartTemplate uses
		/// under a different label.
		/// </summary>
		[AlfaDMember("Inner Radius", "PieInnerRadius", Group = "Common")]

		public int PieInnerRadius;

		[AlfaDMember("Center Angle", "CenterAngle", Group = "Common")]

		public int CenterAngle;

		[AlfaDMember("Total Angle", "TotalAngle", Group = "Common")]

		public int TotalAngle;



		public SunburstChartTemplate()

		{

		}



	}



	/// <summary>
	/// Descriptor over SunburstChartTemplate with no overrides.
	/// </summary>
	public class SunburstChartDescriptor : AlfaObjDescriptor

	{

		public SunburstChartDescriptor(IAlfaPropertyGrid aGrid, BusinessChartReportDef anObject)

			: base(aGrid, anObject, "Report Description", typeof(SunburstChartTemplate).FullName + "," +

				   typeof(SunburstChartTemplate).Assembly.GetName().Name)

		{

		}

	}



	/// <summary>
	/// Waterfall template: the Y-axis bounds chain plus a sum column and connector and
	/// positive/negative colours.
	/// </summary>
	[AlfaClass("AlfaDesignTemplate")]

	public class WaterfallchartTemplate : YAxisMinMaxValueTemplate

	{

		/// <summary>
		/// HasConverter is set because WaterfallchartDescriptor supplies the allowed values from
		/// the columns given to its constructor.
		/// </summary>
		[AlfaDMember("Sum Info Column", "SumColumn", Group = "Common", HasConverter = true)]

		public int SumColumn;

		[AlfaDMember("Show Connectors", "ShowConnectors", Group = "Common")]

		public int ShowConnectors;

		[AlfaDMember("Connector Color", "ConnectorColor", Group = "Common")]

		public int ConnectorColor;

		[AlfaDMember("Positive Color", "PositiveColor", Group = "Common")]

		public int PositiveColor;

		[AlfaDMember("Negative Color", "NegativeColor", Group = "Common")]

		public int NegativeColor;



		public WaterfallchartTemplate()

		{

		}



	}



	/// <summary>
	/// Descriptor for waterfall charts. It hides the legend and restricts SumColumn to a
	/// caller-supplied column list.
	/// </summary>
	public class WaterfallchartDescriptor : AlfaObjDescriptor

	{

		/// <summary>
		/// Held by reference as passed in, and may be null. GetMemberCollection reads its current
		/// contents on each call.
		/// </summary>
		private readonly ICollection sumColumns;



		public WaterfallchartDescriptor(IAlfaPropertyGrid aGrid, BusinessChartReportDef anObject, ICollection sumCols)

			: base(aGrid, anObject, "Report Description", typeof(WaterfallchartTemplate).FullName + "," +

				   typeof(WaterfallchartTemplate).Assembly.GetName().Name)

		{

			// Must be stored before anything asks for the SumColumn list, because
			// GetMemberCollection reads this field.
			this.sumColumns = sumCols;

			// Runs after the base constructor has built the members, so FindMember can locate
			// ShowLegend.
			CheckVisibility();

		}



		public void CheckVisibility()

		{

			var sl = this.FindMember("ShowLegend");

			// Tolerates a missing ShowLegend member instead of throwing, unlike the lookups in
			// CombinationChartPropsDescriptor.
			if (sl != null)

			{

				((AlfaObjPropDescriptor)sl).Visible = false;

			}



		}



		/// <summary>
		/// Delegates unchanged to the base.
		/// </summary>
		public override bool ChangeMember(AlfaMemberDescriptor md, object aVal)

		{

			return base.ChangeMember(md, aVal);

		}



		/// <summary>
		/// Always true for SumColumn, even when no sum columns were given; GetMemberCollection then
		/// falls back to the base list.
		/// </summary>
		public override bool HasMemberCollection(AlfaMemberDescriptor md)

		{

			if (md.Name == "SumColumn")

			{

				return true;

			}



			return base.HasMemberCollection(md);

		}



		public override bool IsMemberCollectionExclusive(AlfaMemberDescriptor md)

		{

			if (md.Name == "SumColumn")

			{

				return true;

			}



			return base.IsMemberCollectionExclusive(md);

		}



		/// <summary>
		/// For SumColumn with a non-empty list, the offered values are exactly sumColumns in its
		/// own enumeration order.
		/// </summary>
		public override StandardValuesCollection GetMemberCollection(AlfaMemberDescriptor md)

		{

			var ms = AlfaRunTimeEnv.ModelSource;



			// A null or empty sumColumns drops through to the base list even for SumColumn.
			if (md.Name == "SumColumn" && sumColumns != null && sumColumns.Count > 0)

			{

				return new StandardValuesCollection(sumColumns);

			}



			return base.GetMemberCollection(md);

		}



	}



	/// <summary>
	/// Data workbench template: every BusinessChartReportTemplate member plus a workbench-specific
	/// bar orientation member, "VerticalDW".
	/// </summary>
	[AlfaClass("AlfaDesignTemplate")]

	public class BusinessChartDataWorkbenchReportTemplate : BusinessChartReportTemplate

	{

		/// <summary>
		/// Shown through the "VerticalDW" member string. Its stored bool is converted to text by
		/// BusinessChartDataWorkbenchReportDescriptor.
		/// </summary>
		[AlfaDMember("Vertical Bars Orientation", "VerticalDW", Group = "Common", HasConverter = true)]

		public int BarsOrientationDW;



		public BusinessChartDataWorkbenchReportTemplate()

		{

		}

	}



	/// <summary>
	/// General business chart template with layout, title, label and data-column members. The
	/// workbench template inherits all of them and hides several in its descriptor.
	/// </summary>
	[AlfaClass("AlfaDesignTemplate")]

	public class BusinessChartReportTemplate

	{

		[AlfaDMember("Width", "Width", Group = "Common")]

		public int Width;

		[AlfaDMember("Height", "Height", Group = "Common")]

		public int Height;

		[AlfaDMember("Graphic Title", "Title", Group = "Common")]

		public int Title;

		[AlfaDMember("X-Title", "XTitle", Group = "Common")]

		public int XTitle;

		[AlfaDMember("Y-Title", "YTitle", Group = "Common")]

		public int YTitle;

		[AlfaDMember("X-Value Format", "XFormat", Group = "Common")]

		public int XFormat;

		[AlfaDMember("Use Default Sorting", "DefaultSorting", Group = "Common")]

		public int DefaultSorting;

		[AlfaDMember("Hide Value Labels", "HideValueLabels", Group = "Common")]

		public int HideValueLabels;

		[AlfaDMember("Label Orientation", "LabelOrientation", Group = "Common")]

		public int LabelOrientation;

		/// <summary>
		/// "Vertical" is hidden in the workbench grid in favour of "VerticalDW".
		/// </summary>
		[AlfaDMember("Bars Orientation", "Vertical", Group = "Common", HasConverter = true)]

		public int BarsOrientation;

		[AlfaDMember("Vertical Value Tag", "ValueTagVertical", Group = "Common")]

		public int ValueTagVertical;

		[AlfaDMember("Bar Series Placement", "BarSeriesPlacement", Group = "Common")]

		public int BarSeriesPlacement;

		/// <summary>
		/// The member string matches the BusinessChartReportDef.ShowSecondaryYAxis property that
		/// CombinationChartPropsDescriptor.SetMembersVisibility reads.
		/// </summary>
		[AlfaDMember("Show Secondary Y-Axis", "ShowSecondaryYAxis", Group = "Common")]

		public int ShowSecondaryYAxist;

		[AlfaDMember("Secondary Y-Axis Title", "Y2AxisTitle", Group = "Common")]

		public int Y2AxisTitle;

		[AlfaDMember("Stacked Area Chart", "Stacked", Group = "Common")]

		public int Stacked;

		/// <summary>
		/// Data-group members are column choices (HasConverter), so their values come from
		/// converters.
		/// </summary>
		[AlfaDMember("Y-Axis Selection Column", "YAxisSelectorColumn", Group = "Data", HasConverter = true)]

		public int YAxisSelectorColumn;

		[AlfaDMember("Y-Axis Attribute", "YColumn", Group = "Data", HasConverter = true)]

		public int YColumn;

		[AlfaDMember("Object Column", "RefColumn", Group = "Data", HasConverter = true)]

		public int RefColumn;

		[AlfaDMember("Color Column", "ColorColumn", Group = "Data", HasConverter = true)]

		public int ColorColumn;

		[AlfaDMember("Navigation View Column", "ViewColumn", Group = "Data", HasConverter = true)]

		public int ViewColumn;

		[AlfaDMember("Chart Type Column", "ChartTypeColumn", Group = "Data", HasConverter = true)]

		public int ChartTypeColumn;

		/// <summary>
		/// Both sunburst columns carry the same description: together they give parent-child links
		/// for a flat dataset.
		/// </summary>
		[AlfaDMember("Sunburst Chart ID Column", "SunburstChartIdColumn", Group = "Data", HasConverter = true,

			Description = "Column for establishing parent-child relationship if the dataset is a flat dataset.")]

		public int SunburstChartIdColumn;

		[AlfaDMember("Sunburst Chart Parent Column", "SunburstChartParentColumn", Group = "Data", HasConverter = true,

			Description = "Column for establishing parent-child relationship if the dataset is a flat dataset.")]

		public int SunburstChartParentColumn;

		[AlfaDMember("Show Regression Line for Scatter Chart Series Column", "ScatterChartSeriesShowRegressionLineColumn", Group = "Data", HasConverter = true, Description = "Show the regression line of the series.")]
		public int ScatterChartSeriesShowRegressionLineColumn;

		[AlfaDMember("Scatter Chart Category Label Column", "ScatterChartXLabelColumn", Group = "Scatter Chart Data")]

		public int ScatterChartXLabelColumn;

        [AlfaDMember("Scatter Chart Category Value Column", "ScatterChartXValueColumn", Group = "Scatter Chart Data")]

		public int ScatterChartXValueColumn;

        [AlfaDMember("Scatter Chart Category Show Vertical Line Column", "ScatterChartXShowVerticalLineColumn", Group = "Scatter Chart Data")]

		public int ScatterChartXShowVerticalLineColumn;

        [AlfaDMember("Scatter Chart X-Axis Category Query", "ScatterChartCategoryQuery", Group = "Scatter Chart Data", DesignTemplate = "dummy")]

		public int ScatterChartCategoryQuery;



		public BusinessChartReportTemplate()

		{

		}

	}



	/// <summary>
	/// Workbench descriptor. It builds on BusinessChartReportDescriptor, hides the general layout
	/// and data members, and maps the VerticalDW bool to one of two orientation strings.
	/// </summary>
	public class BusinessChartDataWorkbenchReportDescriptor : BusinessChartReportDescriptor

	{

		/// <summary>
		/// Positions in _barOrientations: entry 0 stands for vertical (true) and entry 1 for
		/// horizontal (false).
		/// </summary>
		private const int vertIdx = 0, horIdx = 1;



		/// <summary>
		/// The eligible-columns collections are passed through to the base descriptor unchanged.
		/// </summary>
		public BusinessChartDataWorkbenchReportDescriptor(IAlfaPropertyGrid aGrid,

			BusinessChartReportDef anObject, BusinessChartReportDef.EligibleColumnsCollections aColumnsCollections)

			: base(aGrid, anObject, aColumnsCollections, "Report Description", typeof(BusinessChartDataWorkbenchReportTemplate).FullName + "," +

				   typeof(BusinessChartDataWorkbenchReportTemplate).Assembly.GetName().Name)

		{

			// Applies the workbench hiding after the base constructor has finished building the
			// members.
			this.SetMembersVisibility();

		}



		/// <summary>
		/// Hides the members the workbench does not use. It runs on top of the base visibility
		/// rules.
		/// </summary>
		public override void SetMembersVisibility()

		{

			// Calling the base first means the hides below win over whatever the base decided for
			// these same members.
			base.SetMembersVisibility();



			SetMemberVisible("Height", false);

			SetMemberVisible("Width", false);

			SetMemberVisible("DefaultSorting", false);

			SetMemberVisible("LabelOrientation", false);

			SetMemberVisible("XTitle", false);

			SetMemberVisible("XFormat", false);

			SetMemberVisible("YTitle", false);

			SetMemberVisible("ColorColumn", false);

			SetMemberVisible("ViewColumn", false);

			SetMemberVisible("RefColumn", false);

			SetMemberVisible("YColumn", false);

			// Hides the general orientation member so only VerticalDW controls orientation here.
			SetMemberVisible("Vertical", false);

		}



		/// <summary>
		/// VerticalDW gets a value list; other members defer to the base.
		/// </summary>
		public override bool HasMemberCollection(AlfaMemberDescriptor md)

		{

			return md.Name == "VerticalDW" || base.HasMemberCollection(md);

		}



		public override bool IsMemberCollectionExclusive(AlfaMemberDescriptor md)

		{

			return md.Name == "VerticalDW" || base.IsMemberCollectionExclusive(md);

		}



		/// <summary>
		/// For VerticalDW the offered values are the _barOrientations strings, in array order.
		/// </summary>
		public override StandardValuesCollection GetMemberCollection(AlfaMemberDescriptor md)

		{

			if (md.Name == "VerticalDW")

			{

				return new StandardValuesCollection(_barOrientations);

			}



			return base.GetMemberCollection(md);

		}



		/// <summary>
		/// Turns the stored bool into its display string; other members use the base conversion.
		/// </summary>
		public override object ConvertMemberTo(AlfaMemberDescriptor md, CultureInfo ci,

			object val, System.Type aType)

		{

			if (md.Name != "VerticalDW")

			{

				return base.ConvertMemberTo(md, ci, val, aType);

			}



			// Non-bool input, such as text already chosen in the grid, is returned unchanged.
			if (val is bool)

			{

				// true selects index 0 (vertical) and false selects index 1 (horizontal).
				int idx = (bool)val ? vertIdx : horIdx;

				return _barOrientations[idx];

			}



			return val;

		}



		/// <summary>
		/// Turns the chosen orientation text back into a bool; other members use the base
		/// conversion.
		/// </summary>
		public override object ConvertMemberFrom(AlfaMemberDescriptor md, CultureInfo ci, object val)

		{

			if (md.Name != "VerticalDW")

			{

				return base.ConvertMemberFrom(md, ci, val);

			}



			// ToString requires a non-null val; null throws NullReferenceException.
			var value = val.ToString();

			// IndexOf returns 0 or 1 for a known string and -1 for unknown text.
			var idx = Array.IndexOf(_barOrientations, value);

			// Only index 0 gives true. Index 1 and unknown text (-1) both give false, so anything
			// unrecognised reads as horizontal.
			return idx == vertIdx;

		}



	}

}
