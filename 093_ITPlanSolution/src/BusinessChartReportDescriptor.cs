/*
 * Drives the property-grid view of a BusinessChartReportDef, laid out by
 * BusinessChartReportTemplate unless a template type name is passed in. It supplies drop-down
 * value lists for nine members, turns the boolean Vertical member into translated orientation text
 * and back, and shows or hides members by the chart's BusinessGraphicType. It also opens a nested
 * descriptor for the scatter chart category query. Each constructor stores the eligible column
 * lists before calling SetMembersVisibility, and GetMemberCollection reads those lists each time a
 * column member's list is requested.
 */
using System;
using System.ComponentModel;
using System.Linq;
using QuanoLix;
using PrideRen;
using static System.ComponentModel.TypeConverter;

namespace ITPlanSolution
{
  public class BusinessChartReportDescriptor : AlfaObjDescriptor
  {
    /// <summary>
    /// Translated display texts for the Vertical member. Both conversion methods compare against
    /// these exact strings, so their order must match vertIdx and horIdx.
    /// </summary>
    protected string[] _barOrientations =
      new string[]
        {
          SolTr.Translate(@"Vertical"),
          SolTr.Translate(@"Horizontal")
        };
    /// <summary>
    /// Source of the column name lists offered for the column members, set once in each
    /// constructor.
    /// </summary>
    private readonly BusinessChartReportDef.EligibleColumnsCollections _columnsCollections;

    public BusinessChartReportDescriptor(IAlfaPropertyGrid aGrid,
                                         BusinessChartReportDef anObject,
                                         BusinessChartReportDef.EligibleColumnsCollections aColumnsCollections)
      : base(aGrid, anObject, "Report Description", typeof (BusinessChartReportTemplate).FullName + "," + typeof (BusinessChartReportTemplate).Assembly.GetName().Name)
    {
      _columnsCollections = aColumnsCollections;
      SetMembersVisibility();
    }

    public BusinessChartReportDescriptor(IAlfaPropertyGrid aGrid,
                                         BusinessChartReportDef anObject,
                                         BusinessChartReportDef.EligibleColumnsCollections aColumnsCollections,
                                         string aName)
      : base(aGrid, anObject, aName, typeof (BusinessChartReportTemplate).FullName + "," + typeof (BusinessChartReportTemplate).Assembly.GetName().Name)
    {
      _columnsCollections = aColumnsCollections;
      SetMembersVisibility();
    }

    public BusinessChartReportDescriptor(IAlfaPropertyGrid aGrid,
                                         BusinessChartReportDef anObject,
                                         BusinessChartReportDef.EligibleColumnsCollections aColumnsCollections,
                                         string aName,
                                         string aTemplType)
      : base(aGrid, anObject, aName, aTemplType)
    {
      _columnsCollections = aColumnsCollections;
      SetMembersVisibility();
    }

    /// <summary>
    /// Positions in _barOrientations: a true Vertical value maps to index 0 and false maps to index
    /// 1.
    /// </summary>
    private const int vertIdx = 0;
    private const int horIdx = 1;
    /// <summary>
    /// Names that get a value list. Every entry here needs a matching case in GetMemberCollection,
    /// otherwise the name reports a list but falls through to the base lookup.
    /// </summary>
    private static string[] _membersWithCollections =
      new string[]
        {
          "Vertical",
          "YAxisSelectorColumn",
          "YColumn",
          "RefColumn",
          "ColorColumn",
          "ViewColumn",
          "ChartTypeColumn",
          "SunburstChartIdColumn",
          "SunburstChartParentColumn",
        };

    /// <summary>
    /// Reports a list for the names above and defers to the base class for all other members.
    /// </summary>
    public override bool HasMemberCollection(AlfaMemberDescriptor md) {
      return _membersWithCollections.Contains(md.Name) || base.HasMemberCollection(md);
    }

    /// <summary>
    /// Uses the same name list, so every member reported as having a list here is also reported
    /// exclusive.
    /// </summary>
    public override bool IsMemberCollectionExclusive(AlfaMemberDescriptor md) {
      return _membersWithCollections.Contains(md.Name) || base.IsMemberCollectionExclusive(md);
    }

    /// <summary>
    /// Maps each member name to its list: Vertical gets the two orientation texts, and each column
    /// member gets the collection for its CollectionType from _columnsCollections.
    /// </summary>
    public override StandardValuesCollection GetMemberCollection(AlfaMemberDescriptor md) {
      switch (md.Name) {
        case "Vertical":
          return new StandardValuesCollection(_barOrientations);

        case "YAxisSelectorColumn":
          return new StandardValuesCollection(_columnsCollections.GetCollection(BusinessChartReportDef.EligibleColumnsCollections.CollectionType.YSelection));

        case "YColumn":
          return new StandardValuesCollection(_columnsCollections.GetCollection(BusinessChartReportDef.EligibleColumnsCollections.CollectionType.Y));

        case "RefColumn":
          return new StandardValuesCollection(_columnsCollections.GetCollection(BusinessChartReportDef.EligibleColumnsCollections.CollectionType.Ref));

        case "ColorColumn":
          return new StandardValuesCollection(_columnsCollections.GetCollection(BusinessChartReportDef.EligibleColumnsCollections.CollectionType.Color));

        case "ViewColumn":
          return new StandardValuesCollection(_columnsCollections.GetCollection(BusinessChartReportDef.EligibleColumnsCollections.CollectionType.View));

        case "ChartTypeColumn":
          return new StandardValuesCollection(_columnsCollections.GetCollection(BusinessChartReportDef.EligibleColumnsCollections.CollectionType.ChartType));

        // The sunburst id and parent members both draw from the same ParentChild collection.
        case "SunburstChartIdColumn":
          return new StandardValuesCollection(_columnsCollections.GetCollection(BusinessChartReportDef.EligibleColumnsCollections.CollectionType.ParentChild));

        case "SunburstChartParentColumn":
          return new StandardValuesCollection(_columnsCollections.GetCollection(BusinessChartReportDef.EligibleColumnsCollections.CollectionType.ParentChild));
      }
      return base.GetMemberCollection(md);
    }

