/*
 * Holds a report definition: its stored settings, how they move between a model instance, a data
 * set row and XML, and how a runnable view definition is built from them. ReadXml or
 * GetFromDataSet fill the fields first. CreateTmpView then dispatches on Type, reusing the viewDef
 * field or calling a builder (native SQL, query-language 4.0 or 5.0, quick search) that parses the
 * query, lays out one control per parameter plus an Update button and a result presentation, and
 * stores its view back in viewDef. The runtime copy is named by GetReportViewName and then given
 * its help index and object selector. Error views, query scanning, reflection-created handlers,
 * renaming and a save/restore pair around customization work on the same fields.
 */
#region

using System;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using System.Collections;
using System.Drawing;
using System.Globalization;
using System.Threading;
using QuanoLix;
using QuanoLix.Utilities;
using System.Reflection;
using System.IO;
using AlfaCore.Widget;
using System.Collections.Generic;
using AlfaCore.DatabaseTableUsageModel;

#endregion

namespace AlfaCore
{
  public partial class AlfaReport : AlfaReportBase, IAssistantOwner, IAlfaDbRestrictedObject
  {
    /// <summary>
    /// Names of the offline-execution and usage-info columns; each is written or read only after
    /// checking that the instance class or data set has it, so report classes without these columns
    /// still load and save.
    /// </summary>
    private const string ExecuteOfflinePropName = "EXECUTEOFFLINE";
    private const string OfflineResultRetentionTimePropName = "OFFL_RESULT_RETENTION_TIME";
    private const string OfflineCompletionMessagePropName = "OFFL_COMPLETION_MESSAGE";
    private const string EstimatedExecutionTimePropName = "ESTIMATED_EXEC_TIME";
    private const string ClassPropertiesUsageInfoPropName = "CLASS_PROP_USAGE_INFO";
    private const string ReportViewNamePrefix = "Report:";
    /// <summary>
    /// Retention default in hours; ReadXml resets to it before reading and WriteXml omits the
    /// attribute when the value equals it, so a report with the default carries no
    /// OfflineResultRetentionTime attribute.
    /// </summary>
    private const int DefaultOfflineResultRetentionHours = 24;

    public static string BASEARTIFACTVAR = "REPORT_BASEARTIFACT";
    /// <summary>
    /// Name given to the object search control that CreateObjectSelectorPanel places at the top of
    /// the view.
    /// </summary>
    public static string BASEARTIFACTSELECTOR = "REPORT_BASEARTIFACTSELECTOR";

    /// <summary>
    /// Columns that GetClassProperties appends, in this order, only when the report class defines
    /// them; the mandatory list there is always returned in full.
    /// </summary>
    private static readonly string[] _optionalProperties = new string[]
    {
      "EXECUTEONENTER", 
      "TECHCOMMENT",
      "UATYPE",
      "VIEW",
      "BASEREFQUERY",
      "APPLICABLE_API",
      "ANALYSISMODE",
      "ALFAUIBEHAVIOUR",
      "USAGE_GUIDELINE",
      "APPLICABLE_ALFABOT",
      // Offline execution properties
      ExecuteOfflinePropName,
      OfflineResultRetentionTimePropName,
      OfflineCompletionMessagePropName,
      EstimatedExecutionTimePropName,
      ClassPropertiesUsageInfoPropName,
      "ADHOC",
      "RESTRICTTOADMINPROFILES"
    };

    /// <summary>
    /// Always and Optional make the HelpIndex of native SQL reports point at the pivot analysis
    /// help file; Never and Obsolete stop CreateDevExpressButtonWhenEnabled from adding the pivot
    /// button. Obsolete is also the value used when stored text does not parse, and only Always
    /// with a Query or NativeSql type opens the report directly as a pivot table in CreateTmpView.
    /// </summary>
    public enum AnalysisModes
    {
      Optional = 0,
      Always = 1,
      Never = 2,
      Obsolete = 3,
    }

    /// <summary>
    /// Standard and None are the values the legacy EnableChartViews flag maps to; Custom makes
    /// CreateTmpView check the query for navigation support and add supplementary chart-view tabs.
    /// </summary>
    public enum ChartViewModeType
    {
      None = 0,
      Standard = 1,
      Custom = 2,
    }

    /// <summary>
    /// Undefined is not a stored state: _savedState uses it to mean no customization is in
    /// progress. Plan and Retired each add a reason to the error text, and
    /// CreateViewSupplmentaryTabs uses only reports that are Active.
    /// </summary>
    public enum States
    {
      Undefined = -1,
      Plan = 0,
      Active = 1,
      Retired = 2,
      Deleted = 3,
    }

    /// <summary>
    /// The type selects the builder in CreateSqlReportView and the branch in CreateTmpView; Query,
    /// Custom, NativeSql and QuickSearch also carry an embedded view definition
    /// (HasPersistentView). Unknown is the fallback when stored text does not parse, and
    /// CreateTmpView returns null for it.
    /// </summary>
    public enum Types
    {
      Unknown = 0,
      Query = 1,
      Custom = 2,
      ObjectView = 3,
      Extern = 4,
      NativeSql = 5,
      QuickSearch = 6,
      Navigation = 7,
    }

    protected Types type = Types.Unknown;
    protected States state;
    protected bool bCheckRights = false;
    protected string applyToClass = "";
    protected AlfaStrArray baseClasses = new AlfaStrArray();
    /// <summary>
    /// Query text shared by the Query and NativeSql properties; their setters trim it, but ReadXml
    /// and GetFromDataSet store it as read, so the parsing methods trim again before use.
    /// </summary>
    protected string query = "";
    protected String url = "";
    /// <summary>
    /// Current view definition: loaded from stored XML, or produced and stored by each Create*View
    /// builder; View, CreateTmpView, ScanForQueries, GetUsageType and CreateReportHandler all read
    /// it.
    /// </summary>
    protected AlfaViewDef viewDef;
    /// <summary>
    /// View name; after GetFromDataSet it holds the raw VIEW column text when that text did not
    /// parse into a usable definition.
    /// </summary>
    protected string view = "";
    protected string category = "";
    protected ObjectViewMode objectViewMode = ObjectViewMode.ObjectView;
    protected String helpIndex = "";
    public const String DevExpressPivotLayoutGlobalName = "DevExpressPivotLayout";
    public const String DevExpressContextReportId = "reportId";
    public const String DevExpressContextArtifactRef = "artifactRef";
    public const String ActiveAnalysisHelpIndexFileName = "PivotTable.html";
    public const string DevExpressHelpIndexFileName = "PivotTableAnalysis.html";
    public const string DynamicObjectSelectorPanelName = "REPORTVIEW_ObjectSelectorPanel";
    public const string WidgetReportTemplateName = "WidgetReport";
    internal const string EditableClassViewReportTemplateName = "EditableClassViewReport";
    public const string DataTableReportTemplateName = "DataTableReport";
    protected bool bInplaceNavigation = false;
    protected string biTool = "";
    protected string template = "";
    protected AlfaStrArray publications = new AlfaStrArray();
    /// <summary>
    /// Defaults to true, and WriteXml writes CanCreateExpressView only when it is false, so a
    /// missing attribute means true.
    /// </summary>
    protected bool bExpressView = true;
    protected bool bExecuteOnEnter = true;
    /// <summary>
    /// Persisted as its integer in the model instance and as its name in XML.
    /// </summary>
    protected FunctionUsageType uaType = FunctionUsageType.NoUsage;
    protected string baseRefQuery = "";
    protected string parameters = "";
    protected string usageGuideline = "";

    public string Assistant { get; set; } = "";

    /// <summary>
    /// A null assignment is stored as an empty string, which keeps the usageGuideline.ToString()
    /// call in WriteXml from meeting null.
    /// </summary>
    public string UsageGuideline
    {
      get { return this.usageGuideline; }
      set
      {
        if (value != null)
        {
          this.usageGuideline = value;
        }
        else
        {
          this.usageGuideline = "";
        }
      }
    }


    #region IAssistantOwner Members

    /// <summary>
    /// The assistant is edited with the simple editor and always inside a transaction.
    /// </summary>
    public DefaultEditorType AssistantEditorType
    {
      get { return DefaultEditorType.SimpleEditor; }
    }

    public bool AssistantTransactionRequired
    {
      get { return true; }
    }

    #endregion

    // save the state of the _currentDef after customization
    // was performed
    private AlfaViewDef _savedViewDef;
    /// <summary>
    /// Undefined means no customization is in progress; PrepareForCustomization sets it to the real
    /// state and ResetAfterCustomization sets it back to Undefined, so repeated calls of either
    /// have no further effect.
    /// </summary>
    private States _savedState = States.Undefined;

    public string DbRestrictedUser { get; set; } = "";

    public bool IsRestrictedToAdminProfiles { get; set; }

    public bool ApplicableForAlfaBot { get; set; } = true;

    /// <summary>
    /// Report kinds derived from Type and Template; a console report is a Custom report with no
    /// template but with a view definition.
    /// </summary>
    public bool IsWidgetReport => Type == Types.Custom && Template == WidgetReportTemplateName;
    public bool IsEditableClassViewReport => Type == Types.Custom && Template == EditableClassViewReportTemplateName;
    public bool IsConsoleReport => Type == Types.Custom && (Template.IsEmptyOrNull()) && viewDef != null;

    /// <summary>
    /// True for Custom, NativeSql and Query reports whose template begins with Capture; StartsWith
    /// here is case-sensitive, so a template CaptureForm qualifies and captureForm does not.
    /// </summary>
    public bool IsCaptureReport
    {
      get
      {
        return (Type == Types.Custom || Type == Types.NativeSql || Type == Types.Query)
               && Template.HasContent() && Template.StartsWith("Capture");
      }
    }

    public bool ApplicableForApi { get; set; }

    /// <summary>
    /// Returns the live list, so callers' additions are written by WriteXml and seen by
    /// GetUniqueSecondaryViewName; ReadXml clears and refills it.
    /// </summary>
    public List<SecondaryViewDef> SecondaryViews
    {
      get { return secondaryViews; }
    }

    private List<SecondaryViewDef> secondaryViews = new List<SecondaryViewDef>();
    public string BusinessComment { get; set; } = "";

    public AlfaDataCaptureInfo DataCaptureInfo { get; set; } = new AlfaDataCaptureInfo();

    public AlfaReportClassPropertiesUsageInfo ClassPropertiesUsageInfo { get; set; } = new AlfaReportClassPropertiesUsageInfo();

    public string DataWorkbenchGroup { get; set; } = "";

    /// <summary>
    /// Asks the query-language parser whether the text is in its 5.0 form; the result does not
    /// depend on Type.
    /// </summary>
    public bool IsQuery500()
    {
      return AlfaSqlParser.IsAQL_500(query);
    }
    public bool IsAQLQuery()
    {
      // Query reports always count as query-language, QuickSearch reports only when their text
      // parses as it; IsNativeQuery is the complement for QuickSearch, so a QuickSearch report is
      // exactly one of the two while other types are at most one.
      return (type == Types.Query || (type == Types.QuickSearch && AlfaSqlParser.IsAQL(query)));
    }
    public bool IsNativeQuery()
    {
      return (type == Types.NativeSql || (type == Types.QuickSearch && !(AlfaSqlParser.IsAQL(query))));
    }

    /// <summary>
    /// Offline settings; GetFromDataSet overwrites them only when the column exists and holds a
    /// defined value, and WriteXml writes each only when it differs from its default.
    /// </summary>
    public bool ExecuteOffline { get; set; }
    public string OfflineExecutionCompletionMessage { get; set; } = string.Empty;
    public int OfflineResultRetentionTime { get; set; } = DefaultOfflineResultRetentionHours;
    public int EstimatedExecutionTime { get; set; }
    public bool AdHoc { get; set; }
    public FunctionUsageType UserActivityType
    {
      get { return uaType; }
      set { uaType = value; }
    }

    public string BaseRefQuery
    {
      get { return baseRefQuery; }
      set { baseRefQuery = value; }
    }

    public AnalysisModes AnalysisMode { get; set; }

    public DataWorkbenchReportAccessRight DataWorkbenchAccessibility { get; set; }

    private ChartViewModeType chartViewMode = ChartViewModeType.Standard;

    public ChartViewModeType ChartViewMode
    {
      get { return chartViewMode; }
      set { chartViewMode = value; }
    }

    /// <summary>
    /// Generic or specific report class, used only for AQL report having ChartViewMode = ChartViewModeType.Custom (otherwise it's not used)
    /// </summary>
    private string customChartViewBaseClass = "";

    /// <summary>
    /// Holds a class name optionally followed by a colon and a view descriptor;
    /// CheckReportNavigations splits it, e.g. Risk:Summary gives class Risk and view Summary, and
    /// an empty value falls back to the query's root class for query-language reports.
    /// </summary>
    public string CustomChartViewBaseClass
    {
      get { return customChartViewBaseClass; }
      set { customChartViewBaseClass = value; }
    }

    public ReportChartViewsSupport ChartVewsSupport
    {
      get { return chartVewsSupport; }
    }

    /// <summary>
    /// Set only by CreateViewSupplmentaryTabs, on the report that owns the view being given
    /// chart-view tabs; null until then.
    /// </summary>
    protected ReportChartViewsSupport chartVewsSupport;

    public AlfaReport()
      : base()
    { }

    public AlfaReport(String aName)
      : base(aName)
    { }

    public AlfaReport(AlfaReference aRef)
      : base(aRef)
    { }

    /// <summary>
    /// Result is the mandatory column list followed by each optional column the report class
    /// defines, each prefixed with a comma; e.g. a class having only VIEW and ADHOC gives
    /// ...,CANCREATEEXPRESSVIEW,VIEW,ADHOC. An empty string is returned when the model has no
    /// report class.
    /// </summary>
    public static string GetClassProperties(AlfaModelSource ms)
    {
      String classProps = "" +
            "CAPTION" + "," +
            "NAME" + "," +
            "DESCRIPTION" + "," +
            "PARENT" + "," +
            "ACCESSIBILITY" + "," +
            "VISIBILITY" + "," +
            "CONTENT" + "," +
            "TYPE" + "," +
            "STATE" + "," +
            "APPLYTOCLASS" + "," +
            "BASECLASSES" + "," +
            "CATEGORY" + "," +
            "URL" + "," +
            "QUERY" + "," +
            "CHECKRIGHTS" + "," +
            "PRESENTATION_MODE" + "," +
            "HELPINDEX" + "," +
            "INPLACE_NAVIGATION" + "," +
            "BI_TOOL" + "," +
            "TEMPLATE" + "," +
            "PUBLICATIONS" + "," +
            "CANCREATEEXPRESSVIEW";
      AlfaClass c = ms.FindClassByName(CLASS_REPORT);
      if (c == null) return "";

      var propList = string.Join(string.Empty,
              _optionalProperties.Where(p => c.HasProperty(p)).Select(p => "," + p));
      return classProps + propList;
    }

    public AlfaViewDef ViewDef
    {
      get { return viewDef; }
      set { viewDef = value; }
    }

    /// <summary>
    /// The getter prefers the view definition's name, so while viewDef is set, assigning View
    /// changes the stored field but not what the getter returns.
    /// </summary>
    public String View
    {
      get
      {
        if (viewDef != null)
          return viewDef.Name;
        return view;
      }
      set
      {
        view = value;
      }
    }

    /// <summary>
    /// Same field as View but ignores viewDef, so it returns the stored name or text as it stands.
    /// </summary>
    public String ObjectView
    {
      get { return view; }
      set { view = value; }
    }

    public String Url
    {
      get { return url; }
      set { url = value; }
    }

    public String Category
    {
      get { return category; }
      set { category = value; }
    }

    public Types Type
    {
      get { return type; }
      set { type = value; }
    }

    /// <summary>
    /// Decides whether an embedded AlfaView is read by ReadXml and GetFromDataSet and written by
    /// WriteXml; ObjectView, Extern and Unknown reports never persist one.
    /// </summary>
    public bool HasPersistentView
    {
      get { return ((type == Types.Query) || (type == Types.Custom) || (type == Types.NativeSql) || (type == Types.QuickSearch)); }
    }

    public States State
    {
      get { return state; }
      set { state = value; }
    }

    public String Parameters
    {
      get { return parameters; }
      set { parameters = value; }
    }

    public ObjectViewMode ObjectViewMode
    {
      get { return objectViewMode; }
      set { objectViewMode = value; }
    }

    /// <summary>
    /// For native SQL reports whose stored index is not a custom help link, analysis mode Always or
    /// Optional replaces it with the pivot analysis help file; every other case returns the stored
    /// value. The setter always stores the raw value, and CreateTmpView copies this getter's result
    /// into the runtime view.
    /// </summary>
    public string HelpIndex
    {
      get
      {
        if ((Type == Types.NativeSql || Type == Types.NativeSql) && !AlfaHelpManager.IsCustomHelpLink(helpIndex))
        {
          if (AnalysisMode == AnalysisModes.Always || AnalysisMode == AnalysisModes.Optional)
            return DevExpressHelpIndexFileName;
        }
        return helpIndex;
      }
      set { helpIndex = value; }
    }


    public bool CheckRights
    {
      get { return bCheckRights; }
      set { bCheckRights = value; }
    }

    /// <summary>
    /// Text of the report's reference, used to name generated views, e.g. Report_ followed by this
    /// text.
    /// </summary>
    public string InstanceId
    {
      get { return reference.ToString(); }
    }

    public string ApplyToClass
    {
      get { return applyToClass; }
      set { applyToClass = value; }
    }

    public AlfaStrArray BaseClasses
    {
      get { return baseClasses; }
      set { baseClasses = value; }
    }

    /// <summary>
    /// Trims on assignment, so a null value throws; Query and NativeSql are two names for the same
    /// text.
    /// </summary>
    public String Query
    {
      get { return query; }
      set { query = value.Trim(); }
    }

    public String NativeSql
    {
      get { return query; }
      set { query = value.Trim(); }
    }

    public bool InplaceNavigation
    {
      get { return bInplaceNavigation; }
      set { bInplaceNavigation = value; }
    }

    public string BITool
    {
      get { return biTool; }
      set { biTool = value; }
    }

    public string Template
    {
      get { return template; }
      set { template = value; }
    }

    public AlfaStrArray PublicationDefs
    {
      get { return publications; }
      set { publications = value; }
    }

    public bool CanCreateExpressView
    {
      get { return bExpressView; }
      set { bExpressView = value; }
    }

    public bool ExecuteOnEnter
    {
      get { return bExecuteOnEnter; }
      set { bExecuteOnEnter = value; }
    }

