/*
 * Loads and edits a two-axis map of business supports. Rows (X objects) come from BusinessProcess
 * or Domain, columns (Y objects) from OrgaUnit or MarketProduct, and each state row ties an
 * application, ICT object or other provider object to one X/Y pair. A map is made by CreateITMap
 * and configured by ReadSettings or CopySettings, optionally with InitializeFromMapView. Read then
 * fills the header datasets, the reference trees and the states dataset through the virtual
 * GetStatesDataSet. The SQL readers return one row per aspect, which ConsolidateRowAspects merges
 * into one row per support. Editing methods index xRefs and yRefs by cell position, so they rely
 * on an earlier Read.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Data;
using System.Text;
using System.Collections;
using AlfaCore;
using QuanoLix;
using PrideRen;

namespace ITPlanSolution
{
  /// <summary>
  /// Contains information about the map and implements algorithms common to master map, strategy map and solution map
  /// </summary>
  public class ITMap
  {
    protected ITMapDef mapDef; // staticly initiated definition of the maps class, attributes, values and relations
    protected IAlfaContext cntx;
    protected AlfaDataSet dsXObjects; // contains properties for all the row header objects in the map
    protected AlfaDataSet dsYObjects; // contains properties for all the column header objects in the map
    protected AlfaDataSet dsStates; // contains references for all the operational aspects (Business supports) in the map
    protected AlfaDataSet dsObjects; // contains references for all the applications and ICT objects in the map, sorted by name
    protected int xLevel; // level of detail for the row header objects
    protected int yLevel; // level of detail for the column header objects
    /// <summary>
    /// When true, Read fully evaluates both reference trees before the header references are
    /// collected. The value comes from the view's "Aggregate" context value or the stored setting.
    /// </summary>
    protected bool bAggregateStates;
    protected bool bReadLifeCycle; // true is lifecylce aspects should be read
    protected bool bShowOBS; // true if operational business supports should be displayed
    protected bool bShowTBS; // true if tactical business supports should be displayed
    protected bool bShowTimeInfo; // true if only transformations with valid dates should be displayed
    protected bool bShowServices; // true if aspects should be filtered by its business services
    protected bool bShowRetiredBS; // true if retired business supports should be displayed
    protected bool bShowBAppraisal; // true if business appraisals should be displayed
    protected bool bShowAttributes; // true if application attributes should be displayed
    /// <summary>
    /// Backs HideMissmatchedAspects and is read from the "HideMissmatchedAspects" setting. The flag
    /// is handed to ClearAspects, where it decides whether rows that miss the aspect filter are
    /// removed or only lose their aspect columns.
    /// </summary>
    protected bool bHideAspects;
    protected bool bIgnoreAspects; // classification by aspect will be ignored and replaced by a generic -ClassificationSource- text
    protected bool bICTConsolidation; // if true, ictobjects with identical ictstructure is one object
    protected bool bAppConsolidation; // if true, applications with identical ictstructure is one object
    protected bool bCondensedLayout; // if true, will calculate the layout algorithm and try to find a more compact arrangement if possible
    protected RefTree xTree; // contains tree representation of the projects
    protected RefTree yTree; // contains tree representation of the organization units
    /// <summary>
    /// The stored map instance. Read and CreateNewState throw when it is null, so the
    /// single-argument constructor gives a map that cannot be read.
    /// </summary>
    protected AlfaInstance mapInst;
    protected ITBluePrint bluePrint; // contains a project which shape is used as template
    protected bool isBluePrint;
    /// <summary>
    /// Created only in Read, and only when a model filter reference is set. Its HiddenRefs are then
    /// subtracted from both axes and from every result of GetLevelReferences, and GetAxisRefImage
    /// asks it for variant names.
    /// </summary>
    protected ITMapFilter mapFilter;
    protected bool bIgnoreAspectsForJoining; // The default value is false. This means that business support with identical properties, but containing different operational aspect, 
    // will be treated as separate and not be joined when for instance the people are rendered in the bus support axis and aggregated beyond a tree level.

    protected int iICT;
    /// <summary>
    /// Class ids set once by Init, so rows can be classified by comparing AlfaReference.ClassId
    /// with an integer instead of looking up class names.
    /// </summary>
    protected int iICTVirtual;
    protected int iApp; //Applications
    protected int iSBB;
    protected int iSBS;
    protected int iTBS;
    protected int iOBS;
    protected int iSolBS;
    protected int iOrga;
    protected int iProduct;
    protected int iProcess;
    protected int iDomain;

    /// <summary>
    /// Constructor for an empty map that can be used for generating visio trace files
    /// </summary>
    /// <param name="aCntx"></param>
    public ITMap(IAlfaContext aCntx)
    {
      cntx = aCntx;
      // The map definition is created before Init runs, because the class-entry lookups and the
      // ShowShortNames and SortAxis switches all depend on it.
      mapDef = ITMapDef.CreateMapDef(aCntx);
      Init();
    }

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="aCntx": the application context</param>
    /// <param name="aMapRef"></param>
    public ITMap(IAlfaContext aCntx, AlfaReference aMapRef)
    {
      cntx = aCntx;
      mapDef = ITMapDef.CreateMapDef(aCntx);
      mapRef = aMapRef;
      // GetInstance may return null for a reference that cannot be resolved, and Read checks for
      // that later. Init still runs so the class ids and the axis defaults are always set.
      mapInst = (AlfaInstance)aCntx.GetInstance(aMapRef);
      Init();
    }

    public IAlfaContext Cntx { get { return cntx; } }
    public bool IgnoreAspectsForJoining { get { return bIgnoreAspectsForJoining; } set { bIgnoreAspectsForJoining = value; } }
    public RefTree XTree { get { return xTree; } set { xTree = value; } }
    public RefTree YTree { get { return yTree; } set { yTree = value; } }
    /// <summary>
    /// Keys are aspect reference strings gathered by ConsolidateRowAspects when it is called from
    /// GetAppraisalDataSet. ReadBluePrint hands the same table to the blueprint.
    /// </summary>
    public Hashtable UsedAspects { get { return usedAspects; } }
    public AlfaInstance MapInstance { get { return mapInst; } set { mapInst = value; } }
    public bool IsBluePrint { get { return isBluePrint; } }
    /// <summary>
    /// Static table shared by every map. It caches GetAspect results, including markers for
    /// references that are known not to be aspects.
    /// </summary>
    public static System.Collections.Hashtable AspectHash { get { return aspectHash; } }

    /// <summary>
    /// Returns all aspects (without short name) used within the business supports
    /// </summary>
    /// <returns></returns>
    public ITMapAspectNameArray GetUsedAspects()
    {
      // Each key was recorded by ConsolidateRowAspects from a row before any joining took place,
      // so it holds a single reference string and can be parsed back into one AlfaReference.
      System.Collections.IDictionaryEnumerator it = usedAspects.GetEnumerator();
      ITMapAspectNameArray aspects = new ITMapAspectNameArray();
      while (it.MoveNext())
      {
        string sRef = (string)it.Key;
        // GetAspect returns null when the class has no table or no ShortName, or when no row with
        // a short name exists. Such references are left out of the result.
        ITMapAspectName aspect = GetAspect(cntx, new AlfaReference(sRef));
        if (aspect != null)
        {
          aspects.Add(aspect);
        }
      }
      aspects.Sort();
      return aspects;
    }

    public ITBluePrint BluePrint { get { return bluePrint; } }

    protected void Init()
    {
      // The axis classes are reset to the ITMapDef defaults. Because field initializers run before
      // the constructor body, this overrides the "Process" and "Organization" initial values until
      // ReadSettings or CopySettings changes them.
      xClass = ITMapDef.XClass;
      yClass = ITMapDef.YClass;
      iICT = cntx.GetClassId("ICTObject");
      iICTVirtual = cntx.GetClassId("ICTObjectVirtual");
      iApp = cntx.GetClassId("Application");
      iSBB = cntx.GetClassId("SystemBuildingBlock");
      iSBS = cntx.GetClassId("StrategicBusinessSupport");
      iTBS = cntx.GetClassId("TacticalBusinessSupport");
      iOBS = cntx.GetClassId("BusinessSupport");
      iSolBS = cntx.GetClassId("SolutionBusinessSupport");
      iOrga = cntx.GetClassId("OrgaUnit");
      iProduct = cntx.GetClassId("MarketProduct");
      iProcess = cntx.GetClassId("BusinessProcess");
      iDomain = cntx.GetClassId("Domain");
    }

    public AlfaClassEntry GetXClassEntry()
    {
      // Only "Process" selects BusinessProcess. Any other X class, including an empty one,
      // resolves to the Domain entry.
      if (xClass == "Process")
        return mapDef.GetClassEntry("BusinessProcess");
      return mapDef.GetClassEntry("Domain");
    }

    public AlfaClassEntry GetYClassEntry()
    {
      // Only "Organization" selects OrgaUnit. Any other Y class resolves to the MarketProduct
      // entry.
      if (yClass == "Organization")
        return mapDef.GetClassEntry("OrgaUnit");
      return mapDef.GetClassEntry("MarketProduct");
    }

    /// <summary>
    /// Constructor for generating map types: strategy map, master plan map and solution map
    /// </summary>
    /// <param name="aCntx"></param>
    /// <param name="aMapRef"></param>
    /// <returns></returns>
    public static ITMap CreateITMap(IAlfaContext aCntx, AlfaReference aMapRef)
    {
      // Picks the map subtype from the class name of the stored map. Strategy and master plan maps
      // also receive the reference held in their ITStrategy or ITMasterPlan relation. Any other
      // class name returns null, so callers must check the result.
      string className = aCntx.GetClassName(aMapRef);
      ITMap map = null;
      switch (className)
      {
        case "ITStrategyMap":
          AlfaReference strategyRef = aCntx.GetRefValue(aMapRef, "ITStrategy");
          map = new ITStrategyMap(aCntx, aMapRef, strategyRef);
          break;
        case "ITMasterPlanMap":
          AlfaReference masterPlanRef = aCntx.GetRefValue(aMapRef, "ITMasterPlan");
          map = new ITMasterMap(aCntx, aMapRef, masterPlanRef);
          break;
        case "ITSolutionMap":
          map = new ITSolutionMap(aCntx, aMapRef);
          break;
      }
      return map;
    }

    /// <summary>
    /// In only one child is shared by two or more predecessors. The child can be interpreted as a simplification of the predecessors.
    /// On the left side of this legend, the simplified map is visualized. Values from this map can be rearranged by
    /// hiding rows or columns using the setting "Hidden Objects" available in Map View Settings.
    /// Right side of the legend shows the same original map. Here for example, crm application is highlighted in total marker in order to 
    /// show that the information for it is the same as shown for the crm application on the left side of this legend.
    /// </summary>
    public void ReadBluePrint()
    {
      // bluePrint is cleared first, so it stays null whenever no blueprint reference is set or the
      // notepad is shown. bShowNotepad starts as true, so a blueprint is read only after the
      // settings switch the notepad off.
      bluePrint = null;
      if (bluePrintRef.IsEmpty) return;
      if (ShowNotepad) return;

      // The blueprint is read over the same date range as the map and shares this map's
      // usedAspects table.
      bluePrint = new ITBluePrint(this, bluePrintRef);
      bluePrint.Read(startDate, endDate, usedAspects);
    }

    /// <summary>
    /// Returns the offset for grids when there is an empty li
    /// </summary>
    public int BluePrintOffset
    {
      get
      {
        // The offset is the number of Y objects in the blueprint, so three blueprint header
        // objects shift the grid by three. It is zero when there is no blueprint, no X objects, or
        // the blueprint has no states.
        if (bluePrint == null)
          return 0;
        if (AlfaDataSet.IsNullOrEmpty(XObjects)) return 0;
        if (AlfaDataSet.IsNullOrEmpty(bluePrint.States)) return 0;
        return bluePrint.YObjects.Count;
      }
    }
    public AlfaReference MapRef { get { return mapRef; } }
    public ITMapDef MapDef { get { return mapDef; } }
    public string ElementClass { get { return elementClass; } set { elementClass = value; } }
    public AlfaDataSet Objects { get { return dsObjects; } }
    public AlfaDataSet XObjects { get { return dsXObjects; } }
    public AlfaDataSet YObjects { get { return dsYObjects; } }
    public AlfaDataSet States { get { return dsStates; } }
    public string XClass { get { return xClass; } set { xClass = value; } }
    public string YClass { get { return yClass; } set { yClass = value; } }
    /// <summary>
    /// An empty reference means the map was built without a stored map. AddXObject and the similar
    /// methods write relations on this reference.
    /// </summary>
    protected AlfaReference mapRef = AlfaReference.Empty;
    protected string elementClass = "";
    protected string xClass = "Process";
    protected string yClass = "Organization";
    protected string releaseStatus = "";
    /// <summary>
    /// DateTime.MinValue means no bound. The SQL readers and SetDateFilter add a date condition
    /// only for a bound that differs from MinValue.
    /// </summary>
    protected DateTime startDate = DateTime.MinValue;
    protected DateTime endDate = DateTime.MinValue;
    protected string relevance = "";
    protected string timeStep = "Yearly";
    protected string orientation = "";
    protected string axis = "XY";
    protected AlfaRefArray aspects = new AlfaRefArray();
    protected string arrangement = "";
    protected AlfaReference strategyRef = AlfaReference.Empty;
    protected AlfaReference masterPlanRef = AlfaReference.Empty;
    /// <summary>
    /// These defaults hold only until ReadSettings, which overwrites each of them from the stored
    /// boolean values.
    /// </summary>
    protected bool bJoinItems = true;
    protected bool bShowBaseItemOnly = true;
    protected bool bShowNotepad = true;
    protected bool bUseColorMap = true;

    public DateTime StartDate { get { return startDate; } set { startDate = value; } }
    public DateTime EndDate { get { return endDate; } set { endDate = value; } }
    public string Relevance { get { return relevance; } set { relevance = value; } }
    public string TimeStep { get { return timeStep; } set { timeStep = value; } }
    public string Orientation { get { return orientation; } set { orientation = value; } }
    public string Axis { get { return axis; } set { axis = value; } }
    public AlfaRefArray Aspects { get { return aspects; } set { aspects = value; } }
    public string Arrangement { get { return arrangement; } set { arrangement = value; } }
    public bool ReadLifeCycle { get { return bReadLifeCycle; } set { bReadLifeCycle = value; } }
    public bool ShowOperationalBusinessSuport { get { return bShowOBS; } set { bShowOBS = value; } }
    public bool ShowServices { get { return bShowServices; } set { bShowServices = value; } }
    public bool ShowTimeInfo { get { return bShowTimeInfo; } set { bShowTimeInfo = value; } }
    public AlfaReference StrategyRef { get { return strategyRef; } set { strategyRef = value; } }
    public AlfaReference MasterPlanRef { get { return masterPlanRef; } set { masterPlanRef = value; } }
    public string ReleaseStatus { get { return releaseStatus; } set { releaseStatus = value; } }
    public int XLevel { get { return xLevel; } set { xLevel = value; } }
    public int YLevel { get { return yLevel; } set { yLevel = value; } }
    public bool AggregateStates { get { return bAggregateStates; } set { bAggregateStates = value; } }
    public bool ICTConsolidation { get { return bICTConsolidation; } set { bICTConsolidation = value; } }
    public bool AppConsolidation { get { return bAppConsolidation; } set { bAppConsolidation = value; } }
    public bool CondensedLayout { get { return bCondensedLayout; } set { bCondensedLayout = value; } }
    public bool JoinItems { get { return bJoinItems; } set { bJoinItems = value; } }
    public bool HideMissmatchedAspects { get { return bHideAspects; } set { bHideAspects = value; } }
    public bool IgnoreAspects { get { return bIgnoreAspects; } set { bIgnoreAspects = value; } }
    public bool ShowBaseItemOnly { get { return bShowBaseItemOnly; } set { bShowBaseItemOnly = value; } }
    public bool ShowNotepad { get { return bShowNotepad; } set { bShowNotepad = value; } }
    public bool UseColorMap { get { return bUseColorMap; } set { bUseColorMap = value; } }
    public bool ShowTacticalBusinessSupport { get { return bShowTBS; } set { bShowTBS = value; } }
    public bool ShowRetiredBS { get { return bShowRetiredBS; } set { bShowRetiredBS = value; } }
    public bool ShowBusinessAppraisal { get { return bShowBAppraisal; } set { bShowBAppraisal = value; } }
    public bool ShowAttributes { get { return bShowAttributes; } set { bShowAttributes = value; } }
    public AlfaReference BluePrintRef { get { return bluePrintRef; } set { bluePrintRef = value; } }
    public AlfaReference ModelFilterRef { get { return modelFilerRef; } set { modelFilerRef = value; } }

    /// <summary>
    /// This function is called immediately after the map has been read to save the settings with the map
    /// This way the map settings will be used if it is opened in the map page.
    /// </summary>
    /// <param name="aCntxRef"></param>
    /// <param name="aView"></param>
    public void ReadSettings(AlfaReference aCntxRef, IAlfaView aView = null)
    {
      // The local cntx holds the settings instance and hides the context field, so every lookup
      // goes through this.cntx. If the instance cannot be found, the method returns and every
      // current setting is kept.
      AlfaInstance cntx = (AlfaInstance)this.cntx.GetInstance(aCntxRef);
      if (cntx == null) return;
      strategyRef = this.cntx.GetRefValue(cntx, "ITStrategy");
      masterPlanRef = this.cntx.GetRefValue(cntx, "ITMasterPlan");
      releaseStatus = this.cntx.GetStrValue(cntx, "ReleaseStatus", false);

      // Context values of the view win over stored settings, but only for XClass, YClass,
      // Aggregate, XLevel and YLevel. Every other setting always comes from the settings instance.
      if (aView != null && aView.ContainsCntxValue("XClass"))
        xClass = aView.GetCntxStrValue("XClass");
      else
        xClass = this.cntx.GetStrValue(cntx, "XClass");
      // An empty class name falls back to the static ITMapDef default, so xClass is never left
      // empty.
      if (xClass == "")
        xClass = ITMapDef.XClass;

      if (aView != null && aView.ContainsCntxValue("YClass"))
        yClass = aView.GetCntxStrValue("YClass");
      else
        yClass = this.cntx.GetStrValue(cntx, "YClass");
      if (yClass == "")
        yClass = ITMapDef.YClass;

      arrangement = this.cntx.GetStrValue(cntx, "Arrangement");
      aspects = this.cntx.GetRefArrayValue(cntx, "Aspects");
      startDate = this.cntx.GetDateTimeValue(cntx, "StartDate");
      endDate = this.cntx.GetDateTimeValue(cntx, "EndDate");
      relevance = this.cntx.GetStrValue(cntx, "Relevance", false);
      // When relevance is inactive in the map definition, relevance is cleared, and the SQL
      // readers then add no relevance condition.
      if (!mapDef.Relevance.IsActive)
        relevance = "";
      // The stored names differ from the field names: "ShowInventory" sets bShowOBS and
      // "ShowMasterPlan" sets bShowTBS.
      bShowOBS = this.cntx.GetBoolValue(cntx, "ShowInventory");
      bShowTimeInfo = this.cntx.GetBoolValue(cntx, "ShowTimeInfo");
      bShowServices = this.cntx.GetBoolValue(cntx, "ShowServices");
      bShowTBS = this.cntx.GetBoolValue(cntx, "ShowMasterPlan");
      bShowRetiredBS = this.cntx.GetBoolValue(cntx, "ShowRetiredBS");
      bShowBAppraisal = this.cntx.GetBoolValue(cntx, "ShowBusinessAppraisal");
      bShowAttributes = this.cntx.GetBoolValue(cntx, "ShowAttributes");
      if (aView != null && aView.ContainsCntxValue("Aggregate"))
        bAggregateStates = aView.GetCntxBoolValue("Aggregate");
      else
        bAggregateStates = this.cntx.GetBoolValue(cntx, "Aggregate");
      int iLevel;
      string sLevel = "";
      if (aView != null && aView.ContainsCntxValue("XLevel"))
        sLevel = aView.GetCntxStrValue("XLevel");
      else
        sLevel = this.cntx.GetStrValue(cntx, "XLevel");
      // A value that does not parse, such as an empty string, leaves xLevel unchanged. The text
      // "2" sets the level to 2, and "-1" sets it to -1.
      if (Int32.TryParse(sLevel, out iLevel))
        xLevel = iLevel;
      if (aView != null && aView.ContainsCntxValue("YLevel"))
        sLevel = aView.GetCntxStrValue("YLevel");
      else
        sLevel = this.cntx.GetStrValue(cntx, "YLevel");
      if (Int32.TryParse(sLevel, out iLevel))
        yLevel = iLevel;
      timeStep = this.cntx.GetStrValue(cntx, "TimeStep");
      orientation = this.cntx.GetStrValue(cntx, "Orientation", false);
      // A missing orientation becomes "Process" and is written back into the settings instance, so
      // later reads find a stored value.
      if (orientation == "")
      {
        orientation = "Process";
        cntx.PutValue("Orientation", orientation);
      }
      axis = this.cntx.GetStrValue(cntx, "Axis");
      // The axis layout falls back to "XY" in the same way, and the default is also written back.
      if (axis == "")
      {
        axis = "XY";
        cntx.PutValue("Axis", axis);
      }
      bICTConsolidation = this.cntx.GetBoolValue(cntx, "ICTConsolidation");
      bAppConsolidation = this.cntx.GetBoolValue(cntx, "AppConsolidation");
      bCondensedLayout = this.cntx.GetBoolValue(cntx, "CondensedLayout");
      bJoinItems = this.cntx.GetBoolValue(cntx, "JoinItems");
      bShowBaseItemOnly = this.cntx.GetBoolValue(cntx, "ShowBaseItemOnly");
      bShowNotepad = this.cntx.GetBoolValue(cntx, "ShowNotepad");
      bUseColorMap = this.cntx.GetBoolValue(cntx, "UseColorMap");
      bHideAspects = this.cntx.GetBoolValue(cntx, "HideMissmatchedAspects");
      bluePrintRef = this.cntx.GetRefValue(cntx, "BluePrint");
      modelFilerRef = this.cntx.GetRefValue(cntx, "ModelFilter");
      bIgnoreAspectsForJoining = this.cntx.GetBoolValue(cntx, "IgnoreAspectsForJoining");
    }

    public void CopySettings(ITMap aMap)
    {
      // Copies the map settings from another map field by field. The aspects are put into this
      // map's own array through Set rather than by sharing the array. The blueprint object itself
      // is assigned, so both maps refer to the same ITBluePrint.
      strategyRef = aMap.strategyRef;
      masterPlanRef = aMap.masterPlanRef;
      releaseStatus = aMap.releaseStatus;
      xClass = aMap.xClass;
      yClass = aMap.yClass;
      arrangement = aMap.arrangement;
      aspects.Set(aMap.aspects);
      startDate = aMap.startDate;
      endDate = aMap.endDate;
      relevance = aMap.relevance;
      bShowOBS = aMap.bShowOBS;
      bShowTimeInfo = aMap.bShowTimeInfo;
      bShowServices = aMap.bShowServices;
      bAggregateStates = aMap.bAggregateStates;
      bShowTBS = aMap.bShowTBS;
      bShowRetiredBS = aMap.bShowRetiredBS;
      bShowBAppraisal = aMap.bShowBAppraisal;
      xLevel = aMap.xLevel;
      yLevel = aMap.yLevel;
      timeStep = aMap.timeStep;
      orientation = aMap.orientation;
      bICTConsolidation = aMap.bICTConsolidation;
      bAppConsolidation = aMap.bAppConsolidation;
      bCondensedLayout = aMap.bCondensedLayout;
      bJoinItems = aMap.bJoinItems;
      bShowBaseItemOnly = aMap.bShowBaseItemOnly;
      bShowNotepad = aMap.bShowNotepad;
      bUseColorMap = aMap.bUseColorMap;
      bHideAspects = aMap.bHideAspects;
      bluePrint = aMap.bluePrint;
      modelFilerRef = aMap.modelFilerRef;
      bIgnoreAspectsForJoining = aMap.bIgnoreAspectsForJoining;
    }

    /// <summary>
    /// After Read these arrays hold the header references in the same order as the rows of XObjects
    /// and YObjects. The x and y cell indexes used by CreateNewState, MoveState and CopyState refer
    /// to positions in them.
    /// </summary>
    protected AlfaRefArray xRefs = new AlfaRefArray();
    protected AlfaRefArray yRefs = new AlfaRefArray();
    /// <summary>
    /// Filled by InitializeFromMapView. Read subtracts the hidden X and Y references from the axes,
    /// and SetMapViewObjectFilter uses hiddenObjects.
    /// </summary>
    protected AlfaRefArray hiddenXRefs = new AlfaRefArray();
    protected AlfaRefArray hiddenYRefs = new AlfaRefArray();
    protected AlfaRefArray hiddenObjects = new AlfaRefArray();
    protected AlfaReference bluePrintRef = AlfaReference.Empty;
    protected Hashtable usedAspects = new Hashtable();
    protected AlfaReference modelFilerRef = AlfaReference.Empty;

    /// <summary>
    /// Reads the map view specifc map change (modifications) settings form the server and adds theese as filters
    /// </summary>
    /// <param name="aMapView"></param>
    public void InitializeFromMapView(AlfaReference aMapView)
    {
      // Must run before Read for hidden header objects to affect the axes. If the view cannot be
      // found, the hidden arrays from earlier calls are kept.
      AlfaInstance mapView = (AlfaInstance)cntx.GetInstance(aMapView);
      if (mapView == null)
        return;

      hiddenXRefs = new AlfaRefArray();
      // The relation is chosen by axis class: "Process" uses HiddenXObjects1 and any other class
      // uses HiddenXObjects2. The Y side likewise uses "Organization" to pick HiddenYObjects1.
      if (xClass == "Process")
        hiddenXRefs = cntx.GetRefArrayValue(mapView, "HiddenXObjects1");
      else
        hiddenXRefs = cntx.GetRefArrayValue(mapView, "HiddenXObjects2");
      // Duplicate and empty references are removed, so the set differences in Read work on clean
      // lists.
      hiddenXRefs.RemoveDuplications();
      hiddenXRefs.RemoveEmpty();

      if (yClass == "Organization")
        hiddenYRefs = cntx.GetRefArrayValue(mapView, "HiddenYObjects1");
      else
        hiddenYRefs = cntx.GetRefArrayValue(mapView, "HiddenYObjects2");
      hiddenYRefs.RemoveDuplications();
      hiddenYRefs.RemoveEmpty();

      // Hidden state objects do not change the axes. They take effect only when
      // SetMapViewObjectFilter is called after Read.
      hiddenObjects = cntx.GetRefArrayValue(mapView, "HiddenObjects");
      hiddenObjects.RemoveDuplications();
      hiddenObjects.RemoveEmpty();
    }

    /// <summary>
    /// Reads the current map from the server, including the header objects, operational aspects and object properties.
    /// The dataset if the final step before the map is can be displayd.
    /// </summary>
    public void Read()
    {
      // All results are reset before anything can throw, so a failed Read leaves null datasets
      // instead of stale ones.
      dsStates = null;
      dsXObjects = null;
      dsYObjects = null;
      dsObjects = null;
      xRefs.Clear();
      yRefs.Clear();

      if (mapInst == null) 
        throw new AlfaSolutionException(SolTr.Translate("The master plan map cannot be found."));

      // The model filter is read again on each Read whenever a filter reference is set, so changes
      // to the filter show up on refresh.
      if (!modelFilerRef.IsEmpty)
      {
        mapFilter = new ITMapFilter(cntx, modelFilerRef);
        mapFilter.Read();
      }

      // "XObjects1" is read first and replaced by "XObjects2" only for the Domain class. Hidden
      // references and filter references are then taken out.
      AlfaRefArray axisRefs = cntx.GetRefArrayValue(mapInst, "XObjects1");
      if (xClass == "Domain")
        axisRefs = cntx.GetRefArrayValue(mapInst, "XObjects2");
      if (hiddenXRefs.Count != 0)
        axisRefs = axisRefs.Difference(hiddenXRefs);
      if (mapFilter != null)
        axisRefs = axisRefs.Difference(mapFilter.HiddenRefs);

      AlfaClassEntry xClassEntry = GetXClassEntry();
      if (xClassEntry == null)
        throw new AlfaSolutionException(SolTr.Translate("Cannot find the class entry for X-Objects."));

      // Expands or folds the stored header objects to the configured level before their properties
      // are read.
      this.xRefs = GetLevelReferences(axisRefs, xLevel);

      AlfaStrArray xShowProps = new AlfaStrArray(xClassEntry.ShowProps, ',');
      AlfaStrArray xSortProps = new AlfaStrArray(xClassEntry.SortProps, ',');
      // Only the class of the first header reference is checked for Stereotype and Icon, so these
      // columns are added for all header rows or for none.
      if (this.xRefs.Count > 0)
      {
        AlfaClass axisClass = cntx.FindClassById(this.xRefs[0].ClassId);
        if (axisClass != null)
        {
          if (axisClass.HasProperty("Stereotype"))
            xShowProps.Adjoin("Stereotype");
          if (axisClass.HasProperty("Icon"))
            xShowProps.Adjoin("Icon");
        }
      }
      // Temporary maps are always sorted by the class sort properties. Stored maps whose axis is
      // moveable keep the stored relation order, because an empty sort string is passed; otherwise
      // the rows are sorted.
      if (mapInst.IsTemp)
        dsXObjects = CommonUtil.GetDataSetEx(cntx, this.xRefs, xShowProps.ToCommaString(), xSortProps.ToCommaString());
      else if (IsXObjectMoveable())
        dsXObjects = CommonUtil.GetDataSetEx(cntx, this.xRefs, xShowProps.ToCommaString(), "");
      else
        dsXObjects = CommonUtil.GetDataSetEx(cntx, this.xRefs, xShowProps.ToCommaString(), xSortProps.ToCommaString());

      // The X class-entry variable is reused for the Y axis. "Product" selects YObjects2 with
      // MarketProduct; any other Y class selects YObjects1 with OrgaUnit.
      xClassEntry = null;
      if (yClass == "Product")
      {
        axisRefs = cntx.GetRefArrayValue(mapInst, "YObjects2");
        xClassEntry = mapDef.GetClassEntry("MarketProduct");
      }
      else
      {
        axisRefs = cntx.GetRefArrayValue(mapInst, "YObjects1");
        xClassEntry = mapDef.GetClassEntry("OrgaUnit");
      }
      if (hiddenYRefs.Count != 0)
        axisRefs = axisRefs.Difference(hiddenYRefs);
      if (mapFilter != null)
        axisRefs = axisRefs.Difference(mapFilter.HiddenRefs);

      if (xClassEntry == null)
        throw new AlfaSolutionException(SolTr.Translate("Cannot find the class entry for Y-Objects."));

      yRefs = GetLevelReferences(axisRefs, yLevel);
      xShowProps = new AlfaStrArray(xClassEntry.ShowProps, ',');
      xSortProps = new AlfaStrArray(xClassEntry.SortProps, ',');
      if (yRefs.Count > 0)
      {
        AlfaClass axisClass = cntx.FindClassById(yRefs[0].ClassId);
        if (axisClass != null)
        {
          if (axisClass.HasProperty("Stereotype"))
            xShowProps.Adjoin("Stereotype");
          if (axisClass.HasProperty("Icon"))
            xShowProps.Adjoin("Icon");
        }
      }
      if (mapInst.IsTemp)
        dsYObjects = CommonUtil.GetDataSetEx(cntx, yRefs, xShowProps.ToCommaString(), xSortProps.ToCommaString());
      else if (IsYObjectMoveable())
        dsYObjects = CommonUtil.GetDataSetEx(cntx, yRefs, xShowProps.ToCommaString(), "");
      else
        dsYObjects = CommonUtil.GetDataSetEx(cntx, yRefs, xShowProps.ToCommaString(), xSortProps.ToCommaString());

      // Both trees are built over the header references with the BelongsTo relation.
      // AggregateDataSet later uses them to lift state rows onto parent headers.
      xTree = new RefTree(cntx.ModelSource, this.xRefs, "BelongsTo");
      yTree = new RefTree(cntx.ModelSource, yRefs, "BelongsTo");
      
      if(bAggregateStates)
      {
        xTree.Execute(-1); // Fully evaluate the reftree so we know where to place the objects. The initial columns or rows might not be the correct parents
        yTree.Execute(-1);
      }

      // The header object structure can have been aggregated by the refTree.Execute
      if (dsXObjects != null)
        xRefs = dsXObjects.GetRowsReferences();
      // The reference arrays are rebuilt from the dataset rows, so the cell indexes match the
      // order of the XObjects and YObjects rows that the UI displays.
      if (YObjects != null)
        yRefs = YObjects.GetRowsReferences();
      // The method returns only when both axes are empty. If only one is empty, the SQL readers
      // add no IN condition for that axis, so the axis is not restricted at all.
      if (xRefs.Count == 0 && yRefs.Count == 0) return;

      dsStates = GetStatesDataSet(xRefs, yRefs);

      // Clearing both aspect columns makes supports that differ only by aspect look the same in
      // later processing.
      if (dsStates != null && bIgnoreAspects)
      {
        dsStates.ClearColums("AspectRef,Aspect");
      } 

      // Variant applications are folded into their base application first. The ICT consolidation
      // then maps Application rows to their ICT object, so a variant row ends up on the ICT object
      // of its base application.
      if (dsStates != null && bAppConsolidation)
      {
        AggregateStatesToApplications(dsStates);
      }

      if (dsStates != null && bICTConsolidation)
      {
        AggregateStatesToICTObjects(dsStates);
      }

      // The object list is built from the final, consolidated states, so it shows base
      // applications or ICT objects when consolidation is on.
      dsObjects = GetObjectsDataSet(cntx, dsStates);
    }

    public static AlfaDataSet GetObjectsDataSet(IAlfaContext aCntx, AlfaDataSet aSourceDS)
    {
      // The columns are added before the empty check, so callers always get the same schema, even
      // when no states exist.
      AlfaDataSet ds = aCntx.CreateDataSet();
      ds.AddColumn("ObjectName", AlfaValueType.String, true);
      ds.AddColumn("ObjectShortName", AlfaValueType.String, true);
      ds.AddColumn("ObjectIcon", AlfaValueType.String);

      if (AlfaDataSet.IsNullOrEmpty(aSourceDS))
        return ds;

      // One row is made per distinct Object reference, and its name, short name and icon come from
      // the first state row that uses it. For example, five state rows over two objects give two
      // rows.
      System.Collections.Hashtable hashObjects = new System.Collections.Hashtable();
      for (int i = 0; i < aSourceDS.Count; i++)
      {
        AlfaReference objRef = aSourceDS.GetReference(i, "Object");
        if (!hashObjects.ContainsKey(objRef))
        {
          hashObjects[objRef] = objRef;
          ds.AddEmptyRow();
          int row = ds.Count - 1;
          ds[row].Reference = objRef;
          ds.GetValue(row, "ObjectName").Set(aSourceDS.GetValue(i, "ObjectName"));
          ds.GetValue(row, "ObjectShortName").Set(aSourceDS.GetValue(i, "ObjectShortName"));
          ds.GetValue(row, "ObjectIcon").Set(aSourceDS.GetValue(i, "ObjectIcon"));
        }
      }
      ds.Sort();
      return ds;
    }

    /// <summary>
    /// Removes dataset rows that are referring to objects specified in the hiddenObjects array
    /// </summary>
    public void SetMapViewObjectFilter()
    {
      if (AlfaDataSet.IsNullOrEmpty(dsStates))
        return;

      // The loop runs backwards, so RemoveAt does not shift rows that have not been visited yet.
      // The same pattern is used by every in-place filter below.
      for (int i = dsStates.Count - 1; i >= 0; i--)
      {
        AlfaReference refObj = dsStates.GetReference(i, "Object");
        if (hiddenObjects.IndexOf(refObj) != -1)
          dsStates.Rows.RemoveAt(i);
      }
    }

    public virtual AlfaDataSet GetStatesDataSet(AlfaRefArray xRefs, AlfaRefArray yRefs)
    {
      // Returns null in this class. Read then skips the aspect and consolidation steps, and
      // GetObjectsDataSet returns its empty schema.
      return null;
    }

    private static string SqlText(string aValue)
    {
      // Doubles single quotes so the value can be embedded in an N'...' literal; O'Brien becomes
      // O''Brien. A null value gives an empty string.
      if (aValue == null)
        return "";
      return aValue.Replace("'", "''");
    }

    public static string GetColumnWithTranslationSQL(IAlfaContext aCntx, string aColName, string anAlias, string className, string propName)
    {
      // Builds a select fragment. It is "col alias" in the plain case. When the model data is
      // translated and the class and property are translatable, a second column is added with the
      // data culture as a suffix, such as "OBJ.NAME ObjectName, OBJ.NAME_c ObjectName_c" for
      // culture c. Any metadata exception is logged at debug level and gives the plain form.
      bool bSqlTranslation = false;
      try
      {
        if (aCntx.ModelSource.IsDataTranslated)
        {
          AlfaClass cls = aCntx.ModelSource.FindClassByName(className);
          if (cls != null && cls.EnableInstanceTranslation)
          {
            AlfaProperty prop = cls.GlobalProperties.Find(propName);
            if (prop != null)
              bSqlTranslation = prop.IsTranslatable;
          }
        }
      }
      catch (Exception ex)
      {
        LogHelper.WriteDebug(LogSubjects.Debug, ex.Message, ex);
        bSqlTranslation = false;
      }
      if (bSqlTranslation)
        return string.Format("{0} {1}, {0}_{2} {1}_{2}", aColName, anAlias, aCntx.ModelSource.DataCulture);
      else
        return aColName + " " + anAlias;
    }

    public static void CreateTranslatedValue(IAlfaContext aCntx, AlfaDataSet ds, string aBaseCol)
    {
      // Works with GetColumnWithTranslationSQL: the suffixed column selected there is passed to
      // the dataset together with its base column. Nothing happens when the model data is not
      // translated.
      if (!aCntx.ModelSource.IsDataTranslated)
        return;
      string sNewCol = aBaseCol + "_" + aCntx.ModelSource.DataCulture;
      ds.CreateTranslatedValue(aBaseCol, sNewCol);

    }
    public virtual AlfaDataSet GetStrategicBusinessSupportDataSet(AlfaRefArray xRefs, AlfaRefArray yRefs, AlfaReference aStrategyRef)
    {
      // Runs one query for each provider class listed in mapDef.SBSProviders, joining the support
      // table to that provider's table on OBJECT, and appends the results. Provider classes that
      // cannot be found are skipped.
      AlfaClass bsClass = cntx.FindClassByName("StrategicBusinessSupport");
      AlfaStrArray providerList = mapDef.SBSProviders;
      AlfaDataSet bs = null;

      for (int i = 0; i < providerList.Count; i++)
      {
        AlfaClass c = cntx.FindClassByName(providerList[i]);
        if (c == null)
          continue;


        // Physical column names are resolved through DBFieldName. The support's ObjectState field
        // is returned as BSState so that it does not clash with the provider object's own
        // OBJECTSTATE.
        string strCmd = "SELECT BS.REFSTR BSREF, BS.{0} Object, BS.{1} XObject, BS.{2} YObject, BS.{3} Status, BS.{4} BSState, BS.{5} StartDate, BS.{6} EndDate";
        strCmd = string.Format(strCmd, bsClass.DBFieldName("Object"), bsClass.DBFieldName("XObject"), bsClass.DBFieldName("YObject"), bsClass.DBFieldName("Status"), bsClass.DBFieldName("ObjectState"),
          bsClass.DBFieldName("StartDate"), bsClass.DBFieldName("EndDate"));
        // The left join on RELATIONS returns one row per aspect of a support, or one row with an
        // empty AspectRef. ConsolidateRowAspects later folds these into one row.
        strCmd += ", RELATIONS.TOREF AspectRef";
        strCmd += ", " + GetColumnWithTranslationSQL(cntx, "OBJ.NAME", "ObjectName", providerList[i], "Name") + ", OBJ.SHORTNAME ObjectShortName, OBJ.OBJECTSTATE ObjectState";
        // Missing stereotype and icon columns are selected as empty literals, so the results of
        // all providers share one column layout before AddDataSet.
        if (c.HasStereotypes)
          strCmd += ", OBJ.STEREOTYPE ObjectStereotype";
        else
          strCmd += ", '' AS ObjectStereotype";
        if (c.HasProperty("Icon"))
          strCmd += ", OBJ.ICON ObjectIcon";
        else
          strCmd += ", '' AS ObjectIcon";

        strCmd += "\r\n" + string.Format("FROM {0} BS", bsClass.DBTableName) + "\r\n";
        strCmd += string.Format("INNER JOIN {0} OBJ ON BS.OBJECT = OBJ.REFSTR", c.DBTableName) + "\r\n";
        strCmd += "LEFT JOIN RELATIONS ON BS.REFSTR = RELATIONS.FROMREF AND RELATIONS.PROPERTY = N'Aspects'\r\n";
        // Restricts to the given strategy. The IN conditions are added only for non-empty arrays,
        // so an empty axis array means that axis is not restricted.
        strCmd += string.Format("WHERE BS.{0} = '{1}'", bsClass.DBFieldName("ITStrategy"), aStrategyRef);
        if (xRefs.Count > 0)
          strCmd += " AND BS.XOBJECT IN " + xRefs.ToString_NativeSql();
        if (yRefs.Count > 0)
          strCmd += " AND BS.YOBJECT IN " + yRefs.ToString_NativeSql();
        if (releaseStatus != "")
          strCmd += " AND BS.STATUS = N'" + SqlText(releaseStatus) + "'";
        // Relevance is compared as text with >=, the same ordering SetRelevanceFilter uses in
        // memory. Unlike the tactical and operational readers, this query adds no retired-state or
        // date condition.
        if (relevance != "")
          strCmd += " AND BS.RELEVANCE >= N'" + SqlText(relevance) + "' ";
        strCmd += "\r\nORDER BY BS.REFSTR, ObjectName, AspectRef";

        AlfaDataSet ds = cntx.ModelSource.GetDataSetSql(strCmd);
        // The support reference becomes the row identity, and the BSREF helper column is then
        // dropped.
        ds.SetRowReferenceFromColumn("BSREF");
        ds.RemoveColumn("BSREF");
        CreateTranslatedValue(cntx, ds, "ObjectName");
        ds.AddColumn("VariantOf", AlfaValueType.Reference, false);
        // BSState is blanked for all strategic rows, so the object state read from the support is
        // not shown for them.
        ds.SetColumnValue("BSSTate", "");
        ConsolidateRowAspects(cntx, ds, null);
        // The first provider's result becomes the accumulator, and later ones are appended. Enum
        // and stereotype translation then runs once on the combined set.
        if (bs == null)
          bs = ds;
        else
          bs.AddDataSet(ds);
      }

      bs.TranslateEnumValues("Status,BSState");
      bs.TranslateStereotype(cntx.ModelSource, "Object", "ObjectStereotype");
      return bs;
    }

    public virtual AlfaDataSet GetTacticalBusinessSupportDataSet(AlfaRefArray xRefs, AlfaRefArray yRefs, AlfaReference aMasterPlanRef)
    {
      // Same shape as the strategic reader, with three differences: the application version is
      // selected, VariantOf is read for Application providers, and rows are restricted by retired
      // state and date overlap.
      AlfaClass bsClass = cntx.FindClassByName("TacticalBusinessSupport");
      AlfaStrArray providerList = mapDef.TBSProviders;
      AlfaDataSet bs = null;

      for (int i = 0; i < providerList.Count; i++)
      {
        AlfaClass c = cntx.FindClassByName(providerList[i]);
        if (c == null)
          continue;

        string strCmd = "SELECT BS.REFSTR BSREF, BS.{0} Object, BS.{1} XObject, BS.{2} YObject, BS.{3} Status, BS.{4} BSState, BS.{5} StartDate, BS.{6} EndDate";
        strCmd = string.Format(strCmd, bsClass.DBFieldName("Object"), bsClass.DBFieldName("XObject"), bsClass.DBFieldName("YObject"), bsClass.DBFieldName("Status"), bsClass.DBFieldName("ObjectState"),
          bsClass.DBFieldName("StartDate"), bsClass.DBFieldName("EndDate"));
        strCmd += ", RELATIONS.TOREF AspectRef";
        strCmd += ", " + GetColumnWithTranslationSQL(cntx, "OBJ.NAME", "ObjectName", providerList[i], "Name") + ", OBJ.VERSION ObjectVersion, OBJ.SHORTNAME ObjectShortName, OBJ.OBJECTSTATE ObjectState";
        if (c.HasStereotypes)
          strCmd += ", OBJ.STEREOTYPE ObjectStereotype";
        else
          strCmd += ", '' AS ObjectStereotype";
        if (c.HasProperty("Icon"))
          strCmd += ", OBJ.ICON ObjectIcon";
        else
          strCmd += ", '' AS ObjectIcon";
        if (c.Name.Equals("Application"))
          strCmd += ", OBJ.VARIANTOF VariantOf";
        strCmd += "\r\n" + string.Format("FROM {0} BS", bsClass.DBTableName) + "\r\n";
        strCmd += string.Format("INNER JOIN {0} OBJ ON BS.OBJECT = OBJ.REFSTR", c.DBTableName) + "\r\n";
        strCmd += "LEFT JOIN RELATIONS ON BS.REFSTR = RELATIONS.FROMREF AND RELATIONS.PROPERTY = N'Aspects'\r\n";
        strCmd += string.Format("WHERE BS.{0} = '{1}'", bsClass.DBFieldName("ITMasterPlan"), aMasterPlanRef);
        if (xRefs.Count > 0)
          strCmd += " AND BS.XOBJECT IN " + xRefs.ToString_NativeSql();
        if (yRefs.Count > 0)
          strCmd += " AND BS.YOBJECT IN " + yRefs.ToString_NativeSql();
        if (releaseStatus != "")
          strCmd += " AND BS.STATUS = N'" + SqlText(releaseStatus) + "'";
        if (relevance != "")
          strCmd += " AND BS.RELEVANCE >= N'" + SqlText(relevance) + "' ";
        // Unless retired supports are shown, rows whose object state equals the retired state name
        // are excluded. A NULL state counts as not retired.
        if (!bShowRetiredBS)
          strCmd += " AND (BS.OBJECTSTATE IS NULL OR BS.OBJECTSTATE <> N'" + ObjectStateManager.GetRetiredStateName(cntx) + "')";

        // A support is kept when its range overlaps the map range: start on or before the map end,
        // and end on or after the map start. With a map range of 2020 to 2022, a 2019–2021 support
        // stays and a 2023–2024 support drops. A NULL date in a compared column makes the SQL test
        // unknown, so such rows drop out whenever that bound is set.
        if (endDate != DateTime.MinValue)
          strCmd += " AND BS.STARTDATE <= " + AlfaSql.GetDateSql(endDate, cntx.ModelSource.DatabaseDriver);
        if (startDate != DateTime.MinValue)
          strCmd += " AND BS.ENDDATE >= " + AlfaSql.GetDateSql(startDate, cntx.ModelSource.DatabaseDriver);

        strCmd += "\r\nORDER BY BS.REFSTR, ObjectName, AspectRef";

        AlfaDataSet ds = cntx.ModelSource.GetDataSetSql(strCmd);
        ds.SetRowReferenceFromColumn("BSREF");
        ds.RemoveColumn("BSREF");
        CreateTranslatedValue(cntx, ds, "ObjectName");
        ds.SetColumnValue("BSSTate", "");

        // The version is joined into the displayed name with " v." as separator. In short-name
        // mode, missing short names are first filled from the names.
        if (!mapDef.ShowShortNames)
          ds.JoinColumns("ObjectName,ObjectVersion", "ObjectName", " v.");
        else
        {
          ds.ReplaceUndefinedValues("ObjectShortName", "ObjectName");
          ds.JoinColumns("ObjectShortName,ObjectVersion", "ObjectShortName", " v.");
        }

        // Non-application providers get an empty VariantOf reference column so every provider
        // result has the column that AggregateStatesToApplications reads.
        if (!c.Name.Equals("Application"))
          ds.AddColumn("VariantOf", AlfaValueType.Reference, false);
        ConsolidateRowAspects(cntx, ds, null);
        if (bs == null)
          bs = ds;
        else
          bs.AddDataSet(ds);
      }

      bs.TranslateEnumValues("Status,BSState");
      bs.TranslateStereotype(cntx.ModelSource, "Object", "ObjectStereotype");
      return bs;
    }

    public virtual AlfaDataSet GetOperatingBusinessSupportDataSet(AlfaRefArray xRefs, AlfaRefArray yRefs)
    {
      // Reads supports of the BusinessSupport class with no strategy or plan restriction. Its
      // OBJECT IS NOT NULL condition is the opposite of the appraisal reader's, which reads the
      // rows without an object.
      AlfaClass bsClass = cntx.FindClassByName("BusinessSupport");
      AlfaStrArray providerList = mapDef.OBSProviders;
      AlfaDataSet bs = null;

      for (int i = 0; i < providerList.Count; i++)
      {
        AlfaClass c = cntx.FindClassByName(providerList[i]);
        if (c == null)
          continue;


        string strCmd = "SELECT BS.REFSTR BSREF, BS.{0} Object, BS.{1} XObject, BS.{2} YObject, BS.{3} Status, BS.{4} BSState, BS.{5} StartDate, BS.{6} EndDate";
        strCmd = string.Format(strCmd, bsClass.DBFieldName("Object"), bsClass.DBFieldName("XObject"), bsClass.DBFieldName("YObject"), bsClass.DBFieldName("Status"), bsClass.DBFieldName("ObjectState"),
          bsClass.DBFieldName("StartDate"), bsClass.DBFieldName("EndDate"));
        strCmd += ", RELATIONS.TOREF AspectRef";
        strCmd += ", " + GetColumnWithTranslationSQL(cntx, "OBJ.NAME", "ObjectName", providerList[i], "Name") + ", OBJ.VERSION ObjectVersion, OBJ.SHORTNAME ObjectShortName, OBJ.OBJECTSTATE ObjectState";
        if (c.HasStereotypes)
          strCmd += ", OBJ.STEREOTYPE ObjectStereotype";
        else
          strCmd += ", '' AS ObjectStereotype";
        if (c.HasProperty("Icon"))
          strCmd += ", OBJ.ICON ObjectIcon";
        else
          strCmd += ", '' AS ObjectIcon";
        if (c.Name.Equals("Application"))
          strCmd += ", OBJ.VARIANTOF VariantOf";
        strCmd += "\r\n" + string.Format("FROM {0} BS", bsClass.DBTableName) + "\r\n";
        strCmd += string.Format("INNER JOIN {0} OBJ ON BS.OBJECT= OBJ.REFSTR", c.DBTableName) + "\r\n";
        strCmd += "LEFT JOIN RELATIONS ON BS.REFSTR = RELATIONS.FROMREF AND RELATIONS.PROPERTY = N'Aspects'\r\n";
        strCmd += "WHERE BS.OBJECT IS NOT NULL";
        if (xRefs.Count > 0)
          strCmd += " AND BS.XOBJECT IN " + xRefs.ToString_NativeSql();
        if (yRefs.Count > 0)
          strCmd += " AND BS.YOBJECT IN " + yRefs.ToString_NativeSql();
        if (releaseStatus != "")
          strCmd += " AND BS.STATUS = N'" + SqlText(releaseStatus) + "'";
        if (relevance != "")
          strCmd += " AND BS.RELEVANCE >= N'" + SqlText(relevance) + "' ";
        if (!bShowRetiredBS)
          strCmd += " AND (BS.OBJECTSTATE IS NULL OR BS.OBJECTSTATE <> N'" + ObjectStateManager.GetRetiredStateName(cntx) + "')";

        if (endDate != DateTime.MinValue)
          strCmd += " AND BS.STARTDATE <= " + AlfaSql.GetDateSql(endDate, cntx.ModelSource.DatabaseDriver);
        if (startDate != DateTime.MinValue)
          strCmd += " AND BS.ENDDATE >= " + AlfaSql.GetDateSql(startDate, cntx.ModelSource.DatabaseDriver);

        strCmd += "\r\nORDER BY BS.REFSTR, ObjectName, AspectRef";

        AlfaDataSet ds = cntx.ModelSource.GetDataSetSql(strCmd);
        ds.SetRowReferenceFromColumn("BSREF");
        ds.RemoveColumn("BSREF");
        CreateTranslatedValue(cntx, ds, "ObjectName");
        if (!mapDef.ShowShortNames)
          ds.JoinColumns("ObjectName,ObjectVersion", "ObjectName", " v.");
        else
        {
          ds.ReplaceUndefinedValues("ObjectShortName", "ObjectName");
          ds.JoinColumns("ObjectShortName,ObjectVersion", "ObjectShortName", " v.");
        }

        if (!c.Name.Equals("Application"))
          ds.AddColumn("VariantOf", AlfaValueType.Reference, false);
        ConsolidateRowAspects(cntx, ds, null);
        if (bs == null)
          bs = ds;
        else
          bs.AddDataSet(ds);
      }

      bs.TranslateEnumValues("Status,BSState");
      bs.TranslateStereotype(cntx.ModelSource, "Object", "ObjectStereotype");
      return bs;
    }

    public virtual AlfaDataSet GetSolutionBusinessSupportDataSet(AlfaRefArray xRefs, AlfaRefArray yRefs, AlfaRefArray aPrjRefs, Hashtable aRetiredBaseHash)
    {
      AlfaClass bsClass = cntx.FindClassByName("SolutionBusinessSupport");
      // The provider list is fixed here instead of coming from the map definition. Rows are
      // restricted to the given projects, and there is no retired-state condition.
      AlfaStrArray providerList = new AlfaStrArray("ICTObject,ICTObjectVirtual,Application,SolutionApplication,OrgaUnit,SystemBuildingBlock", ',');
      AlfaDataSet bs = null;

      for (int i = 0; i < providerList.Count; i++)
      {
        AlfaClass c = cntx.FindClassByName(providerList[i]);
        if (c == null)
          continue;

        // BSREF will be used to find the row in the map data set
        string strCmd = "SELECT BS.REFSTR BSREF, BS.{0} Base, BS.{1} Object, BS.{2} XObject, BS.{3} YObject, BS.{4} Status, BS.{5} BSState, BS.{6} StartDate, BS.{7} EndDate";
        strCmd = string.Format(strCmd, bsClass.DBFieldName("Base"), bsClass.DBFieldName("Object"), bsClass.DBFieldName("XObject"), bsClass.DBFieldName("YObject"), bsClass.DBFieldName("Status"), bsClass.DBFieldName("ObjectState"),
          bsClass.DBFieldName("StartDate"), bsClass.DBFieldName("EndDate"));
        strCmd += ", RELATIONS.TOREF AspectRef";
        strCmd += ", " + GetColumnWithTranslationSQL(cntx, "OBJ.NAME", "ObjectName", providerList[i], "Name") + ", OBJ.VERSION ObjectVersion, OBJ.SHORTNAME ObjectShortName, OBJ.OBJECTSTATE ObjectState";
        if (c.HasStereotypes)
          strCmd += ", OBJ.STEREOTYPE ObjectStereotype";
        else
          strCmd += ", '' AS ObjectStereotype";
        if (c.HasProperty("Icon"))
          strCmd += ", OBJ.ICON ObjectIcon";
        else
          strCmd += ", '' AS ObjectIcon";
        if (c.Name.Equals("Application"))
          strCmd += ", OBJ.VARIANTOF VariantOf";
        // BSBase is selected only when a hashtable is given to collect retired bases.
        if (aRetiredBaseHash != null)
          strCmd += string.Format(", BS.{0} BSBase", bsClass.DBFieldName("Base"));
        strCmd += "\r\n" + string.Format("FROM {0} BS", bsClass.DBTableName) + "\r\n";
        strCmd += string.Format("INNER JOIN {0} OBJ ON BS.OBJECT = OBJ.REFSTR", c.DBTableName) + "\r\n";
        strCmd += "LEFT JOIN RELATIONS ON BS.REFSTR = RELATIONS.FROMREF AND RELATIONS.PROPERTY = N'Aspects'\r\n";
        strCmd += string.Format("WHERE BS.{0} IN {1} ", bsClass.DBFieldName("Project"), aPrjRefs.ToString_NativeSql());
        if (xRefs.Count > 0)
          strCmd += " AND BS.XOBJECT IN " + xRefs.ToString_NativeSql();
        if (yRefs.Count > 0)
          strCmd += " AND BS.YOBJECT IN " + yRefs.ToString_NativeSql();
        if (releaseStatus != "")
          strCmd += " AND BS.STATUS = N'" + SqlText(releaseStatus) + "'";
        if (relevance != "")
          strCmd += " AND BS.RELEVANCE >= N'" + SqlText(relevance) + "' ";
        if (endDate != DateTime.MinValue)
          strCmd += " AND BS.STARTDATE <= " + AlfaSql.GetDateSql(endDate, cntx.ModelSource.DatabaseDriver);
        if (startDate != DateTime.MinValue)
          strCmd += " AND BS.ENDDATE >= " + AlfaSql.GetDateSql(startDate, cntx.ModelSource.DatabaseDriver);

        strCmd += "\r\nORDER BY BS.REFSTR, ObjectName, AspectRef";

        AlfaDataSet ds = cntx.ModelSource.GetDataSetSql(strCmd);
        ds.SetRowReferenceFromColumn("BSREF");
        ds.RemoveColumn("BSREF");
        CreateTranslatedValue(cntx, ds, "ObjectName");

        if (!mapDef.ShowShortNames)
          ds.JoinColumns("ObjectName,ObjectVersion", "ObjectName", " v.");
        else
        {
          ds.ReplaceUndefinedValues("ObjectShortName", "ObjectName");
          ds.JoinColumns("ObjectShortName,ObjectVersion", "ObjectShortName", " v.");
        }

        if (!c.Name.Equals("Application"))
          ds.AddColumn("VariantOf", AlfaValueType.Reference, false);
        ConsolidateRowAspects(cntx, ds, null);

        // TranslateEnumValues runs only after the loop, so the comparison with the retired state
        // name sees the stored state value. When several retired rows share a base, the last row
        // read wins.
        if(aRetiredBaseHash != null)
        {
          string sRetiredState = ObjectStateManager.GetRetiredStateName(cntx);
          for(int k = 0; k < ds.Count; k++)
          {
            AlfaReference refBase = ds.GetReference(k, "BSBase");
            if(!refBase.IsEmpty  && ds.GetString(k, "BSState", false) == sRetiredState)
            {
              aRetiredBaseHash[refBase] = ds[k].Reference; // the key in the hashtable is the base reference. The the final bu.supp will be identified
            }
          }
          ds.RemoveColumn("BSBase");
        }

        if (bs == null)
          bs = ds;
        else
          bs.AddDataSet(ds);
      }

      bs.TranslateEnumValues("Status,BSState");
      bs.TranslateStereotype(cntx.ModelSource, "Object", "ObjectStereotype");
      return bs;
    }

    public virtual AlfaDataSet GetAppraisalDataSet(AlfaRefArray xRefs, AlfaRefArray yRefs)
    {
      // A single query on BusinessAppraisal with no provider join. Only rows without an object are
      // read, and no status, relevance or date conditions are applied.
      AlfaClass bsClass = cntx.FindClassByName("BusinessAppraisal");
      string strCmd = "SELECT BS.REFSTR BSREF, BS.{0} Object, BS.{1} XObject, BS.{2} YObject, BS.{3} Status, BS.{4} BSState, BS.{5} StartDate, BS.{6} EndDate";
      strCmd = string.Format(strCmd, bsClass.DBFieldName("Object"), bsClass.DBFieldName("XObject"), bsClass.DBFieldName("YObject"), bsClass.DBFieldName("Status"), bsClass.DBFieldName("ObjectState"),
        bsClass.DBFieldName("StartDate"), bsClass.DBFieldName("EndDate"));
      strCmd += ",RELATIONS.TOREF AspectRef\r\n";
      strCmd += "\r\n" + string.Format("FROM {0} BS", bsClass.DBTableName) + "\r\n";
      strCmd += "LEFT JOIN RELATIONS ON BS.REFSTR = RELATIONS.FROMREF AND RELATIONS.PROPERTY = N'Aspects'\r\n";
      strCmd += "WHERE BS.OBJECT IS NULL";
      if (xRefs.Count > 0)
        strCmd += " AND BS.XOBJECT IN " + xRefs.ToString_NativeSql();
      if (yRefs.Count > 0)
        strCmd += " AND BS.YOBJECT IN " + yRefs.ToString_NativeSql();
      strCmd += "\r\nORDER BY BS.REFSTR, AspectRef";

      AlfaDataSet bs = cntx.ModelSource.GetDataSetSql(strCmd);
      bs.SetRowReferenceFromColumn("BSREF");
      bs.RemoveColumn("BSREF");
      // Empty object columns are added so appraisal rows have the same columns as the support
      // readers' output.
      bs.AddColumn("ObjectName", AlfaValueType.String);
      bs.AddColumn("ObjectShortName", AlfaValueType.String);
      bs.AddColumn("ObjectState", AlfaValueType.String);
      bs.AddColumn("ObjectStereotype", AlfaValueType.String);
      bs.AddColumn("ObjectIcon", AlfaValueType.String);
      bs.AddColumn("VariantOf", AlfaValueType.Reference);
      // The only reader that passes usedAspects, so GetUsedAspects lists the aspects found on
      // appraisals.
      ConsolidateRowAspects(cntx, bs, usedAspects);
      return bs;
    }

    /// <summary>
    /// This function aggregates all usages of applications that are variants of a base application into the base application
    /// Called BEFORE AggregateStatesToICTObjects
    /// </summary>
    /// <param name="ds"></param>
    public void AggregateStatesToApplications(AlfaDataSet ds)
    {
      // Collects the row indexes of each base application (VariantOf), reads the base applications
      // once, and rewrites each variant row's Object and display columns to show the base. If rows
      // 2 and 5 are variants of A, both then show A. The indexes stay valid because no rows are
      // removed.
      if (AlfaDataSet.IsNullOrEmpty(ds))
        return;

      Hashtable hashBase = new Hashtable();
      for (int i = 0; i < ds.Count; i++)
      {
        AlfaReference refVariantOf = ds.GetReference(i, "VariantOf");
        if (!refVariantOf.IsEmpty)
        {
          AlfaIntArray rows = (AlfaIntArray)hashBase[refVariantOf];
          if (rows == null)
          {
            rows = new AlfaIntArray();
            hashBase[refVariantOf] = rows;
          }
          rows.Add(i);
        }
      }
      // Without any variant rows there is nothing to query, and the dataset is left as it is.
      if (hashBase.Count == 0) return;

      // Read all Appllication variants that are used in the Ds
      AlfaRefArray variantBase = new AlfaRefArray(hashBase.Count);
      System.Collections.IDictionaryEnumerator it = hashBase.GetEnumerator();
      while (it.MoveNext())
      {
        AlfaReference variantRef = (AlfaReference)it.Key;
        variantBase.Add(variantRef);
      }

      string strCmd = "SELECT REFSTR," + GetColumnWithTranslationSQL(cntx, "NAME", "ObjectName", "Application", "Name") + ",SHORTNAME ObjectShortName,VERSION,OBJECTSTATE,STEREOTYPE,ICON ObjectIcon FROM APPLICATION " + 
        "WHERE REFSTR IN " + variantBase.ToString_NativeSql();
      AlfaDataSet baseDS = cntx.ModelSource.GetDataSetSql(strCmd);
      baseDS.SetRowReferenceFromColumn("REFSTR");
      CreateTranslatedValue(cntx, baseDS, "ObjectName");

      // Base names are built with the same name/version join as the readers, so the replaced names
      // look like the other rows.
      if (!mapDef.ShowShortNames)
        baseDS.JoinColumns("ObjectName,VERSION", "ObjectName", " v.");
      else
      {
        baseDS.ReplaceUndefinedValues("ObjectShortName", "ObjectName");
        baseDS.JoinColumns("ObjectShortName,VERSION", "ObjectShortName", " v.");
      }
      baseDS.TranslateEnumValues("OBJECTSTATE");
      baseDS.TranslateStereotype(cntx.ModelSource, "", "STEREOTYPE");

      for (int i = 0; i < baseDS.Count; i++)
      {
        // A base application that the query does not return leaves its variant rows unchanged.
        AlfaIntArray rows = (AlfaIntArray)hashBase[baseDS[i].Reference];
        if (rows != null)
        {
          for (int j = 0; j < rows.Count; j++)
          {
            int jview = rows[j];
            ds.PutValue(jview, "Object", baseDS[i].Reference);
            ds.GetValue(jview, "ObjectName").Set(baseDS.GetValue(i, "ObjectName"));
            ds.GetValue(jview, "ObjectShortName").Set(baseDS.GetValue(i, "ObjectShortName"));
            ds.PutValue(jview, "ObjectState", baseDS.GetString(i ,"OBJECTSTATE"));
            ds.PutValue(jview, "ObjectStereotype", baseDS.GetString(i, "STEREOTYPE"));
            ds.PutValue(jview, "ObjectIcon", baseDS.GetString(i, "ObjectIcon"));
          }
        }
      }
    }

  /// <summary>
  /// This function aggregates all objects of type ICTObjectVirtual into type SBB or ICTObject, if possible
  /// The original objects will be replaced with the SBB or the ICTObject.
  /// </summary>
  /// <param name="ds"></param>
  public void AggregateStatesToICTObjects(AlfaDataSet ds)
    {
      // Despite the summary, the code maps Application rows and SystemBuildingBlock rows to the
      // ICT object they point to. It works in two passes, each grouping row indexes by object
      // reference, querying once and rewriting the grouped rows.
      if (AlfaDataSet.IsNullOrEmpty(ds))
        return;

      Hashtable hashApps = new Hashtable();
      for(int i = 0; i < ds.Count; i++)
      {
        AlfaReference refObj = ds.GetReference(i, "Object");
        if (!refObj.IsEmpty && refObj.ClassId == iApp)
        {
          AlfaIntArray rows = (AlfaIntArray)hashApps[refObj];
          if(rows == null)
          {
            rows = new AlfaIntArray();
            hashApps[refObj] = rows;
          }
          rows.Add(i);
        }
      }
      if(hashApps.Count > 0)
      {
        AlfaRefArray appRefs = new AlfaRefArray(hashApps.Count);
        System.Collections.IDictionaryEnumerator it = hashApps.GetEnumerator();
        while(it.MoveNext())
        {
          AlfaReference appRef = (AlfaReference)it.Key;
          appRefs.Add(appRef);
        }
        // The inner join returns only applications with an ICT object, so applications without one
        // keep their own rows.
        string strCmd = "SELECT ICTOBJECT.REFSTR ICTOREF, APP.REFSTR APPREF," + GetColumnWithTranslationSQL(cntx, "ICTOBJECT.NAME", "ObjectName", "ICTObject", "Name") + ", ICTOBJECT.SHORTNAME ObjectShortName, ICTOBJECT.OBJECTSTATE ICTOObjectState, ICTOBJECT.STEREOTYPE ObjectStereotype,ICTOBJECT.ICON ObjectIcon " +
          "FROM ICTOBJECT INNER JOIN APPLICATION APP ON APP.ICTOBJECT = ICTOBJECT.REFSTR WHERE APP.REFSTR IN " + appRefs.ToString_NativeSql();
        AlfaDataSet appDS = cntx.ModelSource.GetDataSetSql(strCmd);
        appDS.SetRowReferenceFromColumn("ICTOREF");
        CreateTranslatedValue(cntx, appDS, "ObjectName");
        appDS.TranslateStereotype(cntx.ModelSource, "", "ObjectStereotype");

        for (int i = 0; i < appDS.Count; i++)
        {
          AlfaIntArray rows = (AlfaIntArray)hashApps[appDS.GetReference(i, "APPREF")];
          if (rows != null)
          {
            for (int j = 0; j < rows.Count; j++)
            {
              int jview = rows[j];
              ds.PutValue(jview, "Object", appDS[i].Reference);
              ds.GetValue(jview, "ObjectName").Set(appDS.GetValue(i, "ObjectName"));
              ds.GetValue(jview, "ObjectShortName").Set(appDS.GetValue(i, "ObjectShortName"));
              ds.PutValue(jview, "ObjectState", appDS.GetString(i, "ICTOObjectState"));
              ds.PutValue(jview, "ObjectStereotype", appDS.GetString(i, "ObjectStereotype"));
              ds.PutValue(jview, "ObjectIcon", appDS.GetString(i, "ObjectIcon"));
            }
          }
        }
      }
      // Rows rewritten in the first pass now hold ICT objects, so the SystemBuildingBlock pass
      // only matches rows that were SBBs from the start.
      hashApps = new Hashtable();
      for (int i = 0; i < ds.Count; i++)
      {
        AlfaReference refObj = ds.GetReference(i, "Object");
        if (!refObj.IsEmpty && refObj.ClassId == iSBB)
        {
          AlfaIntArray rows = (AlfaIntArray)hashApps[refObj];
          if (rows == null)
          {
            rows = new AlfaIntArray();
            hashApps[refObj] = rows;
          }
          rows.Add(i);
        }
      }
      if (hashApps.Count > 0)
      {
        AlfaRefArray appRefs = new AlfaRefArray(hashApps.Count);
        System.Collections.IDictionaryEnumerator it = hashApps.GetEnumerator();
        while (it.MoveNext())
        {
          AlfaReference appRef = (AlfaReference)it.Key;
          appRefs.Add(appRef);
        }
        // This query selects no icon, so rows mapped from building blocks keep their previous
        // ObjectIcon.
        string strCmd = "SELECT ICTOBJECT.REFSTR ICTOREF, SBB.REFSTR SBBREF," + GetColumnWithTranslationSQL(cntx, "ICTOBJECT.NAME", "ObjectName", "ICTObject", "Name") + ", ICTOBJECT.SHORTNAME ObjectShortName, ICTOBJECT.OBJECTSTATE ICTOObjectState, ICTOBJECT.STEREOTYPE ObjectStereotype " +
          "FROM ICTOBJECT INNER JOIN SYSTEMBUILDINGBLOCK SBB ON SBB.ICTOBJECT = ICTOBJECT.REFSTR WHERE SBB.REFSTR IN " + appRefs.ToString_NativeSql();
        AlfaDataSet appDS = cntx.ModelSource.GetDataSetSql(strCmd);
        appDS.SetRowReferenceFromColumn("ICTOREF");
        CreateTranslatedValue(cntx, appDS, "ObjectName");
        appDS.TranslateStereotype(cntx.ModelSource, "", "ObjectStereotype");

        for (int i = 0; i < appDS.Count; i++)
        {
          AlfaIntArray rows = (AlfaIntArray)hashApps[appDS.GetReference(i, "SBBREF")];
          if (rows != null)
          {
            for (int j = 0; j < rows.Count; j++)
            {
              int jview = rows[j];
              ds.PutValue(jview, "Object", appDS[i].Reference);
              ds.GetValue(jview, "ObjectName").Set(appDS.GetValue(i, "ObjectName"));
              ds.GetValue(jview, "ObjectShortName").Set(appDS.GetValue(i, "ObjectShortName"));
              ds.PutValue(jview, "ObjectState", appDS.GetString(i, "ICTOObjectState"));
              ds.PutValue(jview, "ObjectStereotype", appDS.GetString(i, "ObjectStereotype"));
            }
          }
        }
      }
    }

    public void AddXObject(AlfaReference aRef)
    {
      // The axis relation and its parallel "Refs" relation are always written together.
      // RemoveXObject and MergeMapAxis keep the same pairing.
      string sRel = "XObjects1";
      if (xClass == "Domain")
        sRel = "XObjects2";
      cntx.AddRelation(mapRef, sRel, aRef);

      sRel = "XObjects1Refs";
      if (xClass == "Domain")
        sRel = "XObjects2Refs";
      cntx.AddRelation(mapRef, sRel, aRef);
    }

    public void AddYObject(AlfaReference aRef)
    {
      string sRel = "YObjects1";
      if (yClass == "Product")
        sRel = "YObjects2";
      cntx.AddRelation(mapRef, sRel, aRef);

      sRel = "YObjects1Refs";
      if (yClass == "Product")
        sRel = "YObjects2Refs";
      cntx.AddRelation(mapRef, sRel, aRef);
    }

    public void RemoveXObject(AlfaReference aRef)
    {
      string sRel = "XObjects1";
      if (xClass == "Domain")
        sRel = "XObjects2";
      cntx.RemoveRelation(mapRef, sRel, aRef);

      sRel = "XObjects1Refs";
      if (xClass == "Domain")
        sRel = "XObjects2Refs";
      cntx.RemoveRelation(mapRef, sRel, aRef);
    }

    public void RemoveYObject(AlfaReference aRef)
    {
      string sRel = "YObjects1";
      if (yClass == "Product")
        sRel = "YObjects2";
      cntx.RemoveRelation(mapRef, sRel, aRef);

      sRel = "YObjects1Refs";
      if (yClass == "Product")
        sRel = "YObjects2Refs";
      cntx.RemoveRelation(mapRef, sRel, aRef);
    }

    public AlfaRefArray GetLevelReferences(AlfaRefArray refs, int aLevel)
    {
      // Level 0 returns a copy unchanged. A positive level walks down ConsistsOf that many steps,
      // and a negative level walks up BelongsTo. Nodes that have no further relatives at some step
      // are kept in topRefs. For level 2 with A→{B,C} and B→{D}: step one gives {B,C}; in step two
      // C has no children, so C goes to topRefs and D remains. The result is {C,D}.
      AlfaRefArray levelRefs = new AlfaRefArray(refs);
      if (aLevel == 0)
        return levelRefs;
      AlfaRefArray topRefs = new AlfaRefArray();
      string sRelName = "ConsistsOf";
      if (aLevel < 0)
        sRelName = "BelongsTo";
      // The loop also stops early when no references remain to expand, so a level deeper than the
      // tree is harmless.
      while (aLevel != 0 && levelRefs.Count != 0)
      {
        AlfaDataSet ds = null;
        if (sRelName == "BelongsTo")
          ds = CommonUtil.GetDataSetEx(cntx, levelRefs, sRelName, "");
        else
          ds = cntx.GetDataSet(levelRefs, sRelName, "");
        levelRefs.Clear();
        for (int i = 0; i < ds.Count; i++)
        {
          AlfaRefArray childrenRefs = ds.GetValue(i, sRelName).GetReferences();
          if (childrenRefs.Count != 0)
            levelRefs.Add(childrenRefs);
          else
            topRefs.Adjoin(ds[i].Reference);
        }
        levelRefs.RemoveDuplications();
        if (aLevel > 0)
          aLevel--;
        else
          aLevel++;
      }
      topRefs.Adjoin(levelRefs);
      topRefs.RemoveDuplications();
      topRefs.RemoveEmpty();
      // Filter-hidden references are removed again, because the expansion can reach hidden objects
      // that were not in the stored axis.
      if (mapFilter != null)
        topRefs = topRefs.Difference(mapFilter.HiddenRefs);
      return topRefs;
    }

    /// <summary>
    /// Returns an icon which is used for the BS axis if there is no icon specifciend for the aspect and if the bJoin flag is true.
    /// The combination of aspects to identify object are: Object.ClassName + Stereotype 
    /// </summary>
    /// <param name="anObject"></param>
    /// <param name="ds"></param>
    /// <param name="iRow"></param>
    /// <param name="aStereotype">returns the stereotype</param>
    /// <returns></returns>
    public string GetObjectIcon(AlfaMatrix anObject, AlfaDataSet ds, int iRow, string aStereotype)
    {
      // The row's own Icon column is used first. When it is empty, the class picture for the row's
      // class and the given stereotype is used. An empty dataset or a row index at or beyond the
      // row count gives an empty string.
      string sIcon = "";
      if (!AlfaDataSet.IsNullOrEmpty(ds) && iRow < ds.Count)
      {
        if (ds.Columns.Contains("Icon"))
          sIcon = ds.GetString(iRow, "Icon");
        if (sIcon == "") // If this aspect does not have an own icon we use the predefined picture for this class
        {
          string sClassName = cntx.GetClassName(ds[iRow].Reference);
          sIcon = mapDef.GetClassPicture(anObject, sClassName, aStereotype);
        }
      }
      return sIcon;
    }

    public AlfaRefImage GetAxisRefImage(AlfaDataSet ds, int iRow, ref string aStereotype)
    {
      // aStereotype is reset only after the empty check, so it is unchanged for an empty dataset.
      // A variant name from the model filter returns early with aStereotype left empty.
      if (AlfaDataSet.IsNullOrEmpty(ds))
        return new AlfaRefImage();
      aStereotype = "";
      AlfaStrArray properties;
      if (mapFilter != null)
      {
        string variantName = mapFilter.GetVariantName(ds[iRow].Reference);
        if (!string.IsNullOrEmpty(variantName))
          return new AlfaRefImage(ds[iRow].Reference, variantName);
      }

      // The image joins every column except Icon and Stereotype with spaces. For columns Name,
      // Stereotype and Icon, only Name forms the text, and the stereotype is passed back through
      // the ref argument.
      properties = new AlfaStrArray(ds.Columns);
      properties.Remove("Icon");
      if (properties.Contains("Stereotype"))
      {
        properties.Remove("Stereotype");
        aStereotype = ds.GetString(iRow, "Stereotype", false);
      }
      return ds.GetRefImage(iRow, properties.ToCommaString(), " ");
    }

    public AlfaRefImage GetStateImage(int aRow)
    {
      // Returns null instead of throwing for missing states or a row index at or beyond the row
      // count. In short-name mode, an empty short name falls back to the full name.
      if (AlfaDataSet.IsNullOrEmpty(dsStates))
        return null;
      if (aRow >= dsStates.Count)
        return null;
      AlfaRefImage refImage = new AlfaRefImage(dsStates[aRow].Reference);
      if (mapDef.ShowShortNames)
      {
        refImage.Image = dsStates.GetString(aRow, "ObjectShortName");
        if (refImage.Image == "")
          refImage.Image = dsStates.GetString(aRow, "ObjectName");
      }
      else
        refImage.Image = dsStates.GetString(aRow, "ObjectName");

      return refImage;
    }

    public AlfaRefImage GetStateImage(AlfaReference aRef)
    {
      if (AlfaDataSet.IsNullOrEmpty(dsStates))
        return null;
      int row = dsStates.Rows.IndexOf(aRef);
      if (row == -1)
        return null;
      return GetStateImage(row);
    }

    /// <summary>
    /// Returns a list of aspects that are collected from the two objets involved, if any.
    /// </summary>
    public static AlfaRefArray GetCellAspects(IAlfaContext aCntx, AlfaReference xRef, AlfaReference yRef)
    {
      // With both classes having OperationalAspects, the result is the de-duplicated union of both
      // objects' aspects; with one, only that object's aspects; with neither, an empty array.
      // MoveState and CopyState require a support's aspects to be a subset of this. For example,
      // support aspects {P,Q} against cell aspects {P} leave Q, and the move is rejected.
      AlfaRefArray aspects = new AlfaRefArray();
      AlfaClass xClass = aCntx.FindClassById(xRef.ClassId);
      AlfaClass yClass = aCntx.FindClassById(yRef.ClassId);
      if (xClass != null && xClass.HasProperty("OperationalAspects") && yClass != null && yClass.HasProperty("OperationalAspects"))
      {
        aspects.Add(xRef);
        aspects.Add(yRef);
        aspects = aCntx.GetDataSet(aspects, "OperationalAspects", "").GetColumnRefArray("OperationalAspects");
        aspects.RemoveDuplications();
        return aspects;
      }
      if (xClass != null && xClass.HasProperty("OperationalAspects"))
      {
        aspects.Add(xRef);
        aspects = aCntx.GetDataSet(aspects, "OperationalAspects", "").GetColumnRefArray("OperationalAspects");
        aspects.RemoveDuplications();
        return aspects;
      }
      if (yClass != null && yClass.HasProperty("OperationalAspects"))
      {
        aspects.Add(yRef);
        aspects = aCntx.GetDataSet(aspects, "OperationalAspects", "").GetColumnRefArray("OperationalAspects");
        aspects.RemoveDuplications();
        return aspects;
      }
      return aspects;
    }

    /// <summary>
    /// Creates a new object state and adds it to the map.
    /// </summary>
    /// <param name="anObjRef">A BusinessSupport, StrategicBusinessSupport or a TacticalBusinessSupport object was cloned</param>
    public virtual AlfaInstance CreateNewState(AlfaReference anObjRef, int x, int y)
    {
      if (mapInst == null)
        throw new AlfaSolutionException(SolTr.Translate("Cannot find the map object."));

      // The instance's class is elementClass, set through ElementClass. x and y must be valid
      // indexes into the header arrays from the last Read; they are not range-checked here.
      AlfaInstance inst = (AlfaInstance)cntx.CreateInstance(elementClass);
      if (inst == null)
        throw new AlfaSolutionException(string.Format(SolTr.Translate("You cannot create an object of the class {0}."), elementClass));

      cntx.AddRelation(inst.Reference, "Object", anObjRef);
      cntx.AddRelation(inst.Reference, "XObject", xRefs[x]);
      cntx.AddRelation(inst.Reference, "YObject", yRefs[y]);

      return inst;
    }

    /// <summary>
    /// Changes the x-axis position and/or y-axis position for an existing object state in the map.
    /// </summary>
    /// <param name="aBSRef">An object state</param>
    public void MoveState(AlfaReference aBSRef, int x, int y)
    {
      // The move does nothing when no states are loaded and throws for indexes outside the current
      // header arrays.
      if (AlfaDataSet.IsNullOrEmpty(dsStates))
        return;

      if (x < 0 || x >= xRefs.Count || y < 0 || y >= yRefs.Count)
        throw new AlfaSolutionException(SolTr.Translate("Invalid operation."));

      string className = cntx.GetClassName(aBSRef);
      if (className == "StrategicBusinessSupport" || className == "TacticalBusinessSupport")
      {
        // Strategic and tactical supports can be moved only while their Status is in the
        // comma-separated EditableStatusSet of their release definition. An empty status or a
        // missing definition skips this check.
        AlfaReleaseStatusDef def = cntx.ReleaseStatusManager.GetReleaseStatusDef(aBSRef);
        if (def != null)
        {
          string release = cntx.GetStrValue(aBSRef, "Status", false);
          if (release != "")
          {
            AlfaStrArray approvedStates = new AlfaStrArray(def.EditableStatusSet, ',');
            if (approvedStates.IndexOf(release) == -1)
              throw new AlfaSolutionException(string.Format(SolTr.Translate("The business support has the object state {0} and therefore cannot be changed."), release));
          }
        }
      }

      AlfaRefArray aspectRefs = cntx.GetRefArrayValue(aBSRef, "Aspects");
      if (aspectRefs.Count != 0)
      {
        AlfaRefArray cellAspects = GetCellAspects(cntx, xRefs[x], yRefs[y]);
        if (aspectRefs.Difference(cellAspects).Count != 0)
          throw new AlfaSolutionException(SolTr.Translate("The move operation cannot be performed due to conflicts in the definition of operational aspects."));
      }

      cntx.AddRelation(aBSRef, "XObject", xRefs[x]);
      cntx.AddRelation(aBSRef, "YObject", yRefs[y]);

      // After moving a support of a virtual ICT object, all of its BusinessServices relations are
      // removed.
      AlfaReference objectRef = cntx.GetRefValue(aBSRef, "Object");
      if (cntx.GetClassName(objectRef) == "ICTObjectVirtual")
      {
        AlfaRefArray bsRefs = cntx.GetRefArrayValue(aBSRef, "BusinessServices");
        for (int i = 0; i < bsRefs.Count; i++)
          cntx.RemoveRelation(aBSRef, "BusinessServices", bsRefs[i]);
      }
    }

    /// <summary>
    /// Creates a new object state for a ICTObjectVirtual object that is placed in a map.
    /// </summary>
    /// <param name="aStateRef">A BusinessSupport, StrategicBusinessSupport or a TacticalSupport object</param>
    public virtual AlfaInstance CreateNewStateForVirtualObject(AlfaReference aStateRef, int x, int y)
    {
      AlfaInstance inst = (AlfaInstance)cntx.GetInstance(aStateRef);
      string objName = SolTr.Translate("Virtual ICT Object");

      if (mapInst == null)
        throw new AlfaSolutionException(SolTr.Translate("Cannot find the map object."));

      // The support is renamed to the translated "Virtual ICT Object" label and placed in the cell
      // given by the header indexes.
      inst.PutValue("Name", objName);
      inst.PutValue("XObject", xRefs[x]);
      inst.PutValue("YObject", yRefs[y]);

      return inst;
    }

    /// <summary>
    /// Copies an object state (BusinessSupport, StrategicBusinessSupport or a TacticalSupport object) to another cell in the map
    /// </summary>
    /// <param name="aFromRef">The object state that is copied</param>
    public virtual AlfaInstance CopyState(AlfaReference aFromRef, int x, int y)
    {
      // The checks run in this order: source exists, states loaded, cell in range, aspects fit the
      // target cell. Only then is a new instance of the source's class created.
      AlfaInstance fromInst = (AlfaInstance)cntx.GetInstance(aFromRef);
      if (fromInst == null)
        throw new AlfaSolutionException(SolTr.Translate("Cannot find the business support."));
      if (AlfaDataSet.IsNullOrEmpty(dsStates))
        throw new AlfaSolutionException(SolTr.Translate("Cannot find the business support."));
      if (x < 0 || x >= xRefs.Count || y < 0 || y >= yRefs.Count)
        throw new AlfaSolutionException(SolTr.Translate("Operation is not applicable for the cell."));

      AlfaRefArray aspectRefs = cntx.GetRefArrayValue(fromInst, "Aspects");
      if (aspectRefs.Count != 0)
      {
        AlfaRefArray cellAspects = GetCellAspects(cntx, xRefs[x], yRefs[y]);
        if (aspectRefs.Difference(cellAspects).Count != 0)
          throw new AlfaSolutionException(SolTr.Translate("The copy operation cannot be performed due to conflicts in the definition of operational aspects."));
      }

      AlfaInstance inst = (AlfaInstance)cntx.CreateInstance(fromInst.Class.Name);
      if (inst == null)
        throw new AlfaSolutionException(string.Format(SolTr.Translate("Cannot create an object for the class {0}"), fromInst.Class.Name));
      BusinessSupportManager.Copy(cntx, fromInst, inst, mapDef.CopyResponsibilities);
      cntx.ModelSource.CopyInstance(fromInst, inst, "Object,BusinessServices");
      // The copy is placed in the target cell after the other values have been copied.
      cntx.AddRelation(inst.Reference, "XObject", xRefs[x]);
      cntx.AddRelation(inst.Reference, "YObject", yRefs[y]);

      return inst;
    }
    /// <summary>
    /// Maps an object reference to a "color|rule name" string. Only the first entry stored for each
    /// object is kept.
    /// </summary>
    protected Hashtable colorHash = new Hashtable();
    /// <summary>
    /// Rule name mapped to the parsed Color. It is filled only when GetCustomColor resolves a
    /// color, so GetUsedColorRules lists only rules that were actually looked up.
    /// </summary>
    protected Hashtable usedColors = new Hashtable();

    public void ClearCustomColorHashtable()
    {
      colorHash = new Hashtable();
      usedColors.Clear();
    }

    private void CrateCustomColorMapByRules(AlfaReference aMapViewRef)
    {
      // Each ColorRule of the view contributes its ColorRuleResult rows that have a color. Because
      // existing keys are never replaced, an earlier rule in the view's list wins for an object.
      if (!bUseColorMap)
        return;
      AlfaRefArray colorRuleReferenceArray = cntx.GetRefArrayValue(aMapViewRef, "ColorRules");
      if (colorRuleReferenceArray.Count == 0) return;
      for (int i = 0; i < colorRuleReferenceArray.Count; i++)
      {
        AlfaSql sql = new AlfaSql("ColorRuleResult", "ColorRuleResult.Object,ColorRule.Color,ColorRule.Name");
        sql.Join = "INNERJOIN ColorRule ON ColorRuleResult.Owner = ColorRule.REFSTR";
        sql.Where = "(AND ColorRuleResult.Owner CONTAINS '" + colorRuleReferenceArray[i] + "' ColorRule.Color IS NOT NULL)";
        AlfaDataSet colorRuleResultSet = cntx.GetDataSet(sql);

        for (int j = 0; j < colorRuleResultSet.Count; j++)
        {
          AlfaReference objectRef = colorRuleResultSet.GetReference(j, "ColorRuleResult.Object");
          if (!colorHash.Contains(objectRef))
          {
            string color = colorRuleResultSet.GetString(j, "ColorRule.Color") + "|" + colorRuleResultSet.GetString(j, "ColorRule.Name");
            colorHash.Add(objectRef, color);
          }
        }
      }
    }
    public void CrateCustomColorMap(AlfaReference aBaseRef)
    {
      // The colour tables are cleared even when colour maps are off, so no stale colours remain.
      ClearCustomColorHashtable();
      if (!bUseColorMap)
        return;
      string sClass = cntx.GetClassName(aBaseRef);
      // View rules are loaded before the map's own results, and since keys are not replaced, a
      // view rule's colour takes precedence.
      if (sClass == "ITMapView")
        CrateCustomColorMapByRules(aBaseRef);


      AlfaReference aMapRef = mapRef;
      if (sClass == "ITMapView")
        aMapRef = cntx.GetRefValue(aMapRef, "ITMap");
      // Loads the stored rule results owned by the map reference that have a colour.
      AlfaSql sql = new AlfaSql("ColorRuleResult", "ColorRuleResult.Object,ColorRuleResult.Color,ColorRuleResult.Name");
      sql.SetVersion5();
      sql.Where = "(AND ColorRuleResult.Owner CONTAINS '" + mapRef + "' ColorRuleResult.Color IS NOT NULL)";
      AlfaDataSet colorRuleResultSet = cntx.GetDataSet(sql);

      for (int i = 0; i < colorRuleResultSet.Count; i++)
      {
        AlfaReference objectRef = colorRuleResultSet.GetReference(i, "ColorRuleResult.Object");
        if (!colorHash.Contains(objectRef))
        {
          string color = colorRuleResultSet.GetString(i, "ColorRuleResult.Color") + "|" + colorRuleResultSet.GetString(i, "ColorRuleResult.Name");
          colorHash.Add(objectRef, color);
        }
      }
    }

    public System.Drawing.Color GetCustomColor(AlfaReference aSemRef)
    {
      // Color.Empty is returned when there is no entry, when the entry does not split into exactly
      // two parts (a rule name containing '|' gives three), or when ColorTranslator.FromHtml
      // throws, since the exception is caught.
      string colorName = (string)colorHash[aSemRef];
      if (colorName == null)
        return Color.Empty;

      System.Drawing.Color color = System.Drawing.Color.Empty;
      try
      {
        AlfaStrArray colorNameArray = new AlfaStrArray(colorName, '|');
        if (colorNameArray.Count != 2)
          return Color.Empty;
        color = System.Drawing.ColorTranslator.FromHtml(colorNameArray[0]);
        string ruleName = colorNameArray[1];

        // The first colour seen for a rule name is kept for the legend.
        if (!usedColors.ContainsKey(ruleName))
          usedColors.Add(ruleName, color);
      }
      catch
      {
      }

      return color;
    }

    public AlfaStrArray GetUsedColorRules()
    {
      // Hashtable enumeration order is unspecified, so the rule names come in no defined order.
      AlfaStrArray ruleNames = new AlfaStrArray();
      System.Collections.IDictionaryEnumerator it = usedColors.GetEnumerator();
      while (it.MoveNext())
      {
        ruleNames.Add((string)it.Key);
      }
      return ruleNames;
    }


    public Color GetUsedColor(string aGroupName)
    {
      object color = usedColors[aGroupName];
      if (color == null)
        return Color.Empty;

      return ((Color)color);
    }

    public static void SetAxisFilter(IAlfaContext aCntx, AlfaDataSet ds, string xClass, string yClass)
    {
      // Removes rows whose X or Y header has a class other than the one the axis names select. An
      // axis name that matches none of the listed values leaves the id at -1, and that axis is not
      // filtered.
      if (AlfaDataSet.IsNullOrEmpty(ds)) return;

      int ixClassId = -1;
      int iYClassId = -1;
      if (xClass == "Process")
        ixClassId = aCntx.GetClassId("BusinessProcess");
      if (xClass == "Domain")
        ixClassId = aCntx.GetClassId("Domain");
      if (yClass == "Organization")
        iYClassId = aCntx.GetClassId("OrgaUnit");
      if (yClass == "Product")
        iYClassId = aCntx.GetClassId("MarketProduct");

      for (int i = ds.Count - 1; i >= 0; i--)
      {
        AlfaReference xRef = ds.GetReference(i, "XObject");
        if (ixClassId != -1 && xRef.ClassId != ixClassId)
          ds.Rows.RemoveAt(i);
        else
        {
          xRef = ds.GetReference(i, "YObject");
          if (iYClassId != -1 && xRef.ClassId != iYClassId)
            ds.Rows.RemoveAt(i);
        }
      }
    }

    /// <summary>
    /// Removes RBS from the map
    /// </summary>
    /// <param name="aCntx"></param>
    /// <param name="ds"></param>
    /// <param name="bShowRetired"></param>
    public static void SetShowRetiredBSFilter(IAlfaContext aCntx, AlfaDataSet ds, bool bShowRetired)
    {
      if (AlfaDataSet.IsNullOrEmpty(ds)) return;

      // When bShowRetired is true the loop still runs but removes nothing.
      string retiredState = ObjectStateManager.GetRetiredStateName(aCntx);
      for (int i = ds.Count - 1; i >= 0; i--)
      {
        if ((ds.GetString(i, "ObjectState", false) == retiredState) && !bShowRetired)
          ds.Rows.RemoveAt(i);
      }
    }

    public static void SetDateFilter(AlfaDataSet ds, DateTime aStart, DateTime anEnd)
    {
      // Drops rows that fall entirely outside the range: a row starting after the range end, or
      // ending before the range start. MinValue on either side means open. For the range
      // 2020-01-01 to 2020-12-31, a row starting 2021-03-01 and a row ending 2019-06-01 are both
      // removed, and a row without dates stays.
      if (ds == null)
        return;
      if (aStart == DateTime.MinValue && anEnd == DateTime.MinValue)
        return;

      for (int i = ds.Count - 1; i >= 0; i--)
      {
        DateTime start = ds.GetDate(i, "StartDate");
        DateTime end = ds.GetDate(i, "EndDate");
        if ((anEnd != DateTime.MinValue && start != DateTime.MinValue && start > anEnd) ||
          (aStart != DateTime.MinValue && end != DateTime.MinValue && end < aStart))
          ds.Rows.RemoveAt(i);
      }
    }

    /// <summary>
    /// This function implements the operational aspect filter settings for the map
    /// </summary>
    /// <param name="ds"></param>
    /// <param name="anAspectArray"></param>
    /// <param name="aHideMissmatchedAspects"></param>
    public static void ClearAspects(IAlfaContext aCntx, AlfaDataSet ds, AlfaRefArray anAspectArray, bool aHideMissmatchedAspects)
    {
      // Nothing is filtered for a null dataset or an empty filter list.
      if (ds == null || anAspectArray.Count == 0)
        return;

      int aspectCol1 = ds.GetColIndex("AspectRef");
      int aspectCol2 = ds.GetColIndex("Aspect");
      AlfaStrArray filterAspects = new AlfaStrArray(anAspectArray.Count);
      for (int i = 0; i < anAspectArray.Count; i++)
        filterAspects.Add(anAspectArray[i].ToString());
      if (filterAspects.Count == 0) return;
      for (int i = ds.Count - 1; i >= 0; i--)
      {
        // A row matches when its comma-joined AspectRef text contains the text of any filter
        // reference.
        string aspectRefs = ds.GetString(i, "AspectRef");
        if (string.IsNullOrEmpty(aspectRefs))
        {
          // Rows without aspects are removed only when mismatches are hidden; otherwise they stay.
          if (aHideMissmatchedAspects)
            ds.Rows.RemoveAt(i);
        }
        else
        {
          bool bOK = false;
          for (int j = 0; j < filterAspects.Count; j++)
          {
            if (aspectRefs.Contains(filterAspects[j]))
            {
              bOK = true;
              break;
            }
          }

          // A mismatched row is either removed or kept with both aspect columns cleared, so it
          // shows without classification.
          if (!bOK)
          {
            if (!aHideMissmatchedAspects)
            {
              ds[i][aspectCol1].Clear();
              ds[i][aspectCol2].Clear();
            }
            else
              ds.Rows.RemoveAt(i);
          }
        }
      }
    }

    public static void GetMinMaxDate(AlfaDataSet ds, ref DateTime aStart, ref DateTime anEnd)
    {
      // Widens the range passed in; MinValue in the range means not set yet, and MinValue dates in
      // rows are ignored. With aStart at MinValue and row starts of 2021 and 2019, aStart ends as
      // 2019.
      if (ds == null) return;

      for (int i = 0; i < ds.Count; i++)
      {
        DateTime start = ds.GetDate(i, "StartDate");
        DateTime end = ds.GetDate(i, "EndDate");
        if (start != DateTime.MinValue)
        {
          if (aStart == DateTime.MinValue)
            aStart = start;
          else if (start < aStart)
            aStart = start;
        }

        if (end != DateTime.MinValue)
        {
          if (anEnd == DateTime.MinValue)
            anEnd = end;
          else if (end > anEnd)
            anEnd = end;
        }
      }
    }

    /// <summary>
    /// Filters the relevance of the displayed data in the map
    /// </summary>
    /// <param name="ds"></param>
    /// <param name="aRelevance"></param>
    public static void SetRelevanceFilter(AlfaDataSet ds, string aRelevance)
    {
      if (ds == null) return;

      if (aRelevance == "") return;
      for (int i = ds.Count - 1; i >= 0; i--)
      {
        // Relevance is compared with string.CompareTo, so a threshold of "B" removes "A" and keeps
        // "C".
        if (ds.GetString(i, "Relevance").CompareTo(aRelevance) < 0)
          ds.Rows.RemoveAt(i);
      }
    }

    public static void SetReleaseStatusFilter(AlfaDataSet ds, string aStatus)
    {
      if (ds == null) return;

      if (aStatus == "") return;
      AlfaClass baseClass = ds.ModelSource.FindClassByName("BusinessSupport");
      for (int i = ds.Count - 1; i >= 0; i--)
      {
        // Rows of the BusinessSupport class are always kept. Every other row must match the status
        // exactly.
        if (ds[i].Reference.ClassId != baseClass.Id && aStatus != ds.GetString(i, "Status"))
          ds.Rows.RemoveAt(i);
      }
    }

    public static void RemoveTacticalBusinessSupport(IAlfaContext aCntx, AlfaDataSet ds)
    {
      if (ds == null) return;

      int tacticalClassId = aCntx.GetClassId("TacticalBusinessSupport");
      for (int i = ds.Count - 1; i >= 0; i--)
      {
        if (ds[i].Reference.ClassId == tacticalClassId)
          ds.Rows.RemoveAt(i);
      }
    }

    public static void RemoveRetiredBusinessSupport(IAlfaContext aCntx, AlfaDataSet ds)
    {
      if (ds == null) return;

      int oBSClassId = aCntx.GetClassId("BusinessSupport");
      string retState = ObjectStateManager.GetRetiredStateName(aCntx);
      for (int i = ds.Count - 1; i >= 0; i--)
      {
        // Only BusinessSupport rows are removed, and only when their ObjectState equals the
        // retired state name.
        if (ds[i].Reference.ClassId == oBSClassId && ds.GetString(i, "ObjectState", false) == retState)
          ds.Rows.RemoveAt(i);
      }
    }

    /// <summary>
    /// Moves a item in the X-tree or Y-tree, in the list of roots.
    /// The operation can be rejected if the items is not a root item.
    /// The map page must be refreshed after the operation.
    /// </summary>
    /// <param name="aCntx"></param>
    /// <param name="aMapRef">A map reference</param>
    /// <param name="anObjRef">A Organization or Product reference</param>
    /// <param name="oldPos"></param>
    /// <param name="newPos"></param>
    public static void MoveAxisObject(IAlfaContext aCntx, AlfaReference aMapRef, AlfaReference anObjRef, int oldPos, int newPos)
    {
      // The header class chooses the relation to reorder. Any other class throws.
      string className = aCntx.GetClassName(anObjRef);
      string relName = "YObjects1";
      switch (className)
      {
        case "BusinessProcess":
          relName = "XObjects1";
          break;
        case "Domain":
          relName = "XObjects2";
          break;
        case "OrgaUnit":
          relName = "YObjects1";
          break;
        case "MarketProduct":
          relName = "YObjects2";
          break;
        default:
          throw new AlfaSolutionException(SolTr.Translate("This object cannot be moved."));
      }

      // Duplicates and references to deleted instances are dropped first, so the positions count
      // only existing objects.
      AlfaRefArray refs = aCntx.GetRefArrayValue(aMapRef, relName);
      refs.RemoveDuplications();
      AlfaInstRefArray iRefs = new AlfaInstRefArray(refs);
      refs.Clear();
      aCntx.ModelSource.GetActualInstances(iRefs);
      iRefs.RemoveNullInstances();
      iRefs.GetReferences(refs);
      // Positions at or beyond the list length are ignored silently.
      if (newPos >= refs.Count)
        return;
      if (oldPos >= refs.Count)
        return;
      // When moving up, the object is inserted first, so its old entry shifts to oldPos + 1:
      // [A,B,C,D] with C moving from 2 to 0 becomes [C,A,B,C,D], then [C,A,B,D]. When moving down,
      // the old entry is removed first: A moving from 0 to 2 gives [B,C,D], then [B,C,A,D].
      // anObjRef is expected to be the reference at oldPos.
      if (newPos < oldPos)
      {
        refs.Insert(newPos, anObjRef);
        refs.RemoveAt(oldPos + 1);
      }
      else
      {
        refs.RemoveAt(oldPos);
        refs.Insert(newPos, anObjRef);
      }

      // The map is loaded for update; if that fails, the reordered list is not stored.
      AlfaInstance mapInst = (AlfaInstance)aCntx.GetInstanceForUpdate(aMapRef);
      if (mapInst == null)
        return;

      mapInst.PutValue(relName, refs);
    }

    protected static Hashtable aspectHash = new Hashtable();
    /// <summary>
    /// Guards aspectHash, which is shared by every map and context.
    /// </summary>
    private static readonly object lockObj = new object();

    public static ITMapAspectName GetAspect(IAlfaContext aCntx, AlfaReference aRef)
    {
      lock (lockObj)
      {
        // A cached aspect is returned at once. The marker built from empty strings below means the
        // reference is known not to be an aspect and gives null without a query.
        ITMapAspectName aspect = (ITMapAspectName)aspectHash[aRef];
        if (!ITMapAspectName.IsNullOrEmpty(aspect))
          return aspect;

        if (aspect != null && aspect.IsEmpty)
          return null;

        AlfaClass cls = aCntx.FindClassById(aRef.ClassId);
        // Classes without a table or without a ShortName property are cached as that marker, so
        // they are never queried again.
        if (cls == null || !cls.HasTable || cls.GetProperty("ShortName") == null)
        {
          aspect = new ITMapAspectName("", "", "");
          aspectHash[aRef] = aspect;
          return null;
        }

        string queryStr = string.Format("SELECT {0}, {1} FROM {2} WHERE (REFSTR = '{3}' AND {0} IS NOT NULL)", cls.DBFieldName("ShortName"), cls.DBFieldName("Name"), cls.DBTableName, aRef);
        AlfaDataSet ds = aCntx.ModelSource.GetDataSetSql(queryStr);

        // When no row with a short name exists, nothing is cached, so the next call queries again.
        if (AlfaDataSet.IsNullOrEmpty(ds))
        {
          aspectHash.Remove(aRef);
          return null;
        }

        aspect = new ITMapAspectName(cls.Name, ds[0].GetString(0, true), ds[0].GetString(1, true));
        aspectHash[aRef] = aspect;
        return aspect;
      }
    }

    public static string GetAspectShortName(IAlfaContext aCntx, AlfaReference aRef)
    {
      ITMapAspectName aspect = GetAspect(aCntx, aRef);
      if (aspect != null)
        return aspect.ShortName;
      // An empty string is returned when the reference has no aspect name.
      return "";
    }

    public static void ConsolidateRowAspects(IAlfaContext aCntx, AlfaDataSet ds, Hashtable aUsedAspects)
    {
      // The Aspect column is added before the AspectRef check, so it exists even when there is
      // nothing to consolidate.
      ds.AddColumn("Aspect", AlfaValueType.String, false);
      int iRef = ds.GetColIndex("AspectRef");
      if (iRef == -1)
        return;
      int iAspect = ds.GetColIndex("Aspect");
      if (iAspect == -1)
        return;

      Hashtable hash = new Hashtable();
      // The loop runs backwards, and the first row met for a support reference (its last row)
      // survives; lower rows are folded into it and removed. For support S with row 0 aspect P and
      // row 1 aspect Q, the result is one row with AspectRef "Q,P" and Aspect "q,p", where q and p
      // are the short names.
      for (int i = ds.Count - 1; i >= 0; i--)
      {
        AlfaReference aspectRef = ds[i].GetReference(iRef);
        if (!aspectRef.IsEmpty)
        {
          // References without a short name are cleared, so they are neither shown nor recorded as
          // used aspects.
          string name = GetAspectShortName(aCntx, aspectRef);
          if (string.IsNullOrEmpty(name))
            ds[i][iRef].Clear();
          else
            ds[i][iAspect].Set(name);
        }
        AlfaDataSetRow row = (AlfaDataSetRow)hash[ds[i].Reference];
        if (row == null)
        {
          hash[ds[i].Reference] = ds[i];
          string firstRefs = ds[i].GetString(iRef, true);
          if (aUsedAspects != null && !string.IsNullOrEmpty(firstRefs))
            aUsedAspects[firstRefs] = firstRefs;
        }
        else
        {
          string aspectRefs = ds[i].GetString(iRef, true);
          if (!string.IsNullOrEmpty(aspectRefs))
          {
            // The aspect of each merged row is recorded in aUsedAspects here, and that of the
            // surviving row when it is first met.
            if (aUsedAspects != null)
              aUsedAspects[aspectRefs] = aspectRefs;
            string tmpRefs = row.GetString(iRef, true);
            if (string.IsNullOrEmpty(tmpRefs))
              row[iRef].Set(aspectRefs);
            else
              row[iRef].Set(tmpRefs + "," + aspectRefs);
          }
          string aspectStrs = ds[i].GetString(iAspect, true);
          if (!string.IsNullOrEmpty(aspectStrs))
          {
            string tmpStrs = row.GetString(iAspect, true);
            if (string.IsNullOrEmpty(tmpStrs))
              row[iAspect].Set(aspectStrs);
            else
              row[iAspect].Set(tmpStrs + "," + aspectStrs);
          }
          ds.Rows.RemoveAt(i);
        }
      }
    }

    public static void AggregateDataSet(ITMap aMap)
    {
      // Moves each state row to a parent header: XObject and YObject are replaced by the first
      // entry GetAllParents returns for them. Rows whose header is not in the tree, or has no
      // parents, are unchanged. The trees come from Read.
      AlfaDataSet ds = aMap.States;
      if (AlfaDataSet.IsNullOrEmpty(ds))
        return;
      RefTree xTree = aMap.xTree;
      RefTree yTree = aMap.yTree;

      for (int i = 0; i < ds.Count; i++)
      {
        AlfaReference xRef = ds.GetReference(i, "XObject");
        RefTreeNode node = xTree.FindNode(xRef);
        if (node != null && node.Parents.Count > 0)
        {
          AlfaRefArray parents = new AlfaRefArray();
          node.GetAllParents(parents);
          ds.PutValue(i, "XObject", parents[0]);
        }

        xRef = ds.GetReference(i, "YObject");
        node = yTree.FindNode(xRef);
        if (node != null && node.Parents.Count > 0)
        {
          AlfaRefArray parents = new AlfaRefArray();
          node.GetAllParents(parents);
          ds.PutValue(i, "YObject", parents[0]);
        }
      }
    }

    /// <summary>
    /// This function will add X and Y axis from one map to another map. Subclasses should override this function and 
    /// add new objects provided for the target maps
    /// </summary>
    /// <param name="aCntx"></param>
    /// <param name="aFromMap"></param>
    /// <param name="aToMap"></param>
    /// <param name="aFlag"> Flas indicates what kind of item to add X-axis, Y-axis or both</param>
    public static void MergeMapAxis(IAlfaContext aCntx, AlfaReference aFromMap, AlfaReference aToMap, int aFlag)
    {
      AlfaInstance fromMap = (AlfaInstance)aCntx.GetInstance(aFromMap);
      AlfaInstance toMap = (AlfaInstance)aCntx.GetInstance(aToMap);
      if (fromMap == null || toMap == null)
        throw new AlfaSolutionException(SolTr.Translate("The source map or target map does not exist."));

      AlfaStrArray relNames = new AlfaStrArray();
      // Flag 0 merges the X relations, 1 the Y relations, and 2 both. Any other value adds
      // nothing.
      switch (aFlag)
      {
        case 0: // Add X
          {
            relNames.Add("XObjects1");
            relNames.Add("XObjects2");
          }
          break;
        case 1: // Add Y
          {
            relNames.Add("YObjects1");
            relNames.Add("YObjects2");
          }
          break;
        case 2: // Merge/Add both X and Y axies, but not relational items
          {
            relNames.Add("XObjects1");
            relNames.Add("XObjects2");
            relNames.Add("YObjects1");
            relNames.Add("YObjects2");
          }
          break;
      }

      for (int i = 0; i < relNames.Count; i++)
      {
        string relName = relNames[i];
        AlfaRefArray fromRefs = aCntx.GetRefArrayValue(fromMap, relName);
        AlfaRefArray toRefs = aCntx.GetRefArrayValue(toMap, relName);
        for (int j = 0; j < fromRefs.Count; j++)
        {
          // Only references missing from the target are added, each to both the axis relation and
          // its "Refs" counterpart.
          if (!toRefs.Contains(fromRefs[j]))
          {
            aCntx.AddRelation(toMap.Reference, relName, fromRefs[j]);
            aCntx.AddRelation(toMap.Reference, relName + "Refs", fromRefs[j]);
          }
        }
      }
    }

    public void SetAspectFilter()
    {
      if (AlfaDataSet.IsNullOrEmpty(dsStates))
        return;
      if (aspects.Count == 0)
        return;

      // A row is kept when it shares at least one aspect with the map's Aspects setting. Rows
      // without aspects have an empty intersection and are removed, unlike in ClearAspects.
      for (int i = dsStates.Count - 1; i >= 0; i--)
      {
        AlfaRefArray bsAspects = new AlfaRefArray(dsStates.GetString(i, "AspectRef"), ',');
        AlfaRefArray result = bsAspects.Intersection(aspects);
        if (result.Count == 0)
          dsStates.Rows.RemoveAt(i);
      }
    }

    /// <summary>
    /// This is used as a view size full search implementation. The xSearchRefs are references from strategic successors.
    /// </summary>
    /// <param name="ds"></param>
    /// <param name="xSearchRefs"></param>
    /// <param name="ySearchRefs"></param>
    public void FilterFullSearch(AlfaDataSet ds, AlfaRefArray xSearchRefs, AlfaRefArray ySearchRefs)
    {
      // An empty search array leaves that axis unrestricted. A row must pass both non-empty arrays
      // to stay.
      for (int i = ds.Count - 1; i >= 0; i--)
      {
        if (xSearchRefs.Count > 0 && !xSearchRefs.Contains(ds.GetReference(i, "XObject")))
          ds.Rows.RemoveAt(i);
        else if (ySearchRefs.Count > 0 && !ySearchRefs.Contains(ds.GetReference(i, "YObject")))
          ds.Rows.RemoveAt(i);
      }
    }

    /// <summary>
    /// This function is used when moving or copying a virtual ICT object to another ITMap
    /// The object of the business support must be a virtual ICT object
    /// </summary>
    /// <param name="aStateRef"></param>
    /// <param name="aNewObj">Should be a class derived from ICTObject</param>
    public void ReplaceVirtualObject(AlfaReference aStateRef, AlfaReference aNewObj)
    {
      if (AlfaDataSet.IsNullOrEmpty(dsStates))
        return;
      int row = dsStates.Rows.IndexOf(aStateRef);
      if (row == -1)
        throw new AlfaSolutionException(SolTr.Translate("Cannot find the business support."));

      AlfaReference xRef = dsStates.GetReference(row, "XObject");
      AlfaReference yRef = dsStates.GetReference(row, "YObject");
      if (xRef.IsEmpty || yRef.IsEmpty)
        throw new AlfaSolutionException(SolTr.Translate("The business support does not have an X-object or Y-object defined."));
      // The header row indexes are taken from the displayed datasets and passed to CanAddObject as
      // row (Y) and column (X).
      int yRow = YObjects.Rows.IndexOf(yRef);
      int xRow = XObjects.Rows.IndexOf(xRef);

      AlfaReference refObj = cntx.GetRefValue(aStateRef, "Object");
      if (cntx.GetClassName(refObj) != "ICTObjectVirtual")
        throw new AlfaSolutionException(SolTr.Translate("The operation is only allowed for virtual objects."));

      // Throws if the user cannot edit the support or a support with the same properties and the
      // new object already exists.
      CanAddObject(aStateRef, aNewObj, yRow, xRow);

      AlfaClass supportClass = cntx.FindClassById(aStateRef.ClassId);
      // Every support of the same class that points at the virtual object is read before the
      // update, so their references are still known for refreshing mandates after the direct SQL
      // changes OBJECT.
      AlfaSql sql = new AlfaSql(supportClass.Name, "");
      sql.Where = "Object = '" + refObj + "'";
      AlfaDataSet stateDs = cntx.GetDataSet(sql);

      string strCmd = string.Format("UPDATE {0} SET OBJECT = '{1}' WHERE OBJECT = '{2}'", supportClass.DBTableName, aNewObj, refObj);
      cntx.ModelSource.ExecuteNativeSqlDirect(strCmd, true);

      for (int i = 0; i < stateDs.Count; i++)
        cntx.ModelSource.UpdateInstanceMandate(stateDs[i].Reference);
    }

    public void CanAddObject(AlfaReference aStateRef, AlfaReference anObjRef, int aRow, int aCol)
    {
      // Returns silently when no states are loaded. Otherwise it throws for a missing row, missing
      // edit permission, or a duplicate support. An empty object reference means the support's
      // current object.
      if (AlfaDataSet.IsNullOrEmpty(dsStates))
        return;
      string className = cntx.GetClassName(aStateRef);
      int iRow = dsStates.Rows.IndexOf(aStateRef);
      if (iRow == -1)
        throw new AlfaSolutionException(SolTr.Translate("The object cannot be found."));
      if (anObjRef.IsEmpty)
        anObjRef = dsStates.GetReference(iRow, "Object");

      if (new AlfaInstanceAccessor(cntx.ModelSource).GetInstanceForEdit(aStateRef, true) == null)
        throw new AlfaSolutionException(SolTr.Translate("You do not have the access permissions required to move the selected object."));

      DateTime aStart = DateTime.MinValue;
      DateTime anEnd = DateTime.MinValue;
      // Strategic supports are compared without dates; the other classes use the row's start and
      // end dates.
      if (aStateRef.ClassId != iSBS)
      {
        aStart = dsStates.GetDate(iRow, "StartDate");
        anEnd = dsStates.GetDate(iRow, "EndDate");
      }
      AlfaReference xRef = XObjects[aCol].Reference;
      AlfaReference yRef = YObjects[aRow].Reference;
      AlfaRefArray aspectRefs = new AlfaRefArray(dsStates.GetString(iRow, "AspectRef"), ',');
      AlfaReference projRef = AlfaReference.Empty;
      // The owner reference used in the duplicate check depends on the support class. Classes not
      // listed here use an empty owner.
      switch (className)
      {
        case "SolutionBusinessSupport":
          projRef = cntx.GetRefValue(MapRef, "Project"); // This function is defined on Map only not on BusinessSupportMap or Solution Map
          break;
        case "StrategicBusinessSupport": // includes the cases of SubSoltuionPhase
          projRef = cntx.GetRefValue(MapRef, "ITStrategy");
          if (projRef.IsEmpty)
            projRef = cntx.GetRefValue(aStateRef, "ITStrategy");
          break;
        case "TacticalBusinessSupport":
          projRef = cntx.GetRefValue(MapRef, "ITMasterPlan");
          break;
      }

      if (BusinessSupportManager.BusinessSupportExists(cntx, className, projRef, anObjRef, xRef, yRef, aStart, anEnd, aspectRefs))
        throw new AlfaSolutionException(SolTr.Translate("A business support with the same properties already exists."));
    }

    public void CanCreateOperationalBusinessSupport(AlfaReference aStateRef)
    {
      // Throws for an empty map, an unknown support, or a virtual ICT object. An ICT object must
      // have at least one application whose state is not like the retired state name.
      if (AlfaDataSet.IsNullOrEmpty(dsStates))
        throw new AlfaSolutionException(SolTr.Translate("The mater plan map is empty."));
      int iRow = dsStates.Rows.IndexOf(aStateRef);
      if (iRow == -1)
        throw new AlfaSolutionException(SolTr.Translate("The business support cannot be found."));
      AlfaReference objRef = dsStates.GetReference(iRow, "Object");
      string className = cntx.GetClassName(objRef);
      if (className == "ICTObjectVirtual")
        throw new AlfaSolutionException(SolTr.Translate("It is not meaningful to change a virtual ICT object into an operational business support."));
      if (className == "ICTObject")
      {
        string retState = ObjectStateManager.GetRetiredStateName(cntx);
        AlfaSql sql = new AlfaSql("Application", "Name,ShortName,Version", "Name,ShortName,Version");
        sql.Where = "(AND ICTObject Contains '" + objRef + "' ObjectState not like '" + retState + "')";
        if (cntx.GetDataSet(sql).Count == 0)
          throw new AlfaSolutionException(SolTr.Translate("The ICT object does not have active or planned applications."));
      }
    }

    public void CreateDemand(AlfaReference aDemandRef, AlfaRefArray bsRefs)
    {
      // Reads demand, headers, object and service functions for all supports at once. A count
      // lower than the references given means some supports could not be read.
      AlfaDataSet ds = cntx.GetDataSet(bsRefs, "Demand,XObject,YObject,Object,BusinessServices.Function", "");
      cntx.SetTrLock("BusinessSupportDemand");
      if (ds.Count != bsRefs.Count)
        throw new AlfaSolutionException(SolTr.Translate("The selected business supports cannot be found. Some of their associated objects have been deleted."));
      // Every support is checked before anything is changed, so one support already tied to a
      // demand aborts the whole call.
      for (int i = 0; i < ds.Count; i++)
      {
        if (!ds.GetReference(i, "Demand").IsEmpty)
          throw new AlfaSolutionException(SolTr.Translate("The action you are attempting is not allowed. Some of the selected business supports are already attached to the demand."));
      }

      AlfaRefArray objRefs = new AlfaRefArray();
      // Adjoin collects each reference only once across all supports; two supports with the same X
      // object yield one DemandArch for it. Each support is linked to the demand in the same loop.
      for (int i = 0; i < ds.Count; i++)
      {
        AlfaReference refObj = ds.GetReference(i, "XObject");
        objRefs.Adjoin(refObj);
        refObj = ds.GetReference(i, "YObject");
        objRefs.Adjoin(refObj);
        refObj = ds.GetReference(i, "Object");
        objRefs.Adjoin(refObj);
        AlfaRefArray functionRefs = ds.GetRefArray(i, "BusinessServices.Function");
        for (int j = 0; j < functionRefs.Count; j++)
          objRefs.Adjoin(functionRefs[j]);
        objRefs.Adjoin(ds[i].Reference);
        cntx.AddRelation(ds[i].Reference, "Demand", aDemandRef);
      }
      for (int i = 0; i < objRefs.Count; i++)
      {
        AlfaInstance demFilter = (AlfaInstance)Cntx.CreateInstance("DemandArch");
        demFilter.PutValue("Demand", aDemandRef);
        demFilter.PutValue("Object", objRefs[i]);
      }
    }

    public bool IsXObjectMoveable()
    {
      // An axis is moveable when the map definition does not sort axes, or when the class entry
      // has no sort properties. A missing entry counts as not moveable. Read skips sorting for
      // moveable axes.
      if (!mapDef.SortAxis)
        return true;

      AlfaClassEntry entry = null;
      if (xClass.Equals("Domain"))
        entry = mapDef.GetClassEntry("Domain");
      else
        entry = mapDef.GetClassEntry("BusinessProcess");
      bool bResult = false;
      if (entry != null && entry.SortProps == "")
        bResult = true;
      return bResult;
    }

    public bool IsYObjectMoveable()
    {
      if (!mapDef.SortAxis)
        return true;

      AlfaClassEntry entry = null;
      if (yClass == "Product")
        entry = mapDef.GetClassEntry("MarketProduct");
      else
        entry = mapDef.GetClassEntry("OrgaUnit");
      bool bResult = false;
      if (entry != null && entry.SortProps == "")
        bResult = true;
      return bResult;
    }

    public static string GetAxisClassCaption(IAlfaContext aCntx, string anAxisClass)
    {
      // Axis names other than the four listed fall back to the BusinessProcess caption.
      string className = "BusinessProcess";
      switch (anAxisClass)
      {
        case "Process":
          className = "BusinessProcess";
          break;
        case "Product":
          className = "MarketProduct";
          break;
        case "Domain":
          className = "Domain";
          break;
        case "Organization":
          className = "OrgaUnit";
          break;
      }
      return CommonUtil.GetClassTrCaption(aCntx, className);
    }

    public static AlfaDataSet GetAspectsDataSet(IAlfaContext aCntx, AlfaStrArray aspectClasses)
    {
      // Returns null for an empty class list. Each entry is split into class name and optional
      // stereotype. Classes without a table or short name, and stereotype entries for classes
      // without a Stereotype property, are skipped.
      if (aspectClasses.Count == 0)
        return null;

      string strCmd = "";
      AlfaDataSet ds = aCntx.CreateDataSet("", "");
      ds.AddColumn("ShortName", AlfaValueType.String);
      ds.AddColumn("ClassName", AlfaValueType.String);

      for (int i = 0; i < aspectClasses.Count; i++)
      {
        string stereotype = "";
        string className = AlfaClass.ParseClassName(aspectClasses[i], ref stereotype);
        AlfaClass cntxClass = aCntx.FindClassByName(className);
        if (cntxClass == null || !cntxClass.HasTable || !cntxClass.HasProperty("ShortName"))
          continue;

        if (stereotype != "" && !cntxClass.HasProperty("Stereotype"))
          continue;

        strCmd = "";
        if (stereotype != "")
          strCmd = string.Format("AND {0} = N'{1}' ", cntxClass.DBFieldName("Stereotype"), SqlText(stereotype));
        // Lists each distinct object of the class that is the target of any Aspects relation,
        // ordered by short name.
        string sqlStr = string.Format(@"SELECT DISTINCT C1.REFSTR AREF, C1.SHORTNAME ShortName FROM RELATIONS R1, {0} C1 WHERE R1.PROPERTY = N'Aspects' AND R1.TOREF = C1.REFSTR {1} ORDER BY C1.SHORTNAME", cntxClass.DBTableName, strCmd);
        AlfaDataSet compDs = aCntx.ModelSource.GetDataSetSql(sqlStr);

        if (AlfaDataSet.IsNullOrEmpty(compDs))
          continue;
        compDs.AddColumn("ClassName", AlfaValueType.String);
        // ClassName holds the translated class caption, and the row reference comes from AREF.
        compDs.SetColumnValue("ClassName", Tr.TranslateMM(cntxClass.Caption));
        compDs.SetRowReferenceFromColumn("AREF");
        compDs.RemoveColumn("AREF");
        ds.AddDataSet(compDs);
      }

      // Outside client mode, the short name and class caption are joined into ShortName with two
      // tabs between them.
      if (AlfaRunTimeEnv.AlfaMode != AlfaMode.Client)
        ds.JoinColumns("ShortName,ClassName", "ShortName", "\t\t");
      return ds;
    }
  }
}