    /// <summary>
    /// For Vertical, a bool becomes display text: true gives the translated "Vertical" and false
    /// gives the translated "Horizontal". Any non-bool value passes through unchanged.
    /// </summary>
    public override object ConvertMemberTo(AlfaMemberDescriptor md, System.Globalization.CultureInfo ci, object val, Type aType) {
      if (md.Name != "Vertical")
        return base.ConvertMemberTo(md, ci, val, aType);

      if (val is bool) {
        var idx = ((bool) val)
                    ? vertIdx
                    : horIdx;
        return _barOrientations[idx];
      }
      return val;
    }

    /// <summary>
    /// Turns display text back into the bool. Text equal to the first orientation gives true, while
    /// the second orientation gives false. Any text not in the list also gives false, because
    /// IndexOf returns -1.
    /// </summary>
    public override object ConvertMemberFrom(AlfaMemberDescriptor md, System.Globalization.CultureInfo ci, object val) {
      if (md.Name != "Vertical")
        return base.ConvertMemberFrom(md, ci, val);

      var str = val.ToString();
      return Array.IndexOf(_barOrientations, str) == vertIdx;
    }

    /// <summary>
    /// The scatter category query gets its own descriptor over the query object, with its name row
    /// hidden. Other members use the base lookup.
    /// </summary>
    public override AlfaObjDescriptor GetNextDescriptor(AlfaDMemberAttribute attr) {
      if ("ScatterChartCategoryQuery".Equals(attr.Getter))
        return new ReportQueryBaseDescriptor(grid, ((BusinessChartReportDef)baseObject).ScatterChartCategoryQuery) {
          NameVisible = false
        };
      return base.GetNextDescriptor(attr);
    }

    /// <summary>
    /// Reads the chart type once and sets visibility from it. Bar-only, combination-only,
    /// area-only, sunburst-only and scatter-only members show only for their own type, while
    /// XTitle, YTitle and LabelOrientation show for every type except SunburstDiagram. For example,
    /// a BarChart shows Vertical, ValueTagVertical and BarSeriesPlacement and hides the sunburst
    /// and scatter members.
    /// </summary>
    public virtual void SetMembersVisibility() {
      var aType = ((BusinessChartReportDef)baseObject).BusinessGraphicType;
      SetMemberVisible("Vertical", aType == BusinessChartReportType.BarChart);
      SetMemberVisible("ValueTagVertical", aType == BusinessChartReportType.BarChart);
      SetMemberVisible("BarSeriesPlacement", aType == BusinessChartReportType.BarChart);
      SetMemberVisible("ShowSecondaryYAxis", aType == BusinessChartReportType.CombinationChart);
      SetMemberVisible("Y2AxisTitle", aType == BusinessChartReportType.CombinationChart);
      SetMemberVisible("Stacked", aType == BusinessChartReportType.AreaChart);
      SetMemberVisible("YAxisSelectorColumn", aType == BusinessChartReportType.CombinationChart);
      SetMemberVisible("ChartTypeColumn", aType == BusinessChartReportType.CombinationChart);

      SetMemberVisible("SunburstChartIdColumn", aType == BusinessChartReportType.SunburstDiagram);
      SetMemberVisible("SunburstChartParentColumn", aType == BusinessChartReportType.SunburstDiagram);
      SetMemberVisible("XTitle", aType != BusinessChartReportType.SunburstDiagram);
      SetMemberVisible("YTitle", aType != BusinessChartReportType.SunburstDiagram);
      SetMemberVisible("LabelOrientation", aType != BusinessChartReportType.SunburstDiagram);

      SetMemberVisible("ScatterChartSeriesShowRegressionLineColumn", aType == BusinessChartReportType.ScatterChart);
      SetMemberVisible("ScatterChartCategoryQuery", aType == BusinessChartReportType.ScatterChart);
      SetMemberVisible("ScatterChartXLabelColumn", aType == BusinessChartReportType.ScatterChart);
      SetMemberVisible("ScatterChartXValueColumn", aType == BusinessChartReportType.ScatterChart);
      SetMemberVisible("ScatterChartXShowVerticalLineColumn", aType == BusinessChartReportType.ScatterChart);
    }
  }
}