    /// <summary>
    /// Collects name and value type for each query parameter whose type can be resolved; a blank
    /// query gives an empty list. Native SQL text is first reduced to its statement by
    /// AlfaNativeSql and parsed, and parameters whose class and property are unknown are left out.
    /// Query-language text goes through CreateQuery, which throws if it cannot be parsed or its
    /// root class is unknown.
    /// </summary>
    public List<AlfaReportParamInfo> GetQueryParamerterInfos(AlfaModelSource ms)
    {
      var result = new List<AlfaReportParamInfo>();
      string q = query.Trim();
      if (string.IsNullOrWhiteSpace(q)) return result;

      if (type == Types.NativeSql)
      {
        NativeSqlParamArray sql = new NativeSqlParamArray();
        AlfaNativeSql native = new AlfaNativeSql();
        native.SetText(q);
        // Only the statement part reaches the parser; each parsed parameter carries the class and
        // property names used below to find its value type.
        q = native.Statement;
        NativeSqlParser parser = new NativeSqlParser(ms);
        parser.Parse(q, false);
        sql = parser.GetParams();
        for (int i = 0; i < sql.Count; i++)
        {
          NativeSqlParam param = sql[i];
          AlfaProperty prop = ms.FindPropertyByName(param.ClassName, param.PropertyName);
          if (prop != null)
          {
            var item = new AlfaReportParamInfo(param.Name, prop.Type);
            result.Add(item);
          }
        }
      }
      else
      {
        AlfaQueryParamArray parts = CreateQuery(ms).GetParameters();
        // Names are marked processed before the property check, so the first occurrence of a name
        // decides: if it has no property, later occurrences of the same name with a property are
        // not added either.
        AlfaStrArray processedProps = new AlfaStrArray();
        for (int i = 0; i < parts.Count; i++)
        {
          AlfaQueryParam param = parts[i];
          for (int n = 0; n < param.Parameters.Count; n++)
          {
            if (!processedProps.Contains(param.Parameters[n]))
            {
              processedProps.Add(param.Parameters[n]);
              if (param.Property != null)
              {
                var item = new AlfaReportParamInfo(param.Parameters[n], param.Property.Type);
                result.Add(item);
              }
            }
          }
        }
      }
      return result;
    }

    /// <summary>
    /// Same two parsing paths as GetQueryParamerterInfos but returns names only; the native path
    /// adds every parsed name as it comes, while the query path lets the query object fill the
    /// array.
    /// </summary>
    public AlfaStrArray GetQueryParamerterNames(AlfaModelSource ms)
    {
      AlfaStrArray names = new AlfaStrArray();
      string q = query.Trim();
      if (string.IsNullOrWhiteSpace(q)) return names;

      if (type == Types.NativeSql)
      {
        NativeSqlParamArray sql = new NativeSqlParamArray();
        AlfaNativeSql native = new AlfaNativeSql();
        native.SetText(q);
        q = native.Statement;
        NativeSqlParser parser = new NativeSqlParser(ms);
        parser.Parse(q, false);
        sql = parser.GetParams();
        for (int i = 0; i < sql.Count; i++)
        {
          names.Add(sql[i].Name);
        }
      }
      else
      {
        CreateQuery(ms).GetParameterNames(names);
      }
      return names;
    }

    /// <summary>
    /// Returns iniName unchanged when no secondary view uses it; otherwise appends an underscore
    /// and the first free counter, e.g. Main taken gives Main_1, or Main_2 if Main_1 is also taken.
    /// An empty or null name starts from SV_ plus the report name, so the first try is SV_Sales_1
    /// for a report named Sales.
    /// </summary>
    public string GetUniqueSecondaryViewName(string iniName)
    {
      int counter = 1;
      if (!string.IsNullOrEmpty(iniName))
      {
        if (secondaryViews.Find(a => a.Name == iniName) == null)
          return iniName;
        iniName += "_";
      }
      else
      {
        iniName = "SV_" + name + "_";
      }

      NameMatcher matcher;
      // A fresh matcher per try carries the candidate name into the Find predicate; the counter is
      // increased after use, so tries run 1, 2, 3 and so on.
      do
      {
        matcher = new NameMatcher();
        matcher.aName = iniName + (counter++).ToString();
      } while (secondaryViews.Find(matcher.Matches) != null);
      return matcher.aName;
    }

    /// <summary>
    /// Static field holding an AsyncLocal set by StartCollectingTableUsage; while it is non-null,
    /// CreateTmpView adds this report's class property usage to the accumulator. Code running in an
    /// async flow that did not inherit the value sees a null Value.
    /// </summary>
    private static AsyncLocal<DatabaseTablesUsage> _tablesUsageDataCollector;
    /// <summary>
    /// True only for Query or NativeSql reports with analysis mode Always; CreateTmpView then opens
    /// the pivot table view instead of the report's own view.
    /// </summary>
    public bool IsAnaysisVewModeByDefault()
    {
      return ((Type == AlfaReport.Types.NativeSql || Type == AlfaReport.Types.Query) && AnalysisMode == AlfaReport.AnalysisModes.Always);
    }

    /// <summary>
    /// Each call creates a new AsyncLocal, replacing any earlier one, and sets the accumulator for
    /// the calling flow; StopCollectingTableUsage drops the field so later CreateTmpView calls stop
    /// collecting.
    /// </summary>
    public static void StartCollectingTableUsage(DatabaseTablesUsage anAccumulator)
    {
      _tablesUsageDataCollector = new AsyncLocal<DatabaseTablesUsage>();
      _tablesUsageDataCollector.Value = anAccumulator;
    }
    public static void StopCollectingTableUsage()
    {
      _tablesUsageDataCollector = null;
    }

    /// <summary>
    /// Copies the fields into a model instance after the base class has written its own. Enums are
    /// stored by name except UATYPE, which is stored as its integer; columns that only some report
    /// classes have are checked with HasProperty first, while the rest are written without that
    /// check.
    /// </summary>
    public override void PutIntoInstance(AlfaInstance anInst)
    {
      base.PutIntoInstance(anInst);

      anInst.PutValue("TYPE", type.ToString());
      anInst.PutValue("PRESENTATION_MODE", objectViewMode.ToString());
      anInst.PutValue("QUERY", query);
      anInst.PutValue("URL", url);
      anInst.PutValue("CHECKRIGHTS", bCheckRights);
      anInst.PutValue("STATE", state.ToString());
      anInst.PutValue("CATEGORY", category);
      anInst.PutValue("HELPINDEX", helpIndex);
      anInst.PutValue("APPLYTOCLASS", applyToClass);
      anInst.PutValue("INPLACE_NAVIGATION", bInplaceNavigation);
      anInst.PutValue("BI_TOOL", biTool);
      anInst.PutValue("TEMPLATE", template);
      anInst.PutValue("CANCREATEEXPRESSVIEW", bExpressView);
      if (anInst.Class.HasProperty("EXECUTEONENTER"))
        anInst.PutValue("EXECUTEONENTER", bExecuteOnEnter);
      if (anInst.Class.HasProperty(ExecuteOfflinePropName))
      {
        anInst.PutValue(ExecuteOfflinePropName, ExecuteOffline);
      }
      if (anInst.Class.HasProperty(OfflineCompletionMessagePropName))
      {
        anInst.PutValue(OfflineCompletionMessagePropName, OfflineExecutionCompletionMessage);
      }
      if (anInst.Class.HasProperty(EstimatedExecutionTimePropName))
      {
        anInst.PutValue(EstimatedExecutionTimePropName, EstimatedExecutionTime);
      }
      if (anInst.Class.HasProperty(OfflineResultRetentionTimePropName))
      {
        anInst.PutValue(OfflineResultRetentionTimePropName, OfflineResultRetentionTime);
      }
      // Usage info is written only when it has content; otherwise the instance's existing value is
      // left as it was.
      if (anInst.Class.HasProperty(ClassPropertiesUsageInfoPropName) && ClassPropertiesUsageInfo.HasContent())
      {
        anInst.PutValue(ClassPropertiesUsageInfoPropName, ClassPropertiesUsageInfo.ToSerializedForm());
      }
      if (anInst.Class.HasProperty("UATYPE"))
        anInst.PutValue("UATYPE", (int)uaType);

      // Empty lists clear the column instead of writing an empty string; non-empty ones are stored
      // comma-joined, e.g. ClassA,ClassB.
      if (baseClasses.Count > 0)
        anInst.PutValue("BASECLASSES", baseClasses.ToCommaString());
      else
        anInst.ClearValue("BASECLASSES", false);

      if (publications.Count > 0)
        anInst.PutValue("PUBLICATIONS", publications.ToCommaString());
      else
        anInst.ClearValue("PUBLICATIONS", false);

      if (anInst.Class.HasProperty("USAGE_GUIDELINE"))
        anInst.PutValue("USAGE_GUIDELINE", usageGuideline);

      anInst.PutValue("BASEREFQUERY", baseRefQuery);
      anInst.PutValue("APPLICABLE_API", ApplicableForApi);
      anInst.PutValue("APPLICABLE_ALFABOT", ApplicableForAlfaBot);
      anInst.PutValue("ANALYSISMODE", AnalysisMode.ToString());
      anInst.PutValue("CHARTVIEWMODE", ChartViewMode);
      anInst.PutValue("CUSTOMCHARTVIEWBASECLASS", CustomChartViewBaseClass);

      anInst.PutValue("BUSINESS_COMMENT", BusinessComment);
      anInst.PutValue("ADHOC", AdHoc);
      if (anInst.Class.HasProperty("RESTRICTTOADMINPROFILES"))
        anInst.PutValue("RESTRICTTOADMINPROFILES", IsRestrictedToAdminProfiles);
    }

    /// <summary>
    /// Default for EstimatedExecutionTime, used by ReadXml to reset the value and by WriteXml to
    /// skip writing the attribute.
    /// </summary>
    const int DefaultEstimatedExecutionTime = 0;

    /// <summary>
    /// Loads the row at index into the fields after the base class has read its part. Mandatory
    /// columns are read directly; optional columns are read only when the data set contains them,
    /// and otherwise the fields keep their current values.
    /// </summary>
    public override void GetFromDataSet(AlfaDataSet ds, int index)
    {
      base.GetFromDataSet(ds, index);

      // A new array so base classes from an earlier load are not kept; Set then fills it from the
      // comma-separated column.
      baseClasses = new AlfaStrArray();

      // An unparsable type is logged and becomes Unknown, for which CreateTmpView builds no view.
      string str = ds.GetString(index, "TYPE", false);
      try
      {
        type = (Types)Enum.Parse(typeof(Types), str);
      }
      catch (Exception e)
      {
        LogHelper.WriteDebug(QuanoLix.LogSubjects.Core, e.Message, e);
        type = Types.Unknown;
      }

      // No fallback here: a state text that is not a States name or number makes Enum.Parse throw
      // out of this method.
      str = ds.GetString(index, "STATE", false);
      state = (States)Enum.Parse(typeof(States), str);

      // The text Normal maps to ObjectView and any other unparsable text to Cockpit.
      str = ds.GetString(index, "PRESENTATION_MODE");
      try
      {
        objectViewMode = (ObjectViewMode)Enum.Parse(typeof(ObjectViewMode), str);
      }
      catch (Exception e)
      {
        LogHelper.WriteDebug(QuanoLix.LogSubjects.Core, e.Message, e);
        if (str.Equals("Normal"))
        {
          objectViewMode = ObjectViewMode.ObjectView;
        }
        else
        {
          objectViewMode = ObjectViewMode.Cockpit;
        }
      }

      bCheckRights = ds.GetBool(index, "CHECKRIGHTS");
      category = ds.GetString(index, "CATEGORY");
      helpIndex = ds.GetString(index, "HELPINDEX");

      query = ds.GetString(index, "QUERY");
      url = ds.GetString(index, "URL");

      applyToClass = ds.GetString(index, "APPLYTOCLASS");
      template = ds.GetString(index, "TEMPLATE");

      str = ds.GetString(index, "BASECLASSES");
      baseClasses.Set(str, ',');
      bInplaceNavigation = ds.GetBool(index, "INPLACE_NAVIGATION");
      biTool = ds.GetString(index, "BI_TOOL");

      str = ds.GetString(index, "PUBLICATIONS");
      publications.Set(str, ',');
      bExpressView = ds.GetBool(index, "CANCREATEEXPRESSVIEW");

      if (ds.Columns.Contains("ADHOC"))
        AdHoc = ds.GetBool(index, "ADHOC");

      // Only a defined value overrides ExecuteOffline, so a null column leaves the current value,
      // false on a new report.
      if (ds.Columns.Contains(ExecuteOfflinePropName))
      {
        AlfaValue val = ds.GetValue(index, ExecuteOfflinePropName);
        if (val.Defined())
        {
          ExecuteOffline = (val as AlfaBoolValue).Datum;
        }
      }
      if (ds.Columns.Contains(EstimatedExecutionTimePropName))
      {
        AlfaValue val = ds.GetValue(index, EstimatedExecutionTimePropName);
        if (val.Defined())
        {
          EstimatedExecutionTime = (val as AlfaIntValue).Datum;
        }
      }
      if (ds.Columns.Contains(OfflineResultRetentionTimePropName))
      {
        AlfaValue val = ds.GetValue(index, OfflineResultRetentionTimePropName);
        if (val.Defined())
        {
          OfflineResultRetentionTime = (val as AlfaIntValue).Datum;
        }
      }
      if (ds.Columns.Contains(OfflineCompletionMessagePropName))
      {
        OfflineExecutionCompletionMessage = ds.GetString(index, OfflineCompletionMessagePropName, true);
      }
      // Whenever the column exists the usage info is replaced by what is parsed from its text.
      if (ds.Columns.Contains(ClassPropertiesUsageInfoPropName))
      {
        var usageInfo = AlfaReportClassPropertiesUsageInfo.FromSerializedForm(
          ds.GetString(index, ClassPropertiesUsageInfoPropName, false));
        ClassPropertiesUsageInfo = usageInfo;
      }

      // The integer is cast without a range check, so any stored number becomes the usage type;
      // only a read failure falls back to NoUsage.
      if (ds.Columns.Contains("UATYPE"))
      {
        try
        {
          uaType = (FunctionUsageType)ds.GetInt(index, "UATYPE");
        }
        catch (Exception e)
        {
          LogHelper.WriteDebug(QuanoLix.LogSubjects.Core, e.Message, e);
          uaType = FunctionUsageType.NoUsage;
        }
      }

      // The VIEW column holds the view as XML with root AlfaView. When it parses and the type
      // keeps a persistent view, view becomes the parsed name; otherwise viewDef is dropped and
      // view keeps the raw XML text.
      if (ds.Columns.Contains("VIEW"))
      {
        view = ds.GetString(index, "VIEW");
        viewDef = new AlfaViewDef();
        if (XmlSerializableUtils.ReadXml(viewDef, "AlfaView", view) && HasPersistentView)
          view = viewDef.Name;
        else
          viewDef = null;
      }
      if (ds.Columns.Contains("BASEREFQUERY"))
      {
        baseRefQuery = ds.GetString(index, "BASEREFQUERY");
      }
      if (ds.Columns.Contains("APPLICABLE_API"))
      {
        this.ApplicableForApi = ds.GetBool(index, "APPLICABLE_API");
      }
      // A null column means ApplicableForAlfaBot is true, the same default ReadXml uses.
      if (ds.Columns.Contains("APPLICABLE_ALFABOT"))
      {
        var value = ds.GetNullableBool(index, "APPLICABLE_ALFABOT");
        if (value.HasValue)
          this.ApplicableForAlfaBot = value.Value;
        else
          this.ApplicableForAlfaBot = true;
      }
      if (ds.Columns.Contains("BUSINESS_COMMENT"))
      {
        this.BusinessComment = ds.GetString(index, "BUSINESS_COMMENT");
      }
      // Names and numbers both parse, e.g. Always or 1 gives Always; empty or unknown text gives
      // Obsolete.
      if (ds.Columns.Contains("ANALYSISMODE"))
      {
        var analysisMode = ds.GetString(index, "ANALYSISMODE", false);
        AnalysisModes parsedMode;
        this.AnalysisMode = Enum.TryParse(analysisMode, out parsedMode) ? parsedMode : AnalysisModes.Obsolete;

      }
      // The legacy boolean is read first and CHARTVIEWMODE after it, so when both columns exist
      // the newer one wins.
      if (ds.Columns.Contains("ENABLECHARTVIEWS"))
      {
        bool hasChartMode = ds.GetBool(index, "ENABLECHARTVIEWS");
        chartViewMode = hasChartMode ? ChartViewModeType.Standard : ChartViewModeType.None;
      }

      if (ds.Columns.Contains("CHARTVIEWMODE"))
      {
        // Enum.TryParse sets its output to the default on failure, so unparsable text sets
        // chartViewMode to None, overriding the legacy flag.
        Enum.TryParse(ds.GetString(index, "CHARTVIEWMODE"), out chartViewMode);
        this.customChartViewBaseClass = ds.GetString(index, "CUSTOMCHARTVIEWBASECLASS");
      }


      if (ds.Columns.Contains("RESTRICTTOADMINPROFILES"))
      {
        IsRestrictedToAdminProfiles = ds.GetBool(index, "RESTRICTTOADMINPROFILES");
      }
    }

