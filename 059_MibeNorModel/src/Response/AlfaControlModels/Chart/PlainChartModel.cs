/*
 * Holds one flat settings object covering several kinds of chart view, plus small helper types
 * used by its members. Axis, series, legend, tooltip and title settings sit beside scale and range
 * settings, and beside task, dependency, column, filter, sorting and editing settings. Most
 * members are nullable or reference types, so any group a view does not use simply stays null. A
 * few members are typed as object, and the helper classes below supply typed shapes for others.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json.Serialization;

namespace MibeNor.Model.Response.AlfaControlModels.Chart
{
    public class PlainChartModel
    {
        public ArgumentAxisModel ArgumentAxis { get; set; }

        /// <summary>
        /// ValueAxis holds a single axis and ValueAxisArray holds several, and both can be set on
        /// one instance.
        /// </summary>
        public ValueAxisModel ValueAxis { get; set; }

        public ValueAxisModel[] ValueAxisArray { get; set; }

        public PlainChartSeriesModel[] Series { get; set; }

        /// <summary>
        /// AutoHidePointMarkers and ShowBorder are plain bools defaulting to false, unlike the
        /// nullable flags further down, where null means unset.
        /// </summary>
        public bool AutoHidePointMarkers { get; set; }

        public ChartMarginModel Margin { get; set; }

        /// <summary>
        /// Typed as object, so data of any shape can be assigned. The same holds for Tasks,
        /// Toolbar, EnterpriceIcons and DependencyTypeDataSource.
        /// </summary>
        public object DataSource { get; set; }

        public PlainChartCommonSeriesSettingsModel CommonSeriesSettings { get; set; }

        public ChartTooltipModel Tooltip { get; set; }

        public PlainChartLegendModel Legend { get; set; }

        public ChartCommonAxisSettingsModel CommonAxisSettings { get; set; }

        public ChartAnimationModel Animation { get; set; }

        public TitleModel Title { get; set; }

        public ControlSize Size { get; set; }

        public bool ShowBorder { get; set; }

        public PlainChartCommonPaneSettingsModel PaneSettings { get; set; }

        public SeriesTemplateModel SeriesTemplate { get; set; }

        public string ContainerBackgroundColor { get; set; }

        public double? BarGroupPadding { get; set; }

        public bool? Rotated { get; set; }

        public string Type { get; set; }

        public string SegmentsDirection { get; set; }

        public string ResolveLabelOverlapping { get; set; }

        public bool? ShowInLegend { get; set; }

        public string TagField { get; set; }

        public string ValueField { get; set; }

        public bool? Visible { get; set; }

        public bool? UseSpiderWeb { get; set; }

        public string RadarType { get; set; }
        /// <summary>
        /// Geometry through SubValueData, together with the min and max captions and StartValue and
        /// EndValue, form a scale and range group. Value is an int?, while Subvalues, StartValue
        /// and EndValue are doubles.
        /// </summary>
        public GeometryModel Geometry { get; set; }
        public ScaleModel Scale { get; set; }
        public SubvalueIndicatorModel SubvalueIndicator { get; set; }
        public double[] Subvalues { get; set; }
        public int? Value { get; set; }
        public ValueIndicatorModel ValueIndicator { get; set; }
        public RangeContainerModel RangeContainer { get; set; }
        public List<SubValueData> SubValueData { get; set; }
        public string MinValueCaption { get; set; }
        public string MaxValueCaption { get; set; }
        public double? StartValue { get; set; }
        public double? EndValue { get; set; }
        public string NumberSuffixValue { get; set; }
        public string NumberPrefixValue { get; set; }
        public string CenterLabelCaption { get; set; }
        public string CenterTemplate { get; set; }
        /// <summary>
        /// Tasks, Dependencies, Columns, ScaleType, ScaleTypeRange, StripLines, Editing, Validation
        /// and the date members make up the task list group.
        /// </summary>
        public object Tasks { get; set; }
        public DependenciesDataSource Dependencies { get; set; }
        public string ScaleType { get; set; }
        /// <summary>
        /// A new ScaleTypeRange starts with Max set to "years" and Min set to "weeks".
        /// </summary>
        public ScaleTypeRange ScaleTypeRange { get; set; }
        public List<TaskColumn> Columns { get; set; }
        public int? RootValue { get; set; }
        public List<StripData> StripLines { get; set; }
        public object Toolbar { get; set; }
        public Editing Editing { get; set; }
        public string LayoutStartDate { get; set; }
        /// <summary>
        /// StartDateRange and EndDateRange are DateTime?, whereas LayoutStartDate and the task
        /// Start and End values are strings.
        /// </summary>
        public DateTime? StartDateRange { get; set; }
        public DateTime? EndDateRange { get; set; }
        public FilterRow FilterRow { get; set; }
        public Sorting Sorting { get; set; }
        public string[] Palette { get; set; }
        public Validation Validation { get; set; }
        public bool? ShowPercentValue { get; set; }
        /// <summary>
        /// DecimalValue is the only decimal member in this class.
        /// </summary>
        public decimal? DecimalValue { get; set; }
        public int? TaskListWidth { get; set; }
        public object EnterpriceIcons { get; set; }
        public bool? ColumnAutoWidth { get; set; }
        public IDictionary<string, string> ElementAttr { get; set; }
        public bool? IsDataWorkBench { get; set; }
        public Exp Export { get; set; }
        public string TypeOfChart { get; set; }
        public bool? ShowTotalDWB { get; set; }
        public string NoDataText { get; set; }
        public ContextMenu ContextMenu { get; set; }
        public string SelectedRowKey { get; set; }
        public object DependencyTypeDataSource { get; set; }
        public bool? IsReadonlyDependency { get; set; }
        public string DateFormat { get; set; }
        public bool? IsFiscalYear { get; set; }
        public double? FiscalYearStartMonth { get; set; }
        /// <summary>
        /// IsFiscalYear, FiscalYearStartMonth and FiscalYearCellPrefix form a group. The prefix is
        /// the only string in this class with a default, "FY".
        /// </summary>
        public string FiscalYearCellPrefix { get; set; } = "FY";
        public string ThemeColor { get; set; }
        public bool? IsDataQuality { get; set; }
    }
    /// <summary>
    /// ContextMenu, Editing, FilterRow and HeaderFilter each wrap a single switch. FilterRow and
    /// HeaderFilter use a plain bool, while the other two use bool?.
    /// </summary>
    public class ContextMenu
    {
        public bool? Enabled { get; set; }
    }
    /// <summary>
    /// Export settings. Enabled starts as true, so a new instance is enabled unless it is set
    /// otherwise.
    /// </summary>
    public class Exp
    {
        public bool? Enabled { get; set; } = true;
        public string FileName { get; set; }
        public string BackgroundColor { get; set; }
    }
    public class ScaleTypeRange
    {
        public string Max { get; set; } = "years";
        public string Min { get; set; } = "weeks";
    }
    /// <summary>
    /// Widget starts with the value of the dxButton constant. The member options keeps its
    /// lowercase name and holds an Options instance.
    /// </summary>
    public class Custom
    {
        public const string dxButton = "dxButton";
        public string Widget { get; set; } = dxButton;
        public Options options { get; set; }
    }
    public class Options
    {
        public bool Disabled { get; set; }
        public string Hint { get; set; }
        /// <summary>
        /// Icon and StylingMode are public fields, not properties, so code that reads only
        /// properties through reflection skips them. StylingMode starts as "text".
        /// </summary>
        public string Icon;
        public string StylingMode = "text";
    }
    public class FilterRow
    {
        public bool Visible { get; set; }
    }
    public class HeaderFilter
    {
        public bool Visible { get; set; }
    }
    public class Sorting
    {
        public const string Mode_None = "none";
        public const string Mode_Multiple = "multiple";
        public const string Mode_Single = "single";
        /// <summary>
        /// Mode takes one of the three constants above but has no default, so it stays null until
        /// set.
        /// </summary>
        public string Mode { get; set; }
    }
    public class Editing
    {
        public bool? Enabled { get; set; }
    }
    /// <summary>
    /// Wraps the same StripData list type that PlainChartModel.StripLines holds directly.
    /// </summary>
    public class StripLine
    {
        public List<StripData> StripLines { get; set; }
    }
    public class StripData
    {
        public string CssClass { get; set; }
        /// <summary>
        /// Start and End are strings, not dates, so this class enforces no date format.
        /// </summary>
        public string End { get; set; }
        public string Start { get; set; }
        public string Title { get; set; }
    }
    public class TaskDataSource
    {
        public List<TaskData> DataSource { get; set; }
    }
    public class TaskData
    {
        public int? ID { get; set; }
        public int? ParentId { get; set; }
        public string Title { get; set; }
        public string TitleExpr { get; set; }
        public string Start { get; set; }
        public string End { get; set; }
        public int? Progress { get; set; }
    }
    public class TaskColumn
    {
        public string DataField { get; set; }
        public string Caption { get; set; }
        public string Width { get; set; }
        public bool? Visible { get; set; }
        public string SortOrder { get; set; }
        public bool? AllowSorting { get; set; }
    }
    public class DependenciesDataSource
    {
        public List<DependencyData> DataSource { get; set; }
    }
    /// <summary>
    /// Id is a string, while PredecessorId, SuccessorId and TypeId are int?, the same type as
    /// TaskData.ID and DependencyType.ID.
    /// </summary>
    public class DependencyData
    {
        public string Id { get; set; }
        public int? PredecessorId { get; set; }
        public int? SuccessorId { get; set; }
        public int? TypeId { get; set; }
        public string Hint { get; set; }
        public string Color { get; set; }
        public string PredecessorDate { get; set; }
        public string SuccessorDate { get; set; }
        public string RefStr { get; set; }
        public bool? OverrideDependencyColor { get; set; }
    }
    /// <summary>
    /// This class wraps a typed list, while PlainChartModel.DependencyTypeDataSource is an untyped
    /// object.
    /// </summary>
    public class DependencyTypesDataSource
    {
        public List<DependencyType> DataSource { get; set; }
    }
    public class DependencyType
    {
        public int? ID { get; set; }
        public string Color { get; set; }
        public string RefStr { get; set; }
        public string TypeName { get; set; }
    }
    public class Validation
    {
        public bool? AutoUpdateParentTasks { get; set; }
        public bool? ValidateDependencies { get; set; }
    }
}