    /// <summary>
    /// Resets the fields listed first to their defaults so that attributes WriteXml omits at
    /// default come back correctly; other fields keep their values when their attribute is absent.
    /// Base attributes are read, then the report's own attributes, then child elements.
    /// </summary>
    public override void ReadXml(XmlReader reader)
    {
      viewDef = null;
      applyToClass = "";
      baseClasses = new AlfaStrArray();
      bExpressView = true;
      bExecuteOnEnter = true;
      ExecuteOffline = false;
      OfflineExecutionCompletionMessage = string.Empty;
      EstimatedExecutionTime = DefaultEstimatedExecutionTime;
      OfflineResultRetentionTime = DefaultOfflineResultRetentionHours;
      secondaryViews.Clear();
      base.ReadXmlAttributes(reader);

      string str;
      // Attributes are read before child elements; Type must be known before the loop below
      // because HasPersistentView decides whether AlfaView is loaded.
      str = reader.GetAttribute("Type");
      if (str != null)
        try
        {
          type = (Types)Enum.Parse(typeof(Types), str);
        }
        catch (Exception e)
        {
          LogHelper.WriteDebug(QuanoLix.LogSubjects.Core, e.Message, e);
          type = Types.Unknown;
        }

      // PresentationMode is the older attribute; ObjectViewMode is read after it and wins when
      // both are present, and WriteXml writes only ObjectViewMode.
      str = reader.GetAttribute("PresentationMode");
      try
      {
        if (str != null)
          objectViewMode = (ObjectViewMode)Enum.Parse(typeof(ObjectViewMode), str);
      }
      catch (Exception e)
      {
        LogHelper.WriteDebug(QuanoLix.LogSubjects.Core, e.Message, e);
        if (str.Equals("Normal"))
        {
          objectViewMode = ObjectViewMode.ObjectView;
        }
        else
        {
          objectViewMode = ObjectViewMode.Cockpit;
        }
      }

      str = reader.GetAttribute("ObjectViewMode");
      try
      {
        if (str != null)
          objectViewMode = (ObjectViewMode)Enum.Parse(typeof(ObjectViewMode), str);
      }
      catch (Exception e)
      {
        LogHelper.WriteDebug(QuanoLix.LogSubjects.Core, e.Message, e);
        if (str.Equals("Normal"))
        {
          objectViewMode = ObjectViewMode.ObjectView;
        }
        else
        {
          objectViewMode = ObjectViewMode.Cockpit;
        }
      }

      str = reader.GetAttribute("CheckRights");
      if (str != null)
        bCheckRights = XmlConvert.ToBoolean(str);

      // No fallback: an invalid State attribute throws out of ReadXml.
      str = reader.GetAttribute("State");
      if (str != null)
        state = (States)Enum.Parse(typeof(States), str);

      // Query is stored untrimmed while BaseRefQuery is trimmed.
      str = reader.GetAttribute("Query");
      if (str != null)
        query = str;

      str = reader.GetAttribute("BaseRefQuery");
      if (str != null)
        baseRefQuery = str.Trim();

      str = reader.GetAttribute("URL");
      if (str != null)
        url = str;

      str = reader.GetAttribute("Category");
      if (str != null)
        category = str;

      str = reader.GetAttribute("HelpIndex");
      if (str != null)
        helpIndex = str;

      XmlSerializableUtils.GetStringValue(reader, "View", out view);

      str = reader.GetAttribute("ApplyToClass");
      if (str != null)
        applyToClass = str;

      str = reader.GetAttribute("BaseClasses");
      if (str != null)
        baseClasses.Set(str, ',');

      XmlSerializableUtils.GetBoolValue(reader, "InplaceNavigation", out bInplaceNavigation);
      str = reader.GetAttribute("BITool");
      if (str != null)
        biTool = str;

      str = reader.GetAttribute("Template");
      if (str != null)
        template = str;

      str = reader.GetAttribute("Parameters");
      if (str != null)
        parameters = str;

      str = reader.GetAttribute("UsageGuideline");
      if (str != null)
        usageGuideline = str;

      str = reader.GetAttribute("CanCreateExpressView");
      if (str != null)
        bExpressView = XmlConvert.ToBoolean(str);

      str = reader.GetAttribute("ExecuteOnEnter");
      if (str != null)
        bExecuteOnEnter = XmlConvert.ToBoolean(str);
      
      str = reader.GetAttribute("ExecuteOffline");
      if (str != null)
        ExecuteOffline = XmlConvert.ToBoolean(str);

      str = reader.GetAttribute("OfflineResultRetentionTime");
      if (str != null)
        OfflineResultRetentionTime = XmlConvert.ToInt32(str);

      str = reader.GetAttribute("EstimatedExecutionTime");
      if (str != null)
        EstimatedExecutionTime = XmlConvert.ToInt32(str);

      str = reader.GetAttribute("OfflineExecutionCompletionMessage");
      if (str != null)
        OfflineExecutionCompletionMessage = str;
      
      // A missing attribute fails TryParse and resets the usage type to NoUsage rather than
      // keeping the previous value; numeric text is accepted as well as names.
      str = reader.GetAttribute("UAType");
      if (!Enum.TryParse(str, out uaType))
      {
        uaType = FunctionUsageType.NoUsage;
      }

      // Unlike most attributes, a missing Publications attribute empties the list.
      str = reader.GetAttribute("Publications");
      if (str != null)
        publications = new AlfaStrArray(str, ',');
      else
        publications.Clear();
      str = reader.GetAttribute("ApplicableForApi");
      if (str != null)
      {
        this.ApplicableForApi = XmlConvert.ToBoolean(str);
      }

      // A missing attribute means true, matching the property's initial value.
      this.ApplicableForAlfaBot = XmlSerializableUtils.GetBoolean(reader, "ApplicableForAlfaBot", true);

      this.BusinessComment = XmlSerializableUtils.GetString(reader, "BusinessComment");

      str = reader.GetAttribute("EnableChartViews");
      if (str != null)
      {
        bool hasChartMode = XmlConvert.ToBoolean(str);
        chartViewMode = hasChartMode ? ChartViewModeType.Standard : ChartViewModeType.None;
      }

      // Checked for emptiness first, so an empty attribute keeps the mode derived from
      // EnableChartViews; an unparsable non-empty one sets None, since TryParse leaves its default
      // on failure.
      str = reader.GetAttribute("ChartViewMode");
      if (!string.IsNullOrEmpty(str))
      {
        Enum.TryParse(str, out chartViewMode);
      }

      str = reader.GetAttribute("CustomChartViewBaseClass");
      // Always overwritten, so a missing attribute clears any previous base class.
      customChartViewBaseClass = str == null ? "" : str;

      str = reader.GetAttribute("Assistant");
      Assistant = str != null ? str : "";
      str = reader.GetAttribute("AnalysisMode");
      if (str != null)
      {
        AnalysisModes parsedMode;
        AnalysisMode = Enum.TryParse(str, out parsedMode) ? parsedMode : AnalysisModes.Obsolete;
      }

      // Unparsable text denies access; a missing attribute keeps the current value.
      str = reader.GetAttribute("DataWorkbenchAccessibility");
      if (str != null)
      {
        DataWorkbenchReportAccessRight accessRight;
        if (Enum.TryParse(str, out accessRight))
          DataWorkbenchAccessibility = accessRight;
        else
          DataWorkbenchAccessibility = DataWorkbenchReportAccessRight.NoAccess;
      }
      DataWorkbenchGroup = XmlSerializableUtils.GetString(reader, "DataWorkbenchGroup");

      str = reader.GetAttribute("DbRestrictedUser");
      DbRestrictedUser = str != null ? str : "";

      this.AdHoc = XmlSerializableUtils.GetBoolean(reader, "AdHoc", false);

      // Returns from the attribute nodes to the element so IsEmptyElement refers to the report
      // element; an empty element has no children to read.
      reader.MoveToElement();
      if (!reader.IsEmptyElement)
        while (reader.Read())
        {
          switch (reader.NodeType)
          {
            case XmlNodeType.Element:
              // A view definition is taken only for types that keep one; it is tied back to this
              // report, allowed to create bookmarks, and its SubmitButton made the default before
              // view is synced to its name.
              if (reader.Name == "AlfaView")
              {
                if (HasPersistentView)
                {
                  AlfaViewDef newView = new AlfaViewDef();
                  newView.ReadXml(reader);
                  viewDef = newView;
                  viewDef.OwnerTag = this;
                  viewDef.CanCreateBookmark = true;
                  SetSubmitButtonAsDefault(viewDef);
                  view = viewDef.Name;
                }
              }
              else if (reader.Name.Equals("SecondaryViewDef"))
              {
                // Secondary views are appended in document order to the list that was cleared at
                // the start.
                SecondaryViewDef newView = new SecondaryViewDef(this);
                newView.ReadXml(reader);
                this.secondaryViews.Add(newView);
              }
              else if (reader.Name == "DataCaptureInfo")
              {
                DataCaptureInfo = new AlfaDataCaptureInfo();
                DataCaptureInfo.ReadXml(reader);
              }
              else if (reader.Name == "IxviDexInfo")
              {
                techInfo.ReadXml(reader);
              }
              else if (reader.Name.Equals("AlfaReportClassPropertiesUsageInfo"))
              {
                var usageInfo = new AlfaReportClassPropertiesUsageInfo();
                usageInfo.ReadXml(reader);
                this.ClassPropertiesUsageInfo = usageInfo;
              }
              break;

            // The first end tag reached at this level is taken as the end of the report element,
            // so the method returns there.
            case XmlNodeType.EndElement:
              return;
          }
        }
    }

    /// <summary>
    /// Assigns button with Submit attribute, e.g. of type SubmitButton, as default button
    /// </summary>
    /// <param name="aViewDef"></param>
    public void SetSubmitButtonAsDefault(AlfaViewDef aViewDef)
    {
      // Only a control named SubmitButton that is a button and submits is changed; any other setup
      // leaves the view as it is.
      AlfaControlDef submt = aViewDef.FindControl("SubmitButton");
      if (submt != null && submt.Type.Equals(AlfaControlDef.BUTTON) && submt.Submit)
      {
        submt.DefaultButton = true;
      }
    }

    /// <summary>
    /// Writes one report element. Most attributes are always written; flags and offline values
    /// appear only when they differ from the defaults ReadXml restores, so a written report reads
    /// back to the same values. The embedded view follows, then secondary views, data capture info,
    /// usage info when it has content, and the technical info.
    /// </summary>
    public override void WriteXml(AlfaXmlWriter writer)
    {
      writer.WriteStartElement(XMLTAG_REPORT);
      base.WriteXmlAttributes(writer);

      writer.WriteAttributeString("Type", type.ToString());
      writer.WriteAttributeString("CheckRights", XmlConvert.ToString(bCheckRights));
      writer.WriteAttributeString("State", state.ToString());
      writer.WriteAttributeString("View", view);
      writer.WriteAttributeString("Query", query);
      writer.WriteAttributeString("URL", url);
      writer.WriteAttributeString("Category", category);
      writer.WriteAttributeString("HelpIndex", helpIndex);
      writer.WriteAttributeString("ApplyToClass", applyToClass);
      writer.WriteAttributeString("BaseClasses", baseClasses.ToCommaString());
      writer.WriteAttributeString("ObjectViewMode", objectViewMode.ToString());
      writer.WriteAttributeString("InplaceNavigation", XmlConvert.ToString(bInplaceNavigation));
      writer.WriteAttributeString("BITool", biTool);
      writer.WriteAttributeString("Template", template);
      writer.WriteAttributeString("Publications", publications.ToCommaString());
      writer.WriteAttributeString("UAType", uaType.ToString());
      writer.WriteAttributeString("Parameters", parameters);
      writer.WriteAttributeString("ApplicableForApi", XmlConvert.ToString(ApplicableForApi));
      XmlSerializableUtils.WriteBoolean(writer, "ApplicableForAlfaBot", ApplicableForAlfaBot);
      writer.WriteAttributeString("ChartViewMode", chartViewMode.ToString());
      writer.WriteAttributeString("CustomChartViewBaseClass", customChartViewBaseClass);
      writer.WriteAttributeString("Assistant", Assistant);
      writer.WriteAttributeString("AnalysisMode", AnalysisMode.ToString());
      writer.WriteAttributeString("DataWorkbenchAccessibility", DataWorkbenchAccessibility.ToString());
      writer.WriteAttributeString("DataWorkbenchGroup", DataWorkbenchGroup);
      writer.WriteAttributeString("DbRestrictedUser", DbRestrictedUser.ToString());
      writer.WriteAttributeString("UsageGuideline", usageGuideline.ToString());
      XmlSerializableUtils.WriteString(writer, "BusinessComment", BusinessComment, false);

      if (!bExpressView)
        writer.WriteAttributeString("CanCreateExpressView", XmlConvert.ToString(bExpressView));

      if (!bExecuteOnEnter)
        writer.WriteAttributeString("ExecuteOnEnter", XmlConvert.ToString(bExecuteOnEnter));

      if (ExecuteOffline)
        writer.WriteAttributeString("ExecuteOffline", XmlConvert.ToString(ExecuteOffline));

      if (OfflineExecutionCompletionMessage.HasContent())
        writer.WriteAttributeString("OfflineExecutionCompletionMessage", OfflineExecutionCompletionMessage);

      if (OfflineResultRetentionTime != DefaultOfflineResultRetentionHours)
        writer.WriteAttributeString("OfflineResultRetentionTime", XmlConvert.ToString(OfflineResultRetentionTime));

      if (EstimatedExecutionTime != DefaultEstimatedExecutionTime)
        writer.WriteAttributeString("EstimatedExecutionTime", XmlConvert.ToString(EstimatedExecutionTime));

      if (!string.IsNullOrEmpty(baseRefQuery))
      {
        writer.WriteAttributeString("BaseRefQuery", baseRefQuery);
      }
      XmlSerializableUtils.WriteBoolean(writer, "AdHoc", AdHoc);

      // Matches ReadXml, which loads AlfaView only for the same types.
      if (viewDef != null && HasPersistentView)
      {
        viewDef.WriteXml(writer);
      }

      for (var i = 0; i < this.secondaryViews.Count; ++i)
      {
        this.secondaryViews[i].WriteXml(writer);
      }

      if (DataCaptureInfo != null)
      {
        DataCaptureInfo.WriteXml(writer);
      }
      if (ClassPropertiesUsageInfo.HasContent())
      {
        ClassPropertiesUsageInfo.WriteXml(writer);
      }

      techInfo.WriteXml(writer);

      writer.WriteEndElement();
    }

    /// <summary>
    /// Parses the query into a query object ready to run: the text is parametrized with empty
    /// references, parsed by the parser chosen for its dialect, and its search root bound to a
    /// model class. Throws AlfaCoreException when parsing gives no root or the root class is
    /// unknown.
    /// </summary>
    public AlfaSqlQuery CreateQuery(AlfaModelSource ms)
    {
      string parametrized = AlfaSql.GetParametrizedSql(ms, query, AlfaReference.Empty, AlfaReference.Empty, null);

      AlfaSqlParser parser = AlfaSqlParser.GetParser(parametrized, ms);
      AlfaSqlQuery result = parser.CreateQuery(parametrized);
      if (result == null || result.SearchRoot == null)
      {
        throw new AlfaCoreException(Tr.Translate("Error while initializing the job's query."));
      }

      AlfaClass cls = null;
      // In a standard query the root name is the class name; otherwise it is an alias resolved
      // through the query's alias list.
      if (result.IsStandardQuery)
        cls = ms.FindClassByName(result.SearchRoot.Name);
      else
      {
        cls = ms.FindClassByName((string)result.ClassAliasList[result.SearchRoot.Name]);
      }
      if (cls == null)
      {
        throw new AlfaCoreException(Tr.Translate("Class") + ": \"" + result.SearchRoot.Name + "\" " +
                                    Tr.Translate("not found."));
      }
      result.PrepareSearchRoot(cls);
      return result;
    }

    /// <summary>
    /// Creates a view instance for the report manager's assembly on the model source received.
    /// </summary>
    /// <param name="ms"></param>
    /// <returns></returns>
    public AlfaViewDef CreateSqlReportView(AlfaModelSource ms)
    {
      // Report settings are read from the database on each call; then native SQL and quick search
      // are picked by type, and other types by parsing the query, choosing the 4.0 builder for
      // standard queries and the 5.0 builder otherwise. Each builder stores its view in viewDef as
      // well as returning it.
      AlfaReportManager mngr = new AlfaReportManager(ms);
      mngr.ReadFromDatabaseForRuntime();

      if (type == Types.NativeSql)
      {
        return CreateNativeSqlReportView(mngr, query);
      }
      else if (type == Types.QuickSearch)
      {
        return CreateQuickSearchReportView(mngr);
      }

      AlfaSqlQuery q = CreateQuery(ms);

      if (q.IsStandardQuery)
        return CreateSqlReportView_40(mngr, q);
      else
        return CreateSqlReportView_50(mngr, q);
    }

    /// <summary>
    /// Creates a native SQL report view based on the query provided, which must describe a native SQL query, i.e. it must
    /// start with "ALFANET SELECT...".
    /// </summary>
    /// <param name="mngr"></param>
    /// <param name="aQuery"></param>
    /// <returns></returns>
    private AlfaViewDef CreateNativeSqlReportView(AlfaReportManager mngr, string aQuery)
    {
      NativeSqlParamArray pars = new NativeSqlParamArray();
      aQuery = aQuery.Trim();
      if (!string.IsNullOrEmpty(aQuery))
      {
        // savedCulture becomes -1 when no switch happens; otherwise the culture is changed only
        // while the parser is constructed and restored right after, before parsing.
        int savedCulture = mngr.MS.GetMMCultureInfo().LCID;
        // if current repository culture is 1025 (arabic) we need to temporary
        // switch to default culture. Otherwise the parser will fail to recognize the nano query
        if (savedCulture == 1025)
        {
          mngr.MS.SetDefaultCulture();
        }
        else
          savedCulture = -1;

        NativeSqlParser parser = new NativeSqlParser(mngr.MS); // do not activate native SQL builder!!!

        if (savedCulture != -1)
        {
          mngr.MS.SetMMCulture(savedCulture);
        }

        // The text goes through TorlafenNativeSql first so that only its Statement part reaches
        // the parser.
        AlfaNativeSql nativeSql = new AlfaNativeSql();
        nativeSql.SetText(aQuery);
        aQuery = nativeSql.Statement;
        parser.Parse(aQuery, false);
        pars = parser.GetParams();
      }
      // The view is read-only, keeps its context, and is handled at run time by the manager's SQL
      // report class through OnEnterView and OnInitComplete.
      AlfaViewDef view = new AlfaViewDef();
      view.OwnerTag = this;
      view.Name = "Report_" + InstanceId;
      view.Caption = "";
      view.Accessibility = AlfaAccessibility.ReadOnly;
      view.SaveContext = true;
      view.Type = AlfaViewDef.Types.GraphicView; //0
      view.DesignType = AlfaViewDef.DesignTypes.ReportView; //1
      view.AssemblyName = mngr.Assembly;
      view.AssemblyClass = mngr.SqlReportAssemblyClass;

      AlfaMethod meth = new AlfaMethod("OnEnterView", "OnEnterView");
      view.Methods.Add(meth);
      meth = new AlfaMethod("OnInitComplete", "OnInitComplete");
      view.Methods.Add(meth);
      AlfaControlDef ctrl = null;
      // A parameter panel is built only when the statement has parameters; without it the view has
      // just the result presentation.
      if (pars.Count > 0)
      {
        AlfaControlDef panel = new AlfaControlDef();
        panel.Style.Padding = new AlfaPadding(1);
        panel.Name = "ParametersPanel";
        panel.Collapsable = true;
        panel.Type = AlfaControlDef.PANEL;
        panel.Dock = AlfaControlDef.TOP;
        panel.Height = 40;
        panel.TabIndex = 0;
        view.Controls.Add(panel);
        // Layout: two columns 200 wide, 4 apart. Odd-numbered parameters go left, even ones at 204
        // and then move the next row 38 lower; currHeight keeps the top of the last control. E.g.
        // three parameters sit at (0,18), (204,18) and (0,56).
        int contPos = 0;
        int contWidth = 200;
        int contHeight = 18;
        int currHeight = contHeight;
        AlfaStrArray processedPars = new AlfaStrArray();
        for (int i = 0; i < pars.Count; i++)
        {
          NativeSqlParam prm = pars[i];
          // System parameters get no control, and a name repeated in the statement gets only its
          // first control.
          if (!prm.IsSystemParameter)
          {
            if (!processedPars.Contains(prm.Name))
            {
              AlfaClass cls = mngr.MS.FindClassByName(prm.ClassName);
              AlfaProperty prop = null;
              if (cls != null)
                prop = cls.GetProperty(prm.PropertyName);
              processedPars.Add(prm.Name);
              ctrl = new AlfaControlDef();
              panel.Controls.Add(ctrl);
              ctrl.Accessibility = AlfaAccessibility.ReadOnly;
              ctrl.Name = prm.Name;
              ctrl.Height = 20;
              ctrl.Width = contWidth;
              ctrl.TabIndex = processedPars.Count - 1;
              ctrl.Top = contHeight;
              currHeight = contHeight;
              if ((processedPars.Count % 2) == 0)
              {
                ctrl.Left = contPos + 4 + contWidth;
                contHeight += 38;
              }
              else
              {
                ctrl.Left = contPos;
              }
              // When the class or property cannot be found, the parameter still gets a plain edit
              // captioned with its name.
              if (prop == null)
              {
                ctrl.Type = AlfaControlDef.EDIT;
                ctrl.Caption = prm.Name;
              }
              else
              {
                ctrl.ValueType = prop.Type;
                // The control's Parameters text is class, property and the native operator joined
                // by bars; the query-language builder puts the actual operation there instead.
                ctrl.Parameters = cls.Name + "|" + prop.Name + "|" + AlfaSql.OPERATOR;
                ctrl.Caption = cls.GetPropertyCaption(prop, true);
                // A report control registered for this class and property supplies the data method
                // the control calls through OnGetControlData.
                AlfaReportControl rc = mngr.GetReportControl(cls.Name, prop.Name);
                if (rc != null)
                {
                  if (rc.MethodName != "")
                  {
                    meth = new AlfaMethod(rc.MethodName, "OnGetControlData");
                    ctrl.Methods.Add(meth);
                  }
                }
                bool isStereotype = false;
                if (prop.Name == "Stereotype" && cls != null && cls.HasStereotypes)
                {
                  isStereotype = true;
                }
                AlfaValueType type = prop.Type;
                // Control kind by value type: numbers and dates get an edit, string enums a
                // combobox over strings, IDRef and reference arrays a multi-select combobox;
                // string-like types are refined by property name and by whether list data is
                // available.
                switch (type)
                {
                  case AlfaValueType.Integer:
                  case AlfaValueType.Real:
                  case AlfaValueType.DateTime:
                    ctrl.Type = AlfaControlDef.EDIT;
                    break;
                  case AlfaValueType.EnumString:
                    ctrl.Type = AlfaControlDef.COMBOBOX;
                    ctrl.SubType = "StringEnum";
                    ctrl.ValueType = AlfaValueType.String;
                    ctrl.Range = ",true,false";
                    break;
                  case AlfaValueType.RefStr_:
                  case AlfaValueType.String:
                  case AlfaValueType.StringArray:
                  case AlfaValueType.Reference:
                    // REFSTR is a single object reference; MANDATEMASK gets a checked combobox
                    // whose only data method returns mandates.
                    if (prop.Name.ToUpperInvariant() == "REFSTR")
                    {
                      ctrl.ValueType = AlfaValueType.IDRef;
                      ctrl.MultiSelect = false;
                      ctrl.Type = AlfaControlDef.COMBOBOX;
                    }
                    else if (prop.Name.ToUpperInvariant() == "MANDATEMASK")
                    {
                      ctrl.ValueType = AlfaValueType.ReferenceArray;
                      ctrl.MultiSelect = true;
                      ctrl.Type = AlfaControlDef.CHECKEDCOMBOBOX;
                      ctrl.ValueType = AlfaValueType.ReferenceArray;
                      ctrl.Methods.Clear();
                      meth = new AlfaMethod("GetMandatesDataSet", "OnGetControlData");
                      ctrl.Methods.Add(meth);
                    }
                    else if ((rc != null && rc.MethodName != "") || prop.EnumInfo != "" || isStereotype)
                    {
                      ctrl.Type = AlfaControlDef.EDIT;
                      ctrl.Type = AlfaControlDef.COMBOBOX;
                      ctrl.MultiSelect = false;
                      if (isStereotype)
                      {
                        ctrl.Methods.Clear();
                        meth = new AlfaMethod("GetStereotypeDataSet", "OnGetControlData");
                        ctrl.Methods.Add(meth);
                      }
                      if (prop.EnumInfo != "")
                      {
                        ctrl.Methods.Clear(); //here we replace old get enum method statement
                        meth = new AlfaMethod("GetEnumDataSet", "OnGetControlData");
                        ctrl.Methods.Add(meth);
                      }
                    }
                    else
                    {
                      ctrl.Type = AlfaControlDef.EDIT;
                    }
                    break;
                  case AlfaValueType.IDRef:
                  case AlfaValueType.ReferenceArray:
                    ctrl.MultiSelect = true;
                    ctrl.Type = AlfaControlDef.COMBOBOX;
                    ctrl.SubType = "SqlEnum";
                    ctrl.ValueType = AlfaValueType.IDRef;
                    break;
                  default:
                    break;

                }
              }
            }
          }
        }
        // The Update button follows the parameter controls in tab order. With three parameters
        // (odd) it sits right of the last one at 204, top 56; with two (even) it goes to 408 on
        // the same row at 18.
        ctrl = new AlfaControlDef();
        ctrl.Name = "SubmitButton";
        ctrl.Type = AlfaControlDef.BUTTON;
        ctrl.DefaultButton = true;
        ctrl.Height = 20;
        ctrl.Width = 100;
        ctrl.Caption = "Update";
        ctrl.Submit = true;
        if (processedPars.Count == 0)
        {
          ctrl.Left = 0;
        }
        else
        {
          if ((processedPars.Count % 2) == 0)
          {
            ctrl.Left = contPos + (contWidth * 2) + 8;
          }
          else
          {
            ctrl.Left = contPos + contWidth + 4;
          }
        }
        ctrl.Top = currHeight;
        ctrl.TabIndex = processedPars.Count;
        meth = new AlfaMethod("OnClickSubmit", "OnButtonClick");
        ctrl.Methods.Add(meth);
        panel.Controls.Add(ctrl);
        // Panel height follows the last row, e.g. 56 + 30 = 86 for three parameters.
        panel.Height = currHeight + 30;
      }

      // The result presentation reads from a presentation object named PO_ plus the report name,
      // shows a table for the DataTableReport template and a data set otherwise, and refreshes on
      // each submit.
      string po = "PO_" + name;
      ctrl = new AlfaControlDef();
      ctrl.Name = AlfaControlDef.DataSetName;
      ctrl.Type = AlfaControlDef.PRESENTATION;
      if (this.template == DataTableReportTemplateName)
      {
        ctrl.SubType = AlfaControlDef.DataTable;
      }
      else
      {
        ctrl.SubType = AlfaControlDef.DataSet;
      }
      ctrl.Dock = AlfaControlDef.FILL;
      ctrl.Style.Padding = new AlfaPadding(1);
      ctrl.RefreshOnSubmit = true;
      ctrl.TabIndex = 1;
      ctrl.Source = po;
      meth = new AlfaMethod("OnGetSqlDataSet", "OnGetPresentationData");
      ctrl.Methods.Add(meth);
      meth = new AlfaMethod("OnBeforeNavigate", "OnBeforeNavigate");
      ctrl.Methods.Add(meth);
      meth = new AlfaMethod("OnExecuteAction", "OnExecuteAction");
      ctrl.Methods.Add(meth);
      view.Controls.Add(ctrl);
      AlfaPresentationDef adef = new AlfaPresentationDef();
      view.PresentationObjects.Add(adef);
      adef.Name = po;
      adef.HasExportButton = true;
      adef.HasActionButton = false;
      adef.HasNavigateButton = true;
      adef.DoubleClickAction = V11AlfaButton.ActionName.Navigate.ToString();
      adef.ClickNavigationAction = V11AlfaButton.ActionName.Navigate.ToString();
      adef.HasCaptionBar = true;
      CreateAddToClipboardButton(adef);

      // With publications, a publication control is inserted relative to the result presentation,
      // which becomes its master.
      if (publications.Count > 0)
      {
        //takes control that, in case when tha panel with SubmitButton exists
        //inserts in that panel, so it's in the full form of the report
        //it has, in this case, the DockStyle='bottom'
        //else insert new panel with that publication definition
        InsertPublicationControl(view, ctrl);
      }
      this.viewDef = view;
      return view;

    }

    /// <summary>
    /// Adds the pivot grid action button unless the report uses the DataTableReport template or
    /// analysis mode is Never or Obsolete; the button opens the PivotTable graphic view for the
    /// base instance.
    /// </summary>
    void CreateDevExpressButtonWhenEnabled(AlfaPresentationDef aPO)
    {
      if (this.template == DataTableReportTemplateName || AnalysisMode == AlfaReport.AnalysisModes.Never || AnalysisMode == AlfaReport.AnalysisModes.Obsolete)
        return;

      AlfaButton button = new AlfaButton()
      {
        Creator = DefCreators.Custom,
        Name = "ShowDevExpPivotTable",
        Caption = "Pivot Grid",
        Picture = "PivotTable",
        Hint = "Creates/Opens Pivot Grid for result data set...",
        View = "GraphicView:PivotTable",
        Operation = ButtonOperation.OpenView,
        Type = AlfaButtonType.Action,
        ApplyTo = "BaseInstance",
        DisableInShowMode = false,
        Transaction = false
      };
      aPO.Buttons.Add(button);
    }
    private void CreateAddToClipboardButton(AlfaPresentationDef aPO)
    {
      // Only NativeSql and Query reports get this button; it acts on all selected rows.
      if (type == Types.NativeSql || type == Types.Query)
      {
        AlfaButton button = new AlfaButton();
        button.Name = "_torlafenReportToolsClipboard";
        button.Caption = Tr.Translate("Add to Clipboard");
        button.Hint = Tr.Translate("Add the selected object(s) to the virtual clipboard to use them later when creating relationships via a selector.");
        button.Type = AlfaButtonType.Action;
        button.DisableInShowMode = false;
        button.Operation = ButtonOperation.AddToClipboard;
        button.ApplyTo = "Selection";
        button.MultiSelect = true;
        button.Picture = "Clipboard";
        aPO.Buttons.Add(button);
      }
    }
    /// <summary>
    /// Creates a report view instance using the query language
    /// </summary>
    /// <param name="mngr"></param>
    /// <param name="q"></param>
    /// <returns></returns>
    private AlfaViewDef CreateSqlReportView_50(AlfaReportManager mngr, AlfaSqlQuery q)
    {
      AlfaQueryParamArray pars = q.GetParameters();
      AlfaViewDef view = new AlfaViewDef();
      view.OwnerTag = this;
      view.Name = "Report_" + InstanceId;
      view.Caption = "";
      view.Accessibility = AlfaAccessibility.ReadOnly;
      view.SaveContext = true;
      view.Type = AlfaViewDef.Types.GraphicView; //0
      view.DesignType = AlfaViewDef.DesignTypes.ReportView; //1
      view.AssemblyName = mngr.Assembly;
      view.AssemblyClass = mngr.SqlReportAssemblyClass;

      AlfaMethod meth = new AlfaMethod("OnEnterView", "OnEnterView");
      view.Methods.Add(meth);
      meth = new AlfaMethod("OnInitComplete", "OnInitComplete");
      view.Methods.Add(meth);
      AlfaControlDef ctrl = null;
      if (pars.Count > 0)
      {
        AlfaControlDef panel = new AlfaControlDef();
        panel.Name = "ParametersPanel";
        panel.Collapsable = true;
        panel.Type = AlfaControlDef.PANEL;
        panel.Dock = AlfaControlDef.TOP;
        panel.Height = 40;
        panel.TabIndex = 0;
        view.Controls.Add(panel);
        int contPos = 0;
        int contWidth = 200;
        int contHeight = 18;
        int currHeight = contHeight;
        AlfaStrArray processedPars = new AlfaStrArray();
        for (int i = 0; i < pars.Count; i++)
        {
          AlfaQueryParam prm = pars[i];
          for (int n = 0; n < prm.Parameters.Count; n++)
          {
            if (!AlfaSql.IsSystemParameter(prm.Parameters[n]))
            {
              if (!processedPars.Contains(prm.Parameters[n]))
              {
                if (prm.Class != null)
                {
                  if (prm.Property != null)
                  {
                    processedPars.Add(prm.Parameters[n]);
                    ctrl = new AlfaControlDef();
                    ctrl.Accessibility = AlfaAccessibility.ReadOnly;
                    panel.Controls.Add(ctrl);
                    ctrl.Name = prm.Parameters[n];
                    ctrl.ValueType = prm.Property.Type;
                    ctrl.Height = 20;
                    ctrl.Width = contWidth;
                    ctrl.Caption = prm.Class.GetPropertyCaption(prm.Property, true);
                    ctrl.TabIndex = processedPars.Count - 1;
                    ctrl.Parameters = prm.Class.Name + "|" + prm.Property.Name + "|" + prm.Operation.ToUpperInvariant();
                    ctrl.Top = contHeight;
                    currHeight = contHeight;
                    if ((processedPars.Count % 2) == 0)
                    {
                      ctrl.Left = contPos + 4 + contWidth;
                      contHeight += 38;
                    }
                    else
                    {
                      ctrl.Left = contPos;
                    }
                    AlfaReportControl rc = mngr.GetReportControl(prm.Class.Name, prm.Property.Name);
                    if (rc != null)
                    {
                      if (rc.MethodName != "")
                      {
                        meth = new AlfaMethod(rc.MethodName, "OnGetControlData");
                        ctrl.Methods.Add(meth);
                      }
                    }
                    bool isStereotype = false;
                    if (prm.Property.Name == "Stereotype")
                    {
                      // The parameter class may carry a stereotype after a colon; only the class
                      // part is looked up, e.g. Risk:Operational looks up Risk.
                      AlfaStrArray sa = new AlfaStrArray(prm.Class.Name, ":");
                      AlfaClass se = mngr.MS.FindClassByName(sa[0]);
                      if (se != null)
                      {
                        if (se.HasStereotypes)
                        {
                          isStereotype = true;
                        }
                      }
                    }

                    // The uppercased operation decides single or multiple selection in the cases
                    // below.
                    string op = prm.Operation.ToUpperInvariant();
                    AlfaValueType type = prm.Property.Type;
                    switch (type)
                    {
                      case AlfaValueType.Integer:
                      case AlfaValueType.Real:
                      case AlfaValueType.DateTime:
                        ctrl.Type = AlfaControlDef.EDIT;
                        break;
                      case AlfaValueType.EnumString:
                        ctrl.Type = AlfaControlDef.COMBOBOX;
                        ctrl.SubType = AlfaControlDef.SubTypes.StringEnum.ToString();
                        ctrl.ValueType = AlfaValueType.String;
                        ctrl.Range = ",true,false";
                        break;
                      case AlfaValueType.RefStr_:
                      case AlfaValueType.String:
                      case AlfaValueType.StringArray:
                      case AlfaValueType.Reference:
                        if (prm.Property.Name.ToUpperInvariant() == "REFSTR")
                        {
                          // For REFSTR, list-style operations (CONTAINSOR, IN, NOT IN) give a
                          // checked multi-select of references; any other operation gives a
                          // single-object search edit.
                          if (op.Equals("CONTAINSOR") || op.Equals(AlfaSql.IN) || op.Equals(AlfaSql.NOT_IN))
                          {
                            ctrl.ValueType = AlfaValueType.ReferenceArray;
                            ctrl.MultiSelect = true;

                            ctrl.Type = AlfaControlDef.CHECKEDCOMBOBOX;
                            ctrl.SubType = "SqlEnum";
                          }
                          else
                          {
                            ctrl.ValueType = AlfaValueType.IDRef;
                            ctrl.MultiSelect = false;
                            ctrl.Type = AlfaControlDef.EDITSEARCH;
                          }
                        }
                        else if (prm.Property.Name.ToUpperInvariant() == "MANDATEMASK")
                        {
                          ctrl.ValueType = AlfaValueType.ReferenceArray;
                          ctrl.MultiSelect = true;
                          ctrl.Type = AlfaControlDef.CHECKEDCOMBOBOX;
                          ctrl.ValueType = AlfaValueType.ReferenceArray;
                          ctrl.Methods.Clear();
                          meth = new AlfaMethod("GetMandatesDataSet", "OnGetControlData");
                          ctrl.Methods.Add(meth);
                        }
                        else if ((rc != null && rc.MethodName != "") || prm.Property.EnumInfo != "" || isStereotype)
                        {
                          // Equality and CONTAINS give a single-select combobox, CONTAINS_OR, IN
                          // and NOT IN a checked multi-select, and any other operation a plain
                          // edit. In this builder the stereotype method is added last, so it
                          // replaces the enum method when both apply.
                          switch (op)
                          {
                            case "=":
                            case AlfaSql.CONTAINS:
                            case AlfaSql.CONTAINS_OR:
                              if (op == AlfaSql.CONTAINS || op == "=")
                              {
                                ctrl.Type = AlfaControlDef.COMBOBOX;
                                ctrl.MultiSelect = false;
                              }
                              else
                              {
                                ctrl.Type = AlfaControlDef.CHECKEDCOMBOBOX;
                                ctrl.MultiSelect = true;
                              }
                              if (prm.Property.EnumInfo != "")
                              {
                                ctrl.Methods.Clear(); //here we replace old get enum method statement
                                meth = new AlfaMethod("GetEnumDataSet", "OnGetControlData");
                                ctrl.Methods.Add(meth);
                              }
                              if (isStereotype)
                              {
                                ctrl.Methods.Clear();
                                meth = new AlfaMethod("GetStereotypeDataSet", "OnGetControlData");
                                ctrl.Methods.Add(meth);
                              }
                              break;
                            case AlfaSql.IN:
                            case AlfaSql.NOT_IN:
                              ctrl.Type = AlfaControlDef.CHECKEDCOMBOBOX;
                              ctrl.MultiSelect = true;
                              if (prm.Property.EnumInfo != "")
                              {
                                ctrl.Methods.Clear(); //here we replace old get enum method statement
                                meth = new AlfaMethod("GetEnumDataSet", "OnGetControlData");
                                ctrl.Methods.Add(meth);
                              }
                              if (isStereotype)
                              {
                                ctrl.Methods.Clear();
                                meth = new AlfaMethod("GetStereotypeDataSet", "OnGetControlData");
                                ctrl.Methods.Add(meth);
                              }
                              break;
                            default:
                              ctrl.Type = AlfaControlDef.EDIT;
                              break;
                          }
                        }
                        else
                        {
                          ctrl.Type = AlfaControlDef.EDIT;
                        }
                        break;
                      case AlfaValueType.IDRef:
                      case AlfaValueType.ReferenceArray:
                        // List-style operations make a multi-select checked combobox of
                        // references; other operations a single-object search edit.
                        if (op == AlfaSql.CONTAINS_OR || op == AlfaSql.IN ||
                            op == AlfaSql.NOT_IN)
                        {
                          ctrl.MultiSelect = true;
                          ctrl.Type = AlfaControlDef.CHECKEDCOMBOBOX;
                          ctrl.SubType = "SqlEnum";
                          ctrl.ValueType = AlfaValueType.ReferenceArray;
                        }
                        else
                        {
                          ctrl.MultiSelect = false;
                          ctrl.Type = AlfaControlDef.EDITSEARCH;
                          ctrl.ValueType = AlfaValueType.IDRef;
                        }
                        break;
                      default:
                        break;

                    }
                  }
                }
              }
            }
          }
        }
        ctrl = new AlfaControlDef();
        ctrl.Name = "SubmitButton";
        ctrl.Type = AlfaControlDef.BUTTON;
        ctrl.DefaultButton = true;
        ctrl.Height = 20;
        ctrl.Width = 100;
        ctrl.Caption = "Update";
        ctrl.Submit = true;
        if (processedPars.Count == 0)
        {
          ctrl.Left = 0;
        }
        else
        {
          if ((processedPars.Count % 2) == 0)
          {
            ctrl.Left = contPos + (contWidth * 2) + 8;
          }
          else
          {
            ctrl.Left = contPos + contWidth + 4;
          }
        }
        ctrl.Top = currHeight;
        ctrl.TabIndex = processedPars.Count;
        meth = new AlfaMethod("OnClickSubmit", "OnButtonClick");
        ctrl.Methods.Add(meth);
        panel.Controls.Add(ctrl);
        panel.Height = currHeight + 30;
      }

      string po = "PO_" + name;
      ctrl = new AlfaControlDef();
      ctrl.Name = AlfaControlDef.DataSetName;
      ctrl.Type = AlfaControlDef.PRESENTATION;
      if (this.template == DataTableReportTemplateName)
      {
        ctrl.SubType = AlfaControlDef.DataTable;
      }
      else
      {
        ctrl.SubType = AlfaControlDef.DataSet;
      }
      ctrl.Dock = AlfaControlDef.FILL;
      ctrl.Style.Padding = new AlfaPadding(1);
      ctrl.RefreshOnSubmit = true;
      ctrl.TabIndex = 1;
      ctrl.Source = po;
      meth = new AlfaMethod("OnGetSqlDataSet", "OnGetPresentationData");
      ctrl.Methods.Add(meth);
      meth = new AlfaMethod("OnBeforeNavigate", "OnBeforeNavigate");
      ctrl.Methods.Add(meth);
      meth = new AlfaMethod("OnExecuteAction", "OnExecuteAction");
      ctrl.Methods.Add(meth);
      view.Controls.Add(ctrl);
      AlfaPresentationDef adef = new AlfaPresentationDef();
      view.PresentationObjects.Add(adef);
      adef.Name = po;
      adef.HasExportButton = true;
      adef.HasActionButton = false;
      adef.HasNavigateButton = true;
      adef.DoubleClickAction = V11AlfaButton.ActionName.Navigate.ToString();
      adef.ClickNavigationAction = V11AlfaButton.ActionName.Navigate.ToString();
      adef.HasCaptionBar = true;
      CreateDevExpressButtonWhenEnabled(adef);
      CreateAddToClipboardButton(adef);

      if (publications.Count > 0)
      {
        InsertPublicationControl(view, ctrl);
      }

      this.viewDef = view;
      return view;
    }

    /// <summary>
    /// Quick search reports get a fixed, non-collapsible panel with a search field and a result
    /// text instead of one control per parameter; the field itself submits, so no Update button is
    /// created.
    /// </summary>
    private AlfaViewDef CreateQuickSearchReportView(AlfaReportManager mngr)
    {
      AlfaViewDef view = new AlfaViewDef();
      view.OwnerTag = this;
      view.Name = "Report_" + InstanceId;
      view.Caption = "";
      view.Accessibility = AlfaAccessibility.ReadOnly;
      view.SaveContext = true;
      view.Type = AlfaViewDef.Types.GraphicView; //0
      view.DesignType = AlfaViewDef.DesignTypes.ReportView; //1
      view.AssemblyName = mngr.Assembly;
      view.AssemblyClass = mngr.SqlReportAssemblyClass;
      AlfaMethod meth = new AlfaMethod("OnEnterView", "OnEnterView");
      view.Methods.Add(meth);
      meth = new AlfaMethod("OnInitComplete", "OnInitComplete");
      view.Methods.Add(meth);

      AlfaControlDef panel = new AlfaControlDef();
      panel.Name = "ParametersPanel";
      panel.Type = AlfaControlDef.PANEL;
      panel.Dock = AlfaControlDef.TOP;
      panel.Height = 40;
      panel.TabIndex = 0;
      panel.Collapsable = false;
      panel.HasClearButton = false;
      panel.SummaryRelevant = true;
      view.Controls.Add(panel);
      int contPos = 0;
      int contWidth = 300;
      int contHeight = 4;
      AlfaControlDef ctrl = new AlfaControlDef();
      ctrl.Accessibility = AlfaAccessibility.ReadOnly;
      panel.Controls.Add(ctrl);
      // The search field's name is the parameter the query reads: the query-language prefix for
      // AQL text, the native pattern character otherwise.
      ctrl.Name = AlfaSqlQuery.PrefixIAQLParam + AlfaSql.SEARCH_PATTERN_WORD;
      if (!AlfaSqlParser.IsAQL(query))
        ctrl.Name = AlfaSql.SEARCH_PATTERN_CHAR + AlfaSql.SEARCH_PATTERN_WORD;
      ctrl.Type = AlfaControlDef.EDIT;
      ctrl.SubType = AlfaControlDef.SubTypes.InputSearch.ToString();
      ctrl.Submit = true;
      ctrl.SaveInBookmark = false;
      ctrl.ValueType = AlfaValueType.String;
      ctrl.Height = 20;
      ctrl.Width = contWidth;
      ctrl.Caption = "Enter search pattern...";
      ctrl.TabIndex = 0;
      ctrl.Left = contPos;
      ctrl.Top = contHeight;
      // The result text is placed 10 to the right of the 300-wide field.
      contPos += contWidth + 10;
      ctrl = new AlfaControlDef();
      panel.Controls.Add(ctrl);
      ctrl.Accessibility = AlfaAccessibility.ReadOnly;
      ctrl.Name = "RESULT";
      ctrl.Type = AlfaControlDef.STATIC_TEXT;
      ctrl.AutoSize = true;
      ctrl.RefreshOnSubmit = true;
      ctrl.SaveInBookmark = false;
      ctrl.Height = 20;
      ctrl.Width = 400;
      ctrl.Caption = "Search result";
      ctrl.TabIndex = -1;
      ctrl.Left = contPos;
      ctrl.Top = contHeight;
      meth = new AlfaMethod("OnClickSubmit", "OnButtonClick");
      ctrl.Methods.Add(meth);

      string po = "PO_" + name;
      ctrl = new AlfaControlDef();
      ctrl.Name = AlfaControlDef.DataSetName;
      ctrl.Type = AlfaControlDef.PRESENTATION;
      if (this.template == DataTableReportTemplateName)
      {
        ctrl.SubType = AlfaControlDef.DataTable;
      }
      else
      {
        ctrl.SubType = AlfaControlDef.DataSet;
      }
      ctrl.Dock = AlfaControlDef.FILL;
      ctrl.Style.Padding = new AlfaPadding(1);
      ctrl.RefreshOnSubmit = true;
      ctrl.TabIndex = 1;
      ctrl.Source = po;
      meth = new AlfaMethod("OnGetSqlDataSet", "OnGetPresentationData");
      ctrl.Methods.Add(meth);
      meth = new AlfaMethod("OnBeforeNavigate", "OnBeforeNavigate");
      ctrl.Methods.Add(meth);
      meth = new AlfaMethod("OnExecuteAction", "OnExecuteAction");
      ctrl.Methods.Add(meth);
      view.Controls.Add(ctrl);
      AlfaPresentationDef adef = new AlfaPresentationDef();
      view.PresentationObjects.Add(adef);
      adef.Name = po;
      adef.HasExportButton = true;
      adef.HasActionButton = false;
      adef.HasNavigateButton = true;
      adef.DoubleClickAction = V11AlfaButton.ActionName.Navigate.ToString();
      adef.ClickNavigationAction = V11AlfaButton.ActionName.Navigate.ToString();
      adef.HasCaptionBar = true;
      CreateDevExpressButtonWhenEnabled(adef);
      CreateAddToClipboardButton(adef);

      if (publications.Count > 0)
      {
        //takes control that, in case when tha panel with SubmitButton exists
        //inserts in that panel, so it's in the full form of the report
        //it has, in this case, the DockStyle='bottom'
        //else insert new panel with that publication definition
        InsertPublicationControl(view, ctrl);
      }
      this.viewDef = view;
      return view;
    }

    /// <summary>
    /// adds a publication definition to the view definition. The publication definition requires a published
    /// presentation object. If one is provided, aMasterCtrl, the publication is created with this control as a master; otherwise 
    /// it must be inserted later.
    /// </summary>
    /// <param name="aViewDef"></param>
    /// <param name="aMasterCtrl"></param>
    public void InsertPublicationControl(AlfaViewDef aViewDef, AlfaControlDef aMasterCtrl)
    {
      // Inserts into the view's top-level controls and discards the created control.
      InsertPublicationControl(aViewDef.Controls, aMasterCtrl);
    }

    /// <summary>
    /// adds a publication definition to the view definition. The publication definition requires a published
    /// presentation object. If one is provided, aMasterCtrl, the publication is created with this control as a master; otherwise 
    /// it must be inserted later. 
    /// </summary>
    /// <param name="controls"></param>
    /// <param name="aMasterCtrl"></param>
    /// <returns>Publication control to be inserted</returns>
    private AlfaControlDef InsertPublicationControl(AlfaControlDefArray controls, AlfaControlDef aMasterCtrl)
    {
      // Creates the publication control and inserts it into controls. With a master it docks to
      // the bottom and is inserted at the master's index, e.g. [Panel, Result] becomes [Panel,
      // Publication, Result]; without a master it fills. When the master is missing or not in the
      // list it goes before the last control, or at 0 in an empty list, and MasterNames gets an
      // empty name when there is no master.
      string masterCtrlName = "";
      if (aMasterCtrl != null)
        masterCtrlName = aMasterCtrl.Name;

      AlfaControlDef pubCtrl = new AlfaControlDef();
      pubCtrl.Name = "Publication";
      pubCtrl.Type = AlfaControlDef.PRESENTATION;
      pubCtrl.SubType = AlfaControlDef.PUBLICATION;
      pubCtrl.MasterNames.Add(masterCtrlName);
      pubCtrl.Dock = AlfaControlDef.BOTTOM;
      if (aMasterCtrl == null)
      {
        pubCtrl.Dock = AlfaControlDef.FILL;
      }
      pubCtrl.Height = 220;
      pubCtrl.Style.Padding = new AlfaPadding(1);
      pubCtrl.RefreshOnSubmit = true;
      pubCtrl.TabIndex = 2;

      // try to insert publication control below the master control
      // if no master control is defined or found, the publication control 
      // is placed at the end of the collection.

      int idx = -1;
      if (aMasterCtrl != null)
        idx = ArrayExtensions.IndexOfObject(controls, aMasterCtrl);
      if (idx == -1)
      {
        idx = controls.Count - 1;
      }
      if (idx < 0)
        idx = 0;
      controls.Insert(idx, pubCtrl);
      return pubCtrl;
    }

    public void AddPublicationcontrol(AlfaViewDef aViewDef, String aMaster, String aPage,
                                       String aDock)
    {
      // Adds a publication to an existing view: the master must be a presentation and the page a
      // page control, each found by name anywhere in the view; an empty name or no match leaves it
      // out. The control goes into the page if found, else the top level, with the given dock
      // overriding the default, and gets the first of Publication, Publication_1, Publication_2
      // and so on that no control uses.
      AlfaControlDefArray allCtrls = aViewDef.GetAllControls();
      Hashtable names = new Hashtable();
      AlfaControlDef masterCtrl = null;
      AlfaControlDef pageCtrl = null;
      for (int i = 0; i < allCtrls.Count; i++)
      {
        AlfaControlDef ctrl = allCtrls[i];
        names[ctrl.Name] = ctrl;
        if (aPage != "")
        {
          if (ctrl.Name == aPage && ctrl.Type.Equals(AlfaControlDef.PAGE))
          {
            pageCtrl = ctrl;
          }
        }
        if (aMaster != "")
        {
          if (ctrl.Name == aMaster && ctrl.Type.Equals(AlfaControlDef.PRESENTATION))
          {
            masterCtrl = ctrl;
          }
        }
      }

      AlfaControlDefArray controls = aViewDef.Controls;
      if (pageCtrl != null)
        controls = pageCtrl.Controls;
      AlfaControlDef pubCtrl = InsertPublicationControl(controls, masterCtrl);
      pubCtrl.Dock = aDock;

      string pubName = "Publication";
      if (names[pubName] == null)
      {
        pubCtrl.Name = pubName;
      }
      else
      {
        for (int i = 1; ; i++)
        {
          string name = pubName + "_" + i.ToString(CultureInfo.InvariantCulture);
          if (names[name] == null)
          {
            pubCtrl.Name = name;
            break;
          }
        }
      }
    }

    public bool CreateObjectSelectorPanel(AlfaModelSource ms, AlfaViewDef aView)
    {
      // Adds a panel with an object search field for the class in applyToClass, optionally
      // narrowed by a stereotype after a colon, e.g. Risk:Operational. Returns false, changing
      // nothing, when applyToClass is empty or the class is unknown.
      if (applyToClass == "")
        return false;

      AlfaStrArray sa = new AlfaStrArray(applyToClass, ':');
      AlfaClass c = ms.FindClassByName(sa[0]);
      if (c == null) return false;

      AlfaStereotype s = null;
      if (sa.Count > 1)
      {
        s = c.Stereotypes.Find(sa[1]);
      }

      AlfaControlDef panel = new AlfaControlDef();
      panel.Name = AlfaReport.DynamicObjectSelectorPanelName;
      panel.Type = AlfaControlDef.PANEL;
      panel.Dock = AlfaControlDef.TOP;
      panel.Height = 46;
      panel.TabIndex = 0;

      AlfaControlDef sel = new AlfaControlDef();
      sel.Accessibility = AlfaAccessibility.ReadOnly;
      panel.Controls.Add(sel);

      sel.Name = BASEARTIFACTSELECTOR;
      sel.ValueType = AlfaValueType.IDRef;
      sel.MultiSelect = false;
      sel.Type = AlfaControlDef.EDITSEARCH;
      sel.Top = 20;
      sel.Height = 20;
      sel.Width = 350;
      // The caption comes from the stereotype's caption, or its name when the caption is empty,
      // when a known stereotype was given, else from the class caption, each translated; an
      // unknown stereotype falls back to the class caption.
      if (s != null)
      {
        if (!string.IsNullOrEmpty(s.Caption))
          sel.Caption = Tr.TranslateMM(s.Caption);
        else
          sel.Caption = Tr.TranslateMM(s.Name);
      }
      else
        sel.Caption = Tr.TranslateMM(c.Caption);
      sel.TabIndex = 0;
      sel.Submit = true;
      AlfaMethod meth = new AlfaMethod("OnClickSubmit", "OnButtonClick");
      sel.Methods.Add(meth);

      sel.ObjectSelector = ms.Solution.GetClassSelector(applyToClass);

      // The current controls are copied, sorted and re-added after the panel, so the panel comes
      // first and tab indexes run 0 for the panel and 1, 2, ... for the rest.
      AlfaControlDefArray old = new AlfaControlDefArray(aView.Controls.Count);
      old.Set(aView.Controls);
      old.Sort();
      aView.Controls.Clear();
      aView.Controls.Add(panel);
      for (int i = 0; i < old.Count; i++)
      {
        sel = old[i];
        sel.TabIndex = i + 1;
        aView.Controls.Add(sel);
      }
      return true;
    }

    /// <summary>
    /// Creates a SQL report view instance for SQL 4.0.
    /// </summary>
    /// <param name="mngr"></param>
    /// <param name="q"></param>
    /// <returns></returns>
    private AlfaViewDef CreateSqlReportView_40(AlfaReportManager mngr, AlfaSqlQuery q)
    {
      // Builds the fixed 4.0 form: six string edits, an Ignore Case box and an Update button,
      // regardless of the query's parameters, plus the same result presentation and buttons as the
      // other builders.
      AlfaViewDef view = new AlfaViewDef();
      view.OwnerTag = this;
      view.Name = "Report_" + InstanceId;
      view.Caption = "";
      view.Accessibility = AlfaAccessibility.ReadOnly;
      view.SaveContext = true;
      view.Type = AlfaViewDef.Types.GraphicView; //0
      view.DesignType = AlfaViewDef.DesignTypes.ReportView; //1
      view.AssemblyName = mngr.Assembly;
      view.AssemblyClass = mngr.SqlReportAssemblyClass;
      AlfaMethod meth = new AlfaMethod("OnEnterView", "OnEnterView");
      view.Methods.Add(meth);
      meth = new AlfaMethod("OnInitComplete", "OnInitComplete");
      view.Methods.Add(meth);

      AlfaControlDef ctrl = null;
      AlfaControlDef panel = new AlfaControlDef();
      panel.Name = "ParametersPanel";
      panel.Collapsable = true;
      panel.Type = AlfaControlDef.PANEL;
      panel.Dock = AlfaControlDef.TOP;
      panel.Height = 107;
      panel.TabIndex = 0;
      view.Controls.Add(panel);

      int contPos = 0;
      int contHeight = 14;
      int contWidth = 180;
      // Two rows of three edits named edt1 to edt6: the first row at top 14 with lefts 0, 184,
      // 368; at the fourth edit the left resets and the row moves 36 down to 50.
      for (int i = 0; i < 6; i++)
      {
        if (i == 3)
        {
          contPos = 0;
          contHeight += 36;
        }
        ctrl = new AlfaControlDef();
        ctrl.Accessibility = AlfaAccessibility.ReadOnly;
        panel.Controls.Add(ctrl);
        ctrl.Type = AlfaControlDef.EDIT;
        ctrl.Name = "edt" + (i + 1);
        ctrl.ValueType = AlfaValueType.String;
        ctrl.Height = 20;
        ctrl.Width = contWidth;
        ctrl.TabIndex = i;
        ctrl.Top = contHeight;
        ctrl.Left = contPos;
        contPos += 4 + contWidth;
      }
      ctrl = new AlfaControlDef();
      ctrl.Name = "IgnoreCase";
      ctrl.Type = AlfaControlDef.CHECKBOX;
      ctrl.Top = 80;
      ctrl.Left = 0;
      ctrl.Height = 24;
      ctrl.Width = 180;
      ctrl.Caption = Tr.Translate("Ignore Case");
      ctrl.TabIndex = 6;
      panel.Controls.Add(ctrl);
      ctrl = new AlfaControlDef();
      ctrl.Name = "SubmitButton";
      ctrl.Type = AlfaControlDef.BUTTON;
      ctrl.DefaultButton = true;
      ctrl.Height = 20;
      ctrl.Width = 100;
      ctrl.Caption = "Update";
      ctrl.Submit = true;
      ctrl.Top = 12;
      ctrl.Left = 552;
      ctrl.TabIndex = 7;
      meth = new AlfaMethod("OnClickSubmit", "OnButtonClick");
      ctrl.Methods.Add(meth);
      panel.Controls.Add(ctrl);

      string po = "PO_" + name;
      ctrl = new AlfaControlDef();
      ctrl.Name = AlfaControlDef.DataSetName;
      ctrl.Type = AlfaControlDef.PRESENTATION;
      if (this.template == DataTableReportTemplateName)
      {
        ctrl.SubType = AlfaControlDef.DataTable;
      }
      else
      {
        ctrl.SubType = AlfaControlDef.DataSet;
      }
      ctrl.Dock = AlfaControlDef.FILL;
      ctrl.Style.Padding = new AlfaPadding(1);
      ctrl.RefreshOnSubmit = true;
      ctrl.TabIndex = 1;
      ctrl.Source = po;
      meth = new AlfaMethod("OnGetSqlDataSet", "OnGetPresentationData");
      ctrl.Methods.Add(meth);
      meth = new AlfaMethod("OnBeforeNavigate", "OnBeforeNavigate");
      ctrl.Methods.Add(meth);
      meth = new AlfaMethod("OnExecuteAction", "OnExecuteAction");
      ctrl.Methods.Add(meth);
      view.Controls.Add(ctrl);
      AlfaPresentationDef adef = new AlfaPresentationDef();
      view.PresentationObjects.Add(adef);
      adef.Name = po;
      adef.HasExportButton = true;
      adef.HasActionButton = false;
      adef.HasNavigateButton = true;
      adef.DoubleClickAction = V11AlfaButton.ActionName.Navigate.ToString();
      adef.ClickNavigationAction = V11AlfaButton.ActionName.Navigate.ToString();
      //Added analysis button at separate method, so it can be used from elsewhere
      CreateDevExpressButtonWhenEnabled(adef);
      CreateAddToClipboardButton(adef);

      if (publications.Count > 0)
      {
        //takes control that, in case when tha panel with SubmitButton exists
        //inserts in that panel, so it's in the full form of the report
        //it has, in this case, the DockStyle='bottom'
        //else insert new panel with that publication definition
        InsertPublicationControl(view, ctrl);
      }
      this.viewDef = view;
      return view;
    }

    /// <summary>
    /// Carries a candidate name into a List.Find predicate for GetUniqueSecondaryViewName.
    /// </summary>
    private sealed class NameMatcher
    {
      public string aName;
      internal bool Matches(SecondaryViewDef a)
      {
        return a.Name == aName;
      }
    }
    /// <summary>
    /// Creates a view definition based on the view provided with the report, using the current query.
    /// </summary>
    /// <param name="ms"></param>
    /// <returns></returns>
    public AlfaViewDef CreateCustomReportView(AlfaModelSource ms)
    {
      // Builds a placeholder custom view with an Update button and a result presentation. The name
      // is the report name, or Report when empty, plus an underscore and View for an unsaved
      // report or the instance id otherwise, e.g. Report_View. The result presentation has no
      // source or handler methods.
      AlfaReportManager mngr = new AlfaReportManager(ms);
      mngr.ReadFromDatabaseForRuntime();

      AlfaViewDef view = new AlfaViewDef();
      view.CanCreateBookmark = true;
      view.OwnerTag = this; // report;
      string viewName = Name;
      if (viewName == "")
        viewName = "Report";
      viewName += "_";
      if (reference.IsEmpty)
        viewName += "View";
      else
        viewName += InstanceId;

      view.Name = viewName;
      view.SaveContext = true;
      view.Type = AlfaViewDef.Types.GraphicView; //0
      view.DesignType = AlfaViewDef.DesignTypes.ReportView; //1
      view.Accessibility = AlfaAccessibility.None;

      AlfaControlDef panel = new AlfaControlDef();
      panel.Name = "ParametersPanel";
      panel.Collapsable = true;
      panel.Type = AlfaControlDef.PANEL;
      panel.Dock = AlfaControlDef.TOP;
      panel.Height = 40;
      panel.TabIndex = 0;
      view.Controls.Add(panel);

      AlfaControlDef pc = new AlfaControlDef();
      pc.Name = "SubmitButton";
      pc.Type = AlfaControlDef.BUTTON;
      pc.DefaultButton = true;
      pc.Height = 20;
      pc.Width = 100;
      pc.Caption = "Update";
      pc.Submit = true;
      pc.Left = 10;
      pc.Top = 10;
      pc.TabIndex = 0;
      panel.Controls.Add(pc);

      pc = new AlfaControlDef();
      pc.Name = AlfaControlDef.DataSetName;
      pc.Type = AlfaControlDef.PRESENTATION;
      if (this.template == DataTableReportTemplateName)
      {
        pc.SubType = AlfaControlDef.DataTable;
      }
      else
      {
        pc.SubType = AlfaControlDef.DataSet;
      }
      pc.Dock = AlfaControlDef.FILL;
      pc.Style.Padding = new AlfaPadding(1);
      pc.RefreshOnSubmit = true;
      pc.TabIndex = 1;
      view.Controls.Add(pc);

      if (publications.Count > 0)
      {
        InsertPublicationControl(view, pc);
      }

      viewDef = view;
      return view;
    }

    public AlfaViewDef CreateCustomReportView(AlfaModelSource ms, AlfaReportDesignerOptions desOptions)
    {
      // Builds a custom view skeleton from designer options. Double layout adds a tab with an
      // Options page and a result page holding a Generate or Publish button. A complex filter or
      // single layout adds a collapsible filter panel of half the design height, filled with one
      // group box per named control group or with sample filter controls, and a filler panel below
      // it for the result or filter data set.
      AlfaViewDef view = new AlfaViewDef();
      view.CanCreateBookmark = true;
      view.OwnerTag = this; //report;
      view.Name = "Report_" + InstanceId;
      view.Caption = "";
      view.SaveContext = true;
      view.Type = AlfaViewDef.Types.GraphicView; //0
      view.DesignType = AlfaViewDef.DesignTypes.ReportView; //1
      view.Accessibility = AlfaAccessibility.None;

      AlfaControlDef tabCtrl = null;
      AlfaControlDef optionsPage = null;
      if (desOptions.PageLayout == AlfaReportDesignerOptions.PageLayoutType.Double)
      {
        AlfaControlDef c = new AlfaControlDef();
        c.Name = "Tab1";
        c.Type = AlfaControlDef.TAB;
        view.Controls.Add(c);

        optionsPage = new AlfaControlDef();
        optionsPage.Name = "OptionsPage";
        optionsPage.Type = AlfaControlDef.PAGE;
        optionsPage.Caption = "Options";
        c.Controls.Add(optionsPage);

        tabCtrl = new AlfaControlDef();
        tabCtrl.Name = "ResultPage";
        tabCtrl.Type = AlfaControlDef.PAGE;
        tabCtrl.Caption = desOptions.ReportType == AlfaReportDesignerOptions.Type.Report ? "Report" : "Documents";
        c.Controls.Add(tabCtrl);

        AlfaControlDef panel = new AlfaControlDef();
        panel.Name = "ButtonPanel";
        panel.SummaryRelevant = true;
        panel.Type = AlfaControlDef.PANEL;
        panel.Dock = AlfaControlDef.TOP;
        panel.Height = 40;
        panel.TabIndex = 0;
        tabCtrl.Controls.Add(panel);

        AlfaControlDef pc = new AlfaControlDef();
        pc.Name = "GenerateButton";
        pc.Type = AlfaControlDef.BUTTON;
        pc.DefaultButton = true;
        pc.Height = 20;
        pc.Width = 100;
        pc.Caption = desOptions.ReportType == AlfaReportDesignerOptions.Type.Report ? "Generate" : "Publish";
        pc.Submit = true;
        pc.Left = 10;
        pc.Top = 10;
        pc.TabIndex = 0;
        panel.Controls.Add(pc);
      }

      AlfaControlDef ctrl = new AlfaControlDef();
      ctrl.Name = "ResultPO";
      ctrl.Type = AlfaControlDef.PRESENTATION;
      // Result types without a case here, and all publications, keep the data set subtype.
      string type = AlfaControlDef.DataSet;
      if (desOptions.ReportType == AlfaReportDesignerOptions.Type.Report)
      {
        switch (desOptions.ResultPresentationType)
        {
          case AlfaReportDesignerOptions.ResultPOType.BusinessGraphic:
            type = "BusinessGraphics";
            break;
          case AlfaReportDesignerOptions.ResultPOType.Diagram:
            type = "Diagram";
            break;
          case AlfaReportDesignerOptions.ResultPOType.Gantt:
            type = "GanttDiagram";
            break;
          case AlfaReportDesignerOptions.ResultPOType.Matrix:
            type = "AffinityMatrix";
            break;
        }
      }
      ctrl.SubType = type;
      ctrl.Dock = AlfaControlDef.FILL;
      ctrl.Style.Padding = new AlfaPadding(1);
      ctrl.RefreshOnSubmit = true;
      ctrl.TabIndex = 1;
      // Without a tab page the result control is not added here; the code below adds it to the
      // filler panel for publications and for reports with a simple filter.
      if (tabCtrl != null)
        tabCtrl.Controls.Add(ctrl);

      AlfaPresentationDef resultPO = new AlfaPresentationDef();
      resultPO.Name = "PO_Result";
      view.PresentationObjects.Add(resultPO);
      ctrl.Source = resultPO.Name;

      // Single layout is always combined mode, so a separate filter panel exists in every layout
      // except Double with a simple filter.
      bool combinedMode = desOptions.Filter == AlfaReportDesignerOptions.FilterType.Complex ||
                           desOptions.PageLayout == AlfaReportDesignerOptions.PageLayoutType.Single;
      AlfaControlDef filterPanel = null;
      AlfaControlDefArray filterPanelCtrls = null;
      if (combinedMode)
      {
        filterPanel = new AlfaControlDef();
        filterPanel.Type = AlfaControlDef.PANEL;
        filterPanel.Dock = AlfaControlDef.TOP;
        filterPanel.Name = "CtrlPanel";
        filterPanel.Collapsable = true;
        filterPanel.SummaryRelevant = true;
        filterPanel.Height = AlfaViewDef.DefaultDesignViewSize.Height / 2;
        if (optionsPage != null)
          filterPanelCtrls = optionsPage.Controls;
        else
          filterPanelCtrls = view.Controls;
        filterPanelCtrls.Add(filterPanel);
      }

      if (desOptions.ControlGroupsNames.Count > 0)
      {
        for (int i = 0; i < desOptions.ControlGroupsNames.Count; i++)
        {
          AlfaControlDef group = CreateReportControlGroup(desOptions, i);
          if (filterPanel != null)
            filterPanel.Controls.Add(group);
          else if (optionsPage != null)
            optionsPage.Controls.Add(group);
          else
            view.Controls.Add(group);
        }
      }
      else
      {
        if (filterPanel != null)
          AddReportFilterViewControls(filterPanel.Controls, 0, new Size(AlfaViewDef.DefaultDesignViewSize.Width, filterPanel.Height));
        else if (optionsPage != null)
          AddReportFilterViewControls(optionsPage.Controls, 0, AlfaViewDef.DefaultDesignViewSize);
        else
          AddReportFilterViewControls(view.Controls, 0, AlfaViewDef.DefaultDesignViewSize);
      }

      if (filterPanel != null)
      {
        AlfaControlDef fc = new AlfaControlDef();
        fc.Type = AlfaControlDef.PANEL;
        fc.Dock = AlfaControlDef.FILL;
        filterPanelCtrls.Add(fc);

        // For publications the result data set goes in the filler panel only when there is no
        // result page; with a complex filter it docks to the bottom under a Publications label and
        // the filter data set fills the rest, or the filter data set fills the whole filler panel
        // when the result is on its own page.
        if (desOptions.ReportType == AlfaReportDesignerOptions.Type.Publication)
        {
          bool placeResultDsHere = tabCtrl == null;
          if (placeResultDsHere)
            fc.Controls.Add(ctrl);
          if (desOptions.Filter == AlfaReportDesignerOptions.FilterType.Complex)
          {
            if (placeResultDsHere)
            {
              ctrl.Dock = AlfaControlDef.BOTTOM;
              AlfaControlDef c = new AlfaControlDef();
              fc.Controls.Add(c);
              c.Type = AlfaControlDef.PANEL;
              c.Name = "LablelPanel";
              c.Dock = AlfaControlDef.BOTTOM;
              c.Height = 20;
              AlfaControlDef cl = new AlfaControlDef();
              c.Controls.Add(cl);
              cl.Type = AlfaControlDef.STATIC_TEXT;
              cl.Caption = "Publications:";
              cl.Left = 10;
              cl.Top = 5;
            }
            AlfaControlDef dsCtrl = AddComplexFilterDataset(ms, fc, view);
            if (!placeResultDsHere)
              dsCtrl.Dock = AlfaControlDef.FILL;
          }
        }
        else if (desOptions.Filter == AlfaReportDesignerOptions.FilterType.Complex)
        {
          AddComplexFilterDataset(ms, fc, view);
        }
        else
        {
          fc.Controls.Add(ctrl);
        }
      }
      viewDef = view;
      return view;
    }

    private AlfaControlDef CreateReportControlGroup(AlfaReportDesignerOptions desOptions, int num)
    {
      string text = desOptions.ControlGroupsNames[num];
      int mergin = 10; //Pixel()

      int left = 10; //Pixel()
      int top = 10;   //Pixel()
      int rigth = 10; //Pixel()
      // Group boxes split the design width evenly: e.g. with width 1000 and three groups, wGroup
      // is 330, boxes start at 10, 340 and 670 and are 320 wide; height is the design height, or
      // half of it with a filter panel, less 20.
      int wGroup = (AlfaViewDef.DefaultDesignViewSize.Width - rigth) / desOptions.ControlGroupsNames.Count;
      int wPane = wGroup - rigth;
      int hGroup = desOptions.Filter == AlfaReportDesignerOptions.FilterType.Complex ||
                   desOptions.PageLayout == AlfaReportDesignerOptions.PageLayoutType.Single ? AlfaViewDef.DefaultDesignViewSize.Height / 2 : AlfaViewDef.DefaultDesignViewSize.Height;

      AlfaControlDef ctrl = new AlfaControlDef();
      ctrl.Type = AlfaControlDef.GROUPBOX;
      ctrl.Name = "CtrlGroup_" + num;
      ctrl.Top = mergin;
      ctrl.Left = wGroup * num + left;
      ctrl.Height = hGroup - top * 2;
      ctrl.Width = wPane;
      ctrl.Caption = text;

      AddReportFilterViewControls(ctrl.Controls, num, new Size(ctrl.Width, ctrl.Height));

      return ctrl;
    }
    private void AddReportFilterViewControls(AlfaControlDefArray controls, int num, Size paneSize)
    {
      // Stacks sample controls, one per kind, 10 from the left starting at top 30. The edit is
      // always added; each later control only if its slot ends within the pane height, and since
      // top does not move after a skip, the first skip ends the stack. E.g. a pane 200 high gets
      // edit at 30, search at 70, combobox at 110 and checkbox at 140; the checked combobox would
      // need 220.
      int left = 10; //Pixel()
      int top = 30;  //Pixel()
      int width = 100;  //Pixel()
      int height = 20; //Pixel()
      int hOffset = 40;
      int hOffsetLarge = 70;

      AlfaControlDef ctrl = new AlfaControlDef();
      ctrl.Type = AlfaControlDef.EDIT;
      ctrl.Caption = "Edit Field";
      // Names are the control type followed by the group index, so the controls of each group stay
      // distinct.
      ctrl.Name = ctrl.Type + num;
      ctrl.Left = left;
      ctrl.Top = top;
      ctrl.Height = height;
      // Width is 100 unless the pane is narrower, e.g. a 90-wide pane gives 70.
      ctrl.Width = Math.Min(width, paneSize.Width - (left * 2));
      top += hOffset;
      controls.Add(ctrl);

      if (top + hOffset <= paneSize.Height)
      {
        ctrl = new AlfaControlDef();
        ctrl.Type = AlfaControlDef.EDITSEARCH;
        ctrl.Caption = "Edit Search Field";
        ctrl.Name = ctrl.Type + num;
        ctrl.Left = left;
        ctrl.Top = top;
        ctrl.Height = height;
        ctrl.Width = Math.Min(width, paneSize.Width - (left * 2));
        top += hOffset;
        controls.Add(ctrl);
      }

      if (top + hOffset <= paneSize.Height)
      {
        ctrl = new AlfaControlDef();
        ctrl.Type = AlfaControlDef.COMBOBOX;
        ctrl.Caption = "ComboBox";
        ctrl.Name = ctrl.Type + num;
        ctrl.Left = left;
        ctrl.Top = top;
        ctrl.Height = 22;
        ctrl.Width = Math.Min(width, paneSize.Width - (left * 2));
        top += 30;
        controls.Add(ctrl);
      }

      if (top + hOffset <= paneSize.Height)
      {
        ctrl = new AlfaControlDef();
        ctrl.Type = AlfaControlDef.CHECKBOX;
        ctrl.Caption = "CheckBox";
        ctrl.Name = ctrl.Type + num;
        ctrl.Left = left;
        ctrl.Top = top;
        ctrl.Height = 24;
        ctrl.Width = Math.Min(width, paneSize.Width - (left * 2));
        top += hOffset;
        controls.Add(ctrl);
      }

      if (top + hOffset <= paneSize.Height)
      {
        ctrl = new AlfaControlDef();
        ctrl.Type = AlfaControlDef.CHECKEDCOMBOBOX;
        ctrl.Caption = "Checked ComboBox";
        ctrl.Name = ctrl.Type + num;
        ctrl.Left = left;
        ctrl.Top = top;
        ctrl.Height = height;
        ctrl.Width = Math.Min(width, paneSize.Width - (left * 2));
        top += hOffset;
        controls.Add(ctrl);
      }

      if (top + hOffsetLarge <= paneSize.Height)
      {
        ctrl = new AlfaControlDef();
        ctrl.Type = AlfaControlDef.CHECKEDLISTBOX;
        ctrl.Caption = "Checked ListBox";
        ctrl.Name = ctrl.Type + num;
        ctrl.Left = left;
        ctrl.Top = top;
        ctrl.Height = 50;
        ctrl.Width = Math.Min(width, paneSize.Width - (left * 2));
        top += hOffsetLarge;
        controls.Add(ctrl);
      }

      if (top + hOffsetLarge <= paneSize.Height)
      {
        ctrl = new AlfaControlDef();
        ctrl.Type = AlfaControlDef.MEMO;
        ctrl.Caption = "Memo";
        ctrl.Name = ctrl.Type + num;
        ctrl.Left = left;
        ctrl.Top = top;
        ctrl.Height = 50;
        ctrl.Width = Math.Min(width, paneSize.Width - (left * 2));
        top += hOffsetLarge;
        controls.Add(ctrl);
      }

    }
    private AlfaControlDef AddComplexFilterDataset(AlfaModelSource ms, AlfaControlDef bottomPanel, AlfaViewDef aViewDef)
    {
      // Adds the filter data set presentation to the panel and registers its PO_Filter
      // presentation object on the view; returns the control so callers can change its dock.
      AlfaControlDef filterPO = new AlfaControlDef();
      filterPO.Name = "FilterPO";
      filterPO.Type = AlfaControlDef.PRESENTATION;
      filterPO.SubType = AlfaControlDef.DataSet;
      filterPO.Dock = AlfaControlDef.FILL;
      filterPO.Style.Padding = new AlfaPadding(1);
      bottomPanel.Controls.Add(filterPO);

      AlfaPresentationDef aPresentationDef = new AlfaPresentationDef();
      aPresentationDef.Name = "PO_Filter";
      aViewDef.PresentationObjects.Add(aPresentationDef);
      filterPO.Source = aPresentationDef.Name;

      return filterPO;
    }

    /// <summary>
    /// Returns a view containing a message indicating why this report view is not available. 
    /// </summary>
    /// <param name="aReport">report to create a view for</param>
    /// <param name="aViewName">name of the report</param>
    /// <returns>view definition</returns>
    public static AlfaViewDef GetReportErrorView(AlfaReport aReport, string aViewName, bool restrictedToAdmin = false)
    {
      // Builds a graphic view with a new runtime id that shows only the error HTML and cannot be
      // customized or configured.
      AlfaViewDef viewDef = new AlfaViewDef();
      viewDef.Type = AlfaViewDef.Types.GraphicView;
      viewDef.SetRunTimeId(AlfaViewManager.GetNextRuntimeID());
      viewDef.Name = "ErrorView";
      viewDef.IsCustomizable = false;
      viewDef.IsConfigurable = false;

      AlfaControlDef html = new AlfaControlDef()
            {
              Name = AlfaGuid.New(),
              Type = AlfaControlDef.HTML,
              SubType = AlfaControlDef.EmbeddedHtml,
              Dock = AlfaControlDef.FILL,
              TabIndex = 0
            };
      viewDef.Controls.Add(html);
      html.HtmlSource = GetReportErrorHtml(aReport, aViewName, restrictedToAdmin);
      return viewDef;
    }

    /// <summary>
    /// Returns a string containing HTML describing why this converted report definition could not be displayed.
    /// </summary>
    /// <param name="aReport">report to create HTML for</param>
    /// <param name="aViewName">name of the view this report would be displayed in</param>
    /// <returns>string containing HTML</returns>
    public static string GetReportErrorHtml(AlfaReport aReport, string aViewName, bool restrictedToAdmin = false)
    {
      // The icon and style come from the last matching condition in the order Plan, Retired, admin
      // restriction, offline: e.g. a retired offline report gets the error icon and report_error,
      // a planned restricted one the error icon with report_warning. A null report shows the view
      // name as the caption with the error icon; other reports show their caption HTML-encoded in
      // quotes.
      string caption = aViewName;
      string v = GetReportErrorText(aReport, restrictedToAdmin);
      string icon = "";
      string csscaption = "report_warning";
      if (aReport == null)
      {
        icon = "error32.png";
        csscaption = "report_error";
      }
      else
      {
        caption = System.Net.WebUtility.HtmlEncode("'" + aReport.Caption + "'");
        if (aReport.State == States.Plan)
        {
          icon = "warning32.png";
          csscaption = "report_warning";
        }
        if (aReport.State == AlfaReport.States.Retired)
        {
          icon = "error32.png";
          csscaption = "report_error";
        }
        if (restrictedToAdmin)
        {
          icon = "error32.png";
          csscaption = "report_warning";
        }
        if (aReport.ExecuteOffline)
        {
          csscaption = "report_error";
        }
      }
      return ComposeErrorHtml(icon, caption, csscaption, v);
    }

    public static string GetReportErrorText(AlfaReport aReport, bool restrictedToAdmin = false)
    {
      // Starts with the general sentence and appends a reason for each condition that holds, in
      // the same order as the icon choice, so several reasons can appear together; an existing
      // active report with no restriction gets only the general sentence.
      string v = Tr.Translate("The report cannot be displayed.") + " ";
      if (aReport == null)
        v += Tr.Translate("It does not exist.");
      else
      {
        if (aReport.State == States.Plan)
          v += Tr.Translate("It is under construction.");
        if (aReport.State == AlfaReport.States.Retired)
          v += Tr.Translate("It has been retired.");
        if (restrictedToAdmin)
          v += Tr.Translate("It is restricted to admin user profiles.");
        if (aReport.ExecuteOffline)
          v += Tr.Translate("It is marked for asynchronous execution and cannot be executed because it is embedded.");
      }
      return v;
    }

    private static string ComposeErrorHtml(string anIconName, string aCaption, string aCssClass, string aMessage)
    {
      // Writes the HTML into a memory stream and reads it back as a string. Encoding.UTF8 makes
      // the writer emit a byte-order mark, which the reader detects and drops. Caption and message
      // are inserted as given. Any exception is logged and yields an empty string; the stream is
      // closed either way.
      MemoryStream str = new MemoryStream(1024);
      try
      {
        StreamWriter writer = new StreamWriter(str, Encoding.UTF8);
        string src = AlfaRunTimeEnv.GetSystemIconFullPath(anIconName);
        string img = "<img src=\"" + src + "\"/>";
        writer.WriteLine("<html>");
        writer.WriteLine("<body>");
        writer.WriteLine("   <table style=\"margin:40px;\">");
        writer.WriteLine("      <tr>");
        writer.WriteLine("         <td style=\"vertical-align:middle;\">" + img + "</td>");
        writer.WriteLine("         <td style=\"text-align:center;\">" + "<span>" + Tr.Translate("Report") + "</span>" + "<span class=\"report_cap\"> " + aCaption + " </span>" + "<span class=\"" + aCssClass + "\"> " + aMessage + "</span></td>");
        writer.WriteLine("     </tr>");
        writer.WriteLine("   </table>");
        writer.WriteLine("</body>");
        writer.WriteLine("</html>");
        writer.Flush();
        str.Position = 0;
        StreamReader reader = new StreamReader(str, Encoding.UTF8);
        return reader.ReadToEnd();
      }
      catch (Exception e)
      {
        LogHelper.WriteDebug(LogSubjects.Core, e.Message, e);
      }
      finally
      {
        str.Close();
      }
      return "";
    }

    /// <summary>
    /// Defines a query for the temporary selector
    /// </summary>
    /// <param name="ms"></param>
    /// <returns></returns>
    public AlfaViewDef CreateTmpView(AlfaModelSource ms)
    {
      // Builds the runtime view a report opens in, named Report: plus the report name with runtime
      // id RP plus the instance id. Query and NativeSql open as a pivot table when analysis mode
      // is Always, otherwise as a copy of their view, built on demand; QuickSearch likewise;
      // Custom needs an existing view; ObjectView and Extern get a generated single-control view
      // and return at once. Returns null for Unknown and for ObjectView without a class.
      if (_tablesUsageDataCollector != null)
      {
        DatabaseTablesUsage.FillDatabaseTablesUsage(ClassPropertiesUsageInfo, ms, _tablesUsageDataCollector.Value);
      }

      AlfaReportManager mngr = new AlfaReportManager(ms);
      mngr.ReadFromDatabaseForRuntime();

      // Collection happens before the view is built, once per call, only while
      // StartCollectingTableUsage is in effect.
      string cName = "RP" + this.reference.InstanceId;
      string reportViewName = GetReportViewName(this.name);

      AlfaViewDef viewDef = null;
      AlfaViewDef view = null;
      AlfaViewDef av = null;

      switch (this.Type)
      {
        case AlfaReport.Types.Query:
        case AlfaReport.Types.NativeSql:
          if (IsAnaysisVewModeByDefault())
          {
            // The pivot view is filled from the PivotTable graphic view; without that definition
            // the report cannot open, so an AlfaException is thrown.
            var pivotDef = mngr.MS.ViewManager.GetGraphicViewDef("PivotTable");
            if (pivotDef == null)
            {
              throw new AlfaException(Tr.Translate("Cannot find Pivot Table view definition."));
            }
            AlfaViewDef dexView = new AlfaViewDef();
            dexView.RunTime = true;
            dexView.CheckRights = false;
            dexView.Type = AlfaViewDef.Types.GraphicView;
            dexView.Set(pivotDef);
            dexView.Name = reportViewName;
            dexView.DesignType = AlfaViewDef.DesignTypes.ReportView;
            dexView.Caption = Tr.TranslateMM(this.Caption);
            dexView.Comment = Tr.TranslateMM(this.Description);
            dexView.OwnerTag = this;
            dexView.RunTimeId = cName;
            dexView.SaveContext = true;
            dexView.CanCreateBookmark = true;
            // Keeps the automated help index of the report's own view when one exists.
            if (this.viewDef is not null)
              dexView.AutomatedHelpIndex = this.viewDef.AutomatedHelpIndex;
            viewDef = dexView;
          }
          else
          {
            view = ViewDef;
            // No stored view: the SQL builder creates one and stores it in viewDef, so later calls
            // reuse it.
            if (view == null)
            {
              this.CreateSqlReportView(ms);
              view = this.ViewDef;
              view.RunTime = true;
            }
            av = new AlfaViewDef();
            av.CheckRights = false;
            av.Type = AlfaViewDef.Types.GraphicView;
            av.Set(view);
            av.Name = reportViewName;
            av.DesignType = AlfaViewDef.DesignTypes.ReportView;
            av.Caption = Tr.TranslateMM(this.Caption);
            av.Comment = Tr.TranslateMM(this.Description);
            av.OwnerTag = this;
            av.RunTimeId = cName;
            // Custom chart mode adds tabs for the class's supplementary chart reports, but only
            // when the query has no GROUPBY; the class name gets the view descriptor appended
            // after a colon when one was set.
            if (chartViewMode == ChartViewModeType.Custom)
            {
              var (canCreateView, className, reportView) = CheckReportNavigations(ms, av);
              if (canCreateView)
              {
                if (!string.IsNullOrEmpty(reportView))
                {
                  className += ":" + reportView;
                }
                CreateViewSupplmentaryTabs(ms, className, av);
              }
            }
            viewDef = av;
          }
          break;
        case AlfaReport.Types.QuickSearch:
          view = ViewDef;
          if (view == null)
          {
            this.CreateQuickSearchReportView(mngr);
            view = this.ViewDef;
            view.RunTime = true;
          }
          av = new AlfaViewDef();
          av.CheckRights = false;
          av.Type = AlfaViewDef.Types.GraphicView;
          av.Set(view);
          av.Name = reportViewName;
          av.DesignType = AlfaViewDef.DesignTypes.ReportView;
          av.Caption = Tr.TranslateMM(this.Caption);
          av.Comment = Tr.TranslateMM(this.Description);
          av.OwnerTag = this;
          av.RunTimeId = cName;
          viewDef = av;
          break;
        case AlfaReport.Types.Custom:
          view = ViewDef;
          if (view == null)
          {
            throw new AlfaCoreException(Tr.Translate("The selected configured report is incorrectly defined. It must have a report view associated with it."));
          }
          else
          {
            // The markup seeds the recursion check with this report's own view name, so a view
            // that embeds this report is detected.
            Hashtable markup = new Hashtable();
            // make sure we're not looping because we are inserting ourselves as a child
            markup[ReportViewNamePrefix + name] = 1;
            view.CheckRecursion(markup);

            av = new AlfaViewDef();
            av.CheckRights = false;
            av.Type = AlfaViewDef.Types.GraphicView;
            av.Set(view);
            av.CanCreateBookmark = true;
            av.Name = reportViewName;
            av.DesignType = AlfaViewDef.DesignTypes.ReportView;
            av.Caption = Tr.TranslateMM(this.Caption);
            av.Comment = Tr.TranslateMM(this.Description);
            av.OwnerTag = this;
            av.RunTimeId = cName;
            // Widget reports get their widget layout filled into the copy.
            if (IsWidgetReport)
            {
              AlfaWidgetManager.SetWidgetViewDefinition(this, av, ms);
            }
            viewDef = av;
          }
          break;
        case AlfaReport.Types.ObjectView:
          // Without a class there is nothing to show, so no view is built.
          if (applyToClass == "")
          {
            return null;
          }

          av = new AlfaViewDef();
          av.RunTime = true;
          av.CheckRights = false;
          av.OwnerTag = this;
          av.Type = AlfaViewDef.Types.GraphicView;
          av.Parameters = "Class:" + applyToClass;
          av.CanCreateBookmark = false;
          av.Name = reportViewName;
          av.DesignType = AlfaViewDef.DesignTypes.ReportView;
          av.ShowHeader = false;
          av.Caption = Tr.TranslateMM(this.Caption);
          av.Comment = Tr.TranslateMM(this.Description);
          av.RunTimeId = cName;

          AlfaControlDef ac = new AlfaControlDef();
          ac.Name = "Tmp_Selector_Control";
          ac.Type = AlfaControlDef.PRESENTATION;
          ac.SubType = "SelectorBasedObjectView";
          ac.Source = AlfaControlDef.GenericObjectViewer;
          ac.Dock = AlfaControlDef.FILL;
          ac.Style.Padding = new AlfaPadding(1);
          av.Controls.Add(ac);
          // ObjectView and Extern views are stored in viewDef and returned here, skipping the
          // post-processing below.
          this.viewDef = av;
          return av;
        case AlfaReport.Types.Extern:

          av = new AlfaViewDef();
          av.RunTime = true;
          av.CheckRights = false;
          av.OwnerTag = this;
          av.Type = AlfaViewDef.Types.GraphicView;
          av.CanCreateBookmark = false;
          av.Name = reportViewName;
          av.DesignType = AlfaViewDef.DesignTypes.ReportView;
          av.ShowHeader = false;
          av.Caption = Tr.TranslateMM(this.Caption);
          av.Comment = Tr.TranslateMM(this.Description);
          av.RunTimeId = cName;

          AlfaControlDef ec = new AlfaControlDef();
          ec.Name = "ExternalUrl";
          ec.Type = AlfaControlDef.PRESENTATION;
          ec.SubType = AlfaControlDef.ExternalHtml;
          string url = this.url;
          // Server variables are substituted first; text not already starting with the http scheme
          // gets it prefixed.
          url = ms.ApplyServerVarsTo(url, false);
          if (!url.StartsWith("http://"))
          {
            url = "http://" + url;
          }
          ec.Source = AlfaControlDef.UrlPrefix + url;
          ec.Dock = AlfaControlDef.FILL;
          av.Controls.Add(ec);
          this.viewDef = av;
          return av;
      }

      if (viewDef == null)
      {
        return null;
      }

      // A parameter panel with a clear button is made collapsible.
      AlfaControlDef panel = viewDef.FindControl("ParametersPanel");
      if (panel != null)
      {
        if (panel.HasClearButton)
          panel.Collapsable = true;
      }

      viewDef.OwnerTag = this;
      viewDef.HelpIndex = HelpIndex;
      viewDef.CheckRights = false;
      // A class in applyToClass adds the object selector panel at the top.
      if (applyToClass != "")
      {
        CreateObjectSelectorPanel(ms, viewDef);
      }
      // Custom reports with a template but no handler assembly get the manager's custom report
      // class and an OnEnterView handler.
      if ((this.type == AlfaReport.Types.Custom) && !string.IsNullOrEmpty(this.template))
      {
        if (viewDef.AssemblyName == "")
        {
          viewDef.AssemblyName = mngr.Assembly;
          viewDef.AssemblyClass = mngr.CustomReportAssemblyClass;
          AlfaMethod meth = new AlfaMethod("OnEnterView", "OnEnterView");
          viewDef.Methods.Add(meth);
        }
      }
      return viewDef;
    }

    /// <summary>
    /// Gets name for the local view definition for the report.
    /// </summary>
    /// <param name="aReportName"></param>
    /// <returns></returns>
    public static string GetReportViewName(string aReportName)
    {
      return ReportViewNamePrefix + aReportName;
    }
    /// <summary>
    /// Returns report name from the name of the local view containing a report instance.
    /// </summary>
    /// <param name="aViewName"></param>
    /// <returns></returns>
    public static string GetReportNameFromViewName(string aViewName)
    {
      // Removes every occurrence of the prefix, e.g. Report:Sales gives Sales.
      return aViewName.Replace(ReportViewNamePrefix, "");
    }

    public void PrepareForCustomization()
    {
      // Saves state and view and makes the report Active while it is customized; a second call
      // before ResetAfterCustomization does nothing, so the first saved state is kept. E.g. Plan
      // becomes Active and the reset brings back Plan.
      if (_savedState != States.Undefined)
      {
        return;
      }
      _savedState = state;
      state = States.Active;
      _savedViewDef = viewDef;
    }

    public void ResetAfterCustomization()
    {
      // Restores the state and view saved by PrepareForCustomization and marks nothing as saved;
      // without a prior Prepare it does nothing.
      if (_savedState == States.Undefined)
      {
        return;
      }

      if (state != _savedState)
        state = _savedState;
      if (viewDef != _savedViewDef)
      {
        viewDef = _savedViewDef;
      }
      _savedState = States.Undefined;
    }

    /// <summary>
    /// scans constituent parts of the report for query objects
    /// </summary>
    /// <returns></returns>
    public QueryInfoObject ScanForQueries(AlfaModelSource aMs)
    {
      // Builds a query info tree for the report. Its own query becomes the root node for
      // QuickSearch, Query and NativeSql reports with text, marked native for native SQL and for
      // non-AQL quick searches; the view's queries, the template handler's queries and the base
      // reference query are added under it, creating a plain root node for this report when none
      // exists yet. Returns null when nothing was found.
      QueryInfoObject result = null;
      switch (this.Type)
      {
        case Types.QuickSearch:
          if (query != "")
          {
            result = new QueryInfoObject();
            result.Name = name;
            result.Owner = this;
            result.Query = query;
            result.ErrCode = QueryInfo.ErrorCodes.Error;
            result.OwnerType = QueryInfo.OwnerTypes.Unknown;
            if (!AlfaSqlParser.IsAQL(query))
              result.Type = QueryInfo.QueryType.Native;
          }
          break;
        case Types.Query:
          if (query != "")
          {
            result = new QueryInfoObject();
            result.Name = name;
            result.Owner = this;
            result.Query = query;
            result.ErrCode = QueryInfo.ErrorCodes.Error;
            result.OwnerType = QueryInfo.OwnerTypes.Unknown;
          }
          break;
        case Types.NativeSql:
          if (query != "")
          {
            result = new QueryInfoObject();
            result.Name = name;
            result.Owner = this;
            result.Query = query;
            result.ErrCode = QueryInfo.ErrorCodes.Error;
            result.OwnerType = QueryInfo.OwnerTypes.Unknown;
            result.Type = QueryInfo.QueryType.Native;
          }
          break;
      }

      if (viewDef != null)
      {
        QueryInfoObject c2 = viewDef.ScanForQueries();
        if (!QueryInfoObject.IsNullOrEmpty(c2))
        {
          if (result == null)
          {
            result = new QueryInfoObject();
            result.Name = name;
            result.Owner = this;
          }
          result.AddChildInfo(c2);
        }
      }

      if (this.Template.HasContent())
      {
        var objInfo = result;
        if (result == null)
        {
          objInfo = new QueryInfoObject();
          objInfo.Name = name;
          objInfo.Owner = this;
          result = objInfo;
        }
        var res = objInfo;
        this.ScanTemplateForQueries(res, aMs);
      }
      if (this.baseRefQuery.HasContent())
      {
        // The base reference query is always recorded as query language.
        var qinfo = new QueryInfoObject
        {
          Name = name,
          Owner = this,
          Query = this.baseRefQuery,
          ErrCode = QueryInfo.ErrorCodes.Error,
          OwnerType = QueryInfo.OwnerTypes.Unknown,
          Type = QueryInfo.QueryType.AQL
        };
        var q = result;
        if (result == null)
        {
          q = new QueryInfoObject();
          q.Name = name;
          q.Owner = this;
          result = q;
        }
        q.AddChildInfo(qinfo);
      }

      return result;
    }

    private void ScanTemplateForQueries(QueryInfoObject anObject, AlfaModelSource ms)
    {
      // Runs the template's handler to add its queries. The template's CreateViewMethod is split
      // on dots: the first part names the assembly and the next two the type, e.g. Lib.Ns.Handler
      // loads type Ns.Handler from Lib and ignores further parts. A missing template, method,
      // assembly or type, or a handler that is not an IQueryOwner, ends the scan without a
      // message; errors thrown by the scan are logged.
      var t = this.Template.Trim();
      if (string.IsNullOrEmpty(t))
      {
        return;
      }
      AlfaReportTemplate template = ms.ExpandManager.ReportManager.Templates.FindByName(t);
      if (template == null || string.IsNullOrEmpty(template.CreateViewMethod))
      {
        return;
      }
      AlfaStrArray classModule = new AlfaStrArray(template.CreateViewMethod, '.');
      Assembly assembly = ms.AssemblyManager.GetAssembly(classModule[0]);
      if (assembly == null) return;

      string clsName = classModule[1] + "." + classModule[2];
      Type res = assembly.GetType(clsName);
      if (res == null) return;

      // The handler is created through its parameterless constructor, public or not; executable
      // handlers get the model's context first.
      IQueryOwner reportHandler = res.InvokeMember("",
              BindingFlags.CreateInstance | BindingFlags.Instance |
              BindingFlags.Public | BindingFlags.NonPublic,
              null, null, null) as IQueryOwner;
      if (reportHandler == null) return;
      if (reportHandler is AlfaExecutable)
      {
        ((AlfaExecutable)reportHandler).SetContext(ms.Context);
      }
      try
      {
        reportHandler.ScanForQueries(anObject);
      }
      catch (Exception error)
      {
        LogHelper.WriteDebug(LogSubjects.Core, error.Message, error);
      }
    }

    /// <summary>
    /// Returns the function type as the report is currently defined.
    /// </summary>
    /// <returns></returns>
    public FunctionUsageType GetUsageType()
    {
      // Returns SingleSource as soon as any button not created as standard performs one of the
      // listed operations, and NoUsage when none does or there is no view.
      if (viewDef == null)
      {
        return FunctionUsageType.NoUsage;
      }

      for (int i = 0; i < viewDef.PresentationObjects.Count; i++)
      {
        AlfaButtonArray abs = viewDef.PresentationObjects[i].GetAllButtons();
        for (int n = 0; n < abs.Count; n++)
        {
          AlfaButton b = abs[n];
          if (b.Creator != DefCreators.Standard)
          {
            if (b.Operation == ButtonOperation.Delete || b.Operation == ButtonOperation.ObjectClear ||
                 b.Operation == ButtonOperation.ObjectUpdate || b.Operation == ButtonOperation.LoadDependent ||
                 b.Operation == ButtonOperation.RootInsert || b.Operation == ButtonOperation.Create ||
                 b.Operation == ButtonOperation.ObjectDuplicate || b.Operation == ButtonOperation.ChildInsert ||
                 b.Operation == ButtonOperation.Customizing || b.Operation == ButtonOperation.NoAction ||
                 b.Operation == ButtonOperation.CreateObjectFromClipboard ||
                 b.Operation == ButtonOperation.OpenObjectFromClipboard ||
                 b.Operation == ButtonOperation.CreateObjectFromTemplate ||
                 b.Operation == ButtonOperation.CreateObjectFromPrototype ||
                 b.Operation == ButtonOperation.MarkAsPrototype || b.Operation == ButtonOperation.ChangeState ||
                 b.Operation == ButtonOperation.ChangeStateAll ||
                 b.Operation == ButtonOperation.Submit ||
                 b.Operation == ButtonOperation.Receive ||
                 b.Operation == ButtonOperation.ApproveMoc || b.Operation == ButtonOperation.AssignImplementer ||
                 b.Operation == ButtonOperation.RealizeMoc || b.Operation == ButtonOperation.TransferArtifact ||
                 b.Operation == ButtonOperation.FinalizeTransfer)
            {
              return FunctionUsageType.SingleSource;
            }
          }
        }
      }

      return FunctionUsageType.NoUsage;
    }

    public void RenameClass(AlfaModelSource targetMS, String anOldName, string aNewName)
    {
      // Replaces the old class name in applyToClass and in the base class list by exact match, so
      // an ApplyToClass of Risk:Operational is not changed when Risk is renamed; for Query reports
      // it also rewrites the query text. Changed is set only when something actually changed.
      if (ApplyToClass == anOldName)
      {
        ApplyToClass = aNewName;
        Changed = true;
      }
      for (int i = 0; i < BaseClasses.Count; i++)
      {
        if (BaseClasses[i] == anOldName)
        {
          BaseClasses[i] = aNewName;
          Changed = true;
        }
      }
      if (Type == Types.Query && Query != "")
      {
        string tmpQ = Query;
        Query = AlfaSqlQuery.RenameClass(targetMS, tmpQ, anOldName, aNewName);
        if (Query != tmpQ)
          Changed = true;
      }
    }

    /// <summary>
    /// Handle renaming of the artifacts referenced by this report. The only possible artifact
    /// is a view referenced in a report header.
    /// </summary>
    /// <param name="aDef"></param>
    /// <param name="aContName"></param>
    /// <param name="anOldName"></param>
    /// <param name="aNewName"></param>
    public void RenameObject(IDefAttributes aDef, String aContName, String anOldName, String aNewName)
    {
      // Only ObjectView reports reacting to a rename in the ObjectViews container change their
      // View, and only when the current name matches.
      bool isView = false;
      if (Type == Types.ObjectView && aContName == "ObjectViews")
      {
        isView = true;
      }

      if (isView && View == anOldName)
      {
        View = aNewName;
        Changed = true;
      }
    }

    public object CreateReportHandler(AlfaModelSource ms)
    {
      // Creates the run-time handler object for the report by reflection. Assembly and class come
      // from the view definition; if the view names no assembly, Custom reports with a template
      // use the manager's custom report class, other types its SQL report class, and Custom
      // reports without a template get null. Null is also returned when the assembly or type
      // cannot be found.
      IReportRuntimeManager mngr = ms.ReportManager;
      String dllName = "";
      String className = "";
      if (viewDef != null)
      {
        dllName = viewDef.AssemblyName;
        className = viewDef.AssemblyClass;
      }
      if (dllName.IsEmptyOrNull())
      {
        if (type == Types.Custom)
        {
          if (!template.IsEmptyOrNull())
          {
            dllName = mngr.Assembly;
            className = mngr.CustomReportAssemblyClass;
          }
        }
        else
        {
          dllName = mngr.Assembly;
          className = mngr.SqlReportAssemblyClass;
        }
      }

      if (string.IsNullOrWhiteSpace(dllName) || string.IsNullOrWhiteSpace(className))
      {
        return null;
      }

      Assembly assembly = ms.AssemblyManager.GetAssembly(dllName);
      if (assembly == null) return null;
      Type res = assembly.GetType(className);
      if (res == null) return null;
      object handler = res.InvokeMember("",
          BindingFlags.CreateInstance | BindingFlags.Instance |
          BindingFlags.Public | BindingFlags.NonPublic,
          null, null, null);
      if (handler != null && handler is AlfaExecutable)
      {
        ((AlfaExecutable)handler).SetContext(ms.Context);
      }

      return handler;
    }

    /// <summary>
    /// Query Language reports may be opened in extended analysis (PivotTable) view mode.
    /// Additionally a custom chart view mode can be added to a query reports based on GROUP BY fields, to directly visualize data using defined chart attributes. In this case,
    /// 
    /// A standard patter for navigation from reports that support this view mode, must be used and checked here shall it be choosed as basic.
    /// </summary>
    /// <param name="ms">Current Model Source instance</param>
    /// <param name="aViewDef">View Definition for report</param>
    /// <returns></returns>
    public static (bool, string, string) CheckReportNavigations(AlfaModelSource ms, AlfaViewDef aViewDef)
    {
      // Returns whether custom chart views can be added, with the class and view descriptor to
      // use. Query-language reports need a root class and at least one presentation object, and
      // CreateQuery may throw on invalid text. Both kinds need the query to have no GROUPBY
      // instruction. The class comes from CustomChartViewBaseClass before any colon; only
      // query-language reports fall back to the root class when it is empty.
      bool fullyAvailable = false;
      string className = "";
      string viewDescriptor = "";
      AlfaReport report = aViewDef.OwnerTag as AlfaReport;
      if (report != null)
      {
        if (AlfaSqlParser.IsAQL(report.Query))
        {
          AlfaSqlQuery q = report.CreateQuery(ms);
          if (q.SearchRoot != null && q.SearchRoot.Class != null && aViewDef.PresentationObjects.Count > 0)
          {
            fullyAvailable = CheckQueryInstructionsForReportNavigations(q.Instructions);
            if (fullyAvailable)
            {
              var reportView = new AlfaStrArray(report.CustomChartViewBaseClass, ':');
              className = reportView.Count > 0 ? reportView[0] : "";
              viewDescriptor = reportView.Count > 1 ? reportView[1] : "";
              if (string.IsNullOrEmpty(className))
              {
                className = q.SearchRoot.Class.Name;
              }
            }
          }
        }
        else if (report.Type == Types.NativeSql)
        {
          AlfaNativeSql nativeSql = new AlfaNativeSql();
          nativeSql.SetText(report.query);
          fullyAvailable = CheckQueryInstructionsForReportNavigations(nativeSql.Instructions);
          if (fullyAvailable)
          {
            var reportView = new AlfaStrArray(report.CustomChartViewBaseClass, ':');
            className = reportView.Count > 0 ? reportView[0] : "";
            viewDescriptor = reportView.Count > 1 ? reportView[1] : "";
          }
        }
      }
      return (fullyAvailable, className, viewDescriptor);
    }

    private static bool CheckQueryInstructionsForReportNavigations(string instrs)
    {
      // No instructions means available; any instruction that starts with GROUPBY, in any case,
      // makes it unavailable, e.g. groupby Category.
      bool available = true;
      //check appliance of GROUP BY ignoring it's case
      if (instrs.HasContent())
      {
        var flags = AlfaSql.GetInstructions(instrs).Select(f => f.Trim()).ToArray();
        available = flags.All(f => !f.StartsWith("GROUPBY", StringComparison.InvariantCultureIgnoreCase));
      }
      return available;
    }

    private static void CreateViewSupplmentaryTabs(AlfaModelSource ms, string aClassName, AlfaViewDef aViewDef)
    {
      // Wraps the view's first presentation control in a simple tab that switches between the main
      // report and each active supplementary chart report of the class. Works only when that
      // control fills its container: it is moved into a new filling panel under the tab, one view
      // control per supplementary report is added, and the owning report's chart view support
      // records each report and supplies the selected tab from stored settings.
      List<AlfaReport> reports = new List<AlfaReport>();
      AlfaStrArray reportNames = ms.Solution.GetClassChartViewSupplementaryReports(aClassName);
      for (int i = 0; i < reportNames.Count; i++)
      {
        var rname = reportNames[i];
        AlfaReport pageReport = ms.ReportManager.GetReport(rname);
        //add filtering to only report that are in active stage.
        if (pageReport.State != AlfaReport.States.Active)
        {
          continue;
        }
        reports.Add(pageReport);
      }
      if (reports.Count > 0)
      {
        var firstChild = aViewDef.GetFirstPOControl();
        if (firstChild != null)
        {
          var parentContainer = aViewDef.FindParentControl(firstChild);
          if (firstChild.Dock == AlfaControlDef.FILL)
          {
            var controls = parentContainer != null ? parentContainer.Controls : aViewDef.Controls;
            //insert panel instead of 'firstChild'
            controls.IndexOf(firstChild);
            // The new panel is added at the end of the container, not at the removed control's
            // former position.
            controls.Remove(firstChild);

            AlfaControlDef pc = new AlfaControlDef();
            pc.Type = AlfaControlDef.PANEL;
            pc.Dock = AlfaControlDef.FILL;
            controls.Add(pc);

            //now add simple tab and the first child and other views as well
            AlfaControlDef sub_tab = new AlfaControlDef();
            sub_tab.Type = AlfaControlDef.SIMPLETAB;
            sub_tab.Height = 46;
            sub_tab.Submit = true;
            sub_tab.RefreshOnSubmit = true;
            sub_tab.Dock = AlfaControlDef.TOP;
            sub_tab.Name = ReportChartViewsSupport.GetSimpleTabControlName(aViewDef);
            pc.Controls.Add(sub_tab);

            pc.Controls.Add(firstChild);

            SimpleTabItemArray items = new SimpleTabItemArray(reports.Count);
            AlfaReport mainReport = aViewDef.OwnerTag as AlfaReport;
            mainReport.chartVewsSupport =
                    new ReportChartViewsSupport(ms, aViewDef.Name);

            //by default, save the first empty view
            var sv = new CVReport(mainReport.Name);
            mainReport.chartVewsSupport.Add(sv);
            items.AddItem(mainReport.Caption, mainReport.Name);

            for (int i = 0; i < reports.Count; i++)
            {
              var rep = reports[i];
              items.AddItem(rep.Caption, rep.Name);

              AlfaControlDef view = new AlfaControlDef();
              view.Name = "sup_" + firstChild.Name;
              view.RefreshOnSubmit = true;
              view.Dock = AlfaControlDef.FILL;
              view.Type = AlfaControlDef.PRESENTATION;
              view.SubType = AlfaControlDef.View;
              // Each supplementary tab shows that report's own runtime view, named with the
              // Report: prefix.
              view.Source = ReportViewNamePrefix + rep.Name;
              pc.Controls.Add(view);

              //context is saved based on the child class and expected as a parameter
              sv = new CVReport(rep.name);
              mainReport.chartVewsSupport.Add(sv);
            }
            //now select value - this would be improved later by saving the current view as an empty view reset
            //we save the report as an empty but store the actual context.
            mainReport.chartVewsSupport.ReadSettingsFromDB();
            items.SelectedIndex = mainReport.chartVewsSupport.SelIndex;
            sub_tab.XmlDef = items.GetXMLString();

            AlfaMethod meth = new AlfaMethod("OnClickSubmit", "OnButtonClick");
            sub_tab.Methods.Add(meth);
          }
        }
      }
    }
  }
}
