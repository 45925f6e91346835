using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

using QuanoLix;
using AlfaCore;
using PrideRen;
using ITPlan.CustomReportHandlers.DevExpress;

namespace ITPlanSolution
{
    /// <summary>
    /// Contains specific code for handling pivot tables. In order to use it,
    /// create an instance of this class, and assign it to a presentation object global property. The properly named property is
    /// [SolutionRuleTag.PresentationObjectCode].[SolutionRuleTag.LocalVariableName]. For instance:
    /// avpiMyCube.PivotTableMgr = new PivotTableManager(this.Cntx);
    /// where "avpiMyCube" is the window name, and the "PivotTableMgr" is the [SolutionRuleTag.LocalVariableName]
    /// of the [PresentationObjectCode].
    /// When [PrideRen.AlfaPresentationObject.IsButtonEnabled] on the [PrideRen.AlfaPresentationObject],
    /// call [PrideRen.AlfaPresentationObject.DoHandlePivotTableButtonEnable]. To handle a pivot table button clicked, call
    /// [PrideRen.AlfaPresentationObject.HandleButtonClickPivotTable].
    /// A sample rule is ITestPicture.IsButtonEnabled_MRUListView(anObject, args, reply);
    /// This class manages all operations related to custom pivot table reports with Excel as BI component.
    /// </summary>
    public class PivotTableManager
    {
        /// <summary>
        /// Specifies the class name used by all instances holding user-defined pivot grid reports.
        /// </summary>
        public const string SettingsClass = "PivotTableSettings";

        /// <summary>
        /// Specifies the class name used by all instances holding user-defined (DevExpress) pivot grid layouts.
        /// Each instance will store a serialization of a [DevExpressLayoutData] object, which is used
        /// when redrawing the DevExpress view.
        /// </summary>
        public const string LayoutSettingsClassName = "DevExpressPivotTableSettings";

        /// <summary>
        /// Indicates the type of connection to the data source used by the pivot grid.
        /// </summary>
        public enum PivotConnectionType
        {
            /// <summary>
            /// Undefined.
            /// </summary>
            None = 0,
            /// <summary>
            /// To be used for data sources of type [PivotDataSourceType.RD].
            /// </summary>
            Odbc = 1,
            /// <summary>
            /// To be used for data sources of type [PivotDataSourceType.XML].
            /// </summary>
            OleDb = 2,
            /// <summary>
            /// To be used for data sources of type [PivotDataSourceType.MDX].
            /// </summary>
            Sql = 3
        }

        /// <summary>
        /// Indicates the type of data source supported by the pivot grid.
        /// </summary>
        public enum PivotDataSourceType
        {
            /// <summary>
            /// Indicates a data source obtained by executing an SQL query. This type of
            /// data source usually uses [PivotTableManager.PivotConnectionType.Odbc] for initial
            /// access to the client data.
            /// </summary>
            XML = 1,
            /// <summary>
            /// Indicates a data source obtained by executing an MDX query against an OLAP
            /// database (BI Tool). This type of data source usually uses
            /// [PivotTableManager.PivotConnectionType.OleDb] for initial access to the client data.
            /// </summary>
            MDX = 2,
            /// <summary>
            /// Indicates a data source of raw, flat data, usually a SQL query.
            /// </summary>
            RD = 3
        }

        /// <summary>
        /// Defines the button names in the Pivot Report's LayoutProperty which concern the DevExpress controls
        /// and therefore are to be updated with the current state of the controls on DesignerMode=False+ReadOnlyButtons.
        /// Must stay consistent with the XML file in the LayoutProperty. The individualized checkbox button properties (e.g., "PivotShowFieldHeaders")
        /// are sufficient for maintaining consistency when the control's DesignerMode is true.
        /// </summary>
        private readonly static string[] _devExpressButtonNames = new[] { "ShowElements", ButtonShowTableCustomizer, ButtonShowChartCustomizer, "Export" };
        /// <summary>
        /// The name of the table customization toggle.
        /// </summary>
        public const string ButtonShowTableCustomizer = "ShowTableCustomizer";
        /// <summary>
        /// The name of the chart customization toggle.
        /// </summary>
        public const string ButtonShowChartCustomizer = "ShowChartCustomizer";

        private IAlfaContext cntx;
        private int userDefCount;
        private CustomPivotTableDef designDef;

        /// <summary>
        /// Uniquely identifies the report for which the view layout is created. Typically we use the serialization of the artifact reference. 
        /// </summary>
        private string reportId = "";
        private AlfaReference currUserDefRef = AlfaReference.Empty;
        private string currUserDef = "";

        //pivot layout data manager; used in its serialized form for saving and restoring layout data
        public DevExpressLayoutData CurrentLayoutData { get; set; }

        /// <summary>
        /// Creates a new instance of the class.
        /// </summary>
        /// <param name="aCntx">An [AlfaContext] instance.</param>
        public PivotTableManager(IAlfaContext aCntx)
        {
            cntx = aCntx;
        }

        /// <summary>
        /// Retrieves the [IAlfaContext] past in the constructor.
        /// </summary>
        public IAlfaContext Cntx
        {
            get { return cntx; }
        }


        /// <summary>
        /// Used at design time. If not null, it indicates a design time operation. Holds the current design definition of the pivot table.
        /// </summary>

        public CustomPivotTableDef DesignDef
        {
            get { return designDef; }
            set { designDef = value; }
        }

        public CustomPivotTableDef CurrentTableDef { get; set; }

        /// <summary>
        /// Lists names of buttons that need to be created and maintained at run-time on the corresponding view. The names are expected
        /// to appear in the currently active localized LayoutProperty XML definition. The same names are expected to appear in the list of
        /// active actions defined in the corresponding BehaviorDef.
        /// </summary>
        public IEnumerable<string> DevExpressCheckableButtonNames => DevExpressLayoutData.HideableItems;

        /// <summary>
        /// Retrieves the [PivotTableSettings] or [DevExpressPivotTableSettings] instance identification.
        /// </summary>
        public string ReportId
        {
            get { return reportId; }
            set { reportId = value; }
        }

        /// <summary>
        /// Provides catogory name which the chart will use as caption if explicit caption is not provided.
        /// </summary>
        public string SuggestedCaption { get; set; }

        /// <summary>
        /// Retrieves the reference to the current user definition of the report, if any.
        /// </summary>
        public AlfaReference CurrUserDefRef { get { return currUserDefRef; } set { currUserDefRef = value; } }

        /// <summary>
        /// Retrieves the XML content of the current user definition of the report, if any.
        /// </summary>
        public string CurrUserDef { get { return currUserDef; } set { currUserDef = value; } }


		public bool IsWinExpandWithEmbeddedServer()
		{
			return false;
		}

		public string GetTmpPhysicalPath()
		{
			return AlfaRunTimeEnv.TmpPhysicalPath;
		}

		/// <summary>
		/// If we are running with embedded server return the url from Expand express manager, otherwise return "TmpRelativePath".
		/// </summary>
		/// <returns></returns>
		public string GetWebPath()
		{
            if (IsWinExpandWithEmbeddedServer())
            {
                return Cntx.ModelSource.ExpandManager.TestWebBaseUrl + "TestAA\\";
            }
            return AlfaRunTimeEnv.TmpRelativePath;
		}

        public string GetTmpRelativePath()
        {
			if (IsWinExpandWithEmbeddedServer())
			{
				return string.Concat("..\\TestAA\\");
			}
			return AlfaRunTimeEnv.TmpRelativePath;
		}

        public string GeneratePivotHtml(AlfaPresentationObject anObject, CustomPivotTableDef aDef)
        {
            string pivotFrame = "<html>\r\n<body><div style='width:100%;height:100%;overflow:hidden'>\r\n    <iframe id='_devExpressFrame' style='width:100%; height:100%;' src='DevExp.aspx'>frame content here</iframe>\r\n\t</div>\r\n</body>\r\n</html>";
            return pivotFrame;
        }

        /// <summary>
        /// Describes how to employ and work with running stored settings. Cf. PivotDevExpress.cs script section on running session and stored settings.
        /// </summary>
        /// <param name="anAlfaGlobalVars"></param>
        public void SetCurrentPivotViewLayout(AlfaGlobalVars anAlfaGlobalVars)
        {
            // A missing layout falls back to the shared default before its values are copied into
            // the adapter.
            if (CurrentLayoutData == null)
                CurrentLayoutData = DevExpressLayoutData.DefaultDevExpressLayoutData;
            var lay = CurrentLayoutData;
            var adapter = new DevExpressSettingsAdapter
            {
                DataSourceType = CurrentTableDef != null && CurrentTableDef.SourceType == PivotDataSourceType.RD ? "raw" : "cube",
                SerializedLayout = lay.SerializedLayout,
                VisibleItems = lay.VisibleItems.ToArray(),
                ChartHeight = lay.ChartHeight,
                ChartTypeIndex = lay.ChartTypeIndex,
                ShowChartDataLabels = lay.ShowChartDataLabels,
                ShowChartCrossHair = lay.ShowChartCrossHair,
                ShowChartToolTips = lay.ShowChartToolTips,
                CustomisedSeries = lay.CustomisedSeries,
                SQLQuery = CurrentTableDef?.QueryString,
                ConnectionString = BuildConnectionString(),
                SuggestedReportCaption = SuggestedCaption
            };

            if (CurrentTableDef != null && !string.IsNullOrEmpty(CurrentTableDef.BriritorRefFields))
            {
                // Field names are split on commas and trimmed, so "A, B" gives ["A","B"]. Empty
                // entries such as in "A,,B" are kept as empty strings.
                var refFields = CurrentTableDef.BriritorRefFields.Split(',')
                    .Select(f => f.Trim())
                    .ToArray();
                if (refFields.Length > 0)
                {
                    adapter.BriritorRefFields = refFields;
                }
            }
            // The adapter is shared under the key "DevExpressPivotLayout". SetDevExpressChartData,
            // GetDevExpressLayoutUpdates and the drill-down handler all read it back from there.
            anAlfaGlobalVars["DevExpressPivotLayout"] = adapter;
        }

        /// <summary>
        /// Updates the DevExpressSettingsAdapter memory structure with the current state of the pivot chart.
        /// </summary>
        /// <param name="anObject"></param>
        public void SetDevExpressChartData(IAlfaView anObject)
        {
            var adapter = anObject.Globals["DevExpressPivotLayout"] as DevExpressSettingsAdapter;
            // Chart values can only be copied into an adapter that SetCurrentPivotViewLayout
            // created earlier, so a missing adapter is an error rather than something to create
            // here.
            if (adapter == null)
                throw new AlfaSolutionException(SolTr.Translate("Pivot Grid global data collection was not found."));
            if (CurrentLayoutData == null)
                throw new AlfaSolutionException(SolTr.Translate("Current layout data has not been found."));
            adapter.ChartHeight = CurrentLayoutData.ChartHeight;
            adapter.ChartTypeIndex = CurrentLayoutData.ChartTypeIndex;
            adapter.ShowChartDataLabels = CurrentLayoutData.ShowChartDataLabels;
            adapter.ShowChartCrossHair = CurrentLayoutData.ShowChartCrossHair;
            adapter.ShowChartToolTips = CurrentLayoutData.ShowChartToolTips;
            adapter.CustomisedSeries = CurrentLayoutData.CustomisedSeries;
        }


        public void GetDevExpressLayoutUpdates(AlfaPresentationObject anObject)
        {
            if (CurrentLayoutData == null)//if we are here for no reason
                CurrentLayoutData = DevExpressLayoutData.DefaultDevExpressLayoutData;
            var lay = CurrentLayoutData;
            lay.VisibleItems = GetDevExpressVisileElementsNames(anObject);
            // This assumes SetCurrentPivotViewLayout has already stored the adapter in the
            // globals; the result of the cast is used without a null check.
            var adapter = anObject.Globals["DevExpressPivotLayout"] as DevExpressSettingsAdapter;
            lay.SerializedLayout = adapter.SerializedLayout;
            lay.CustomisedSeries = adapter.CustomisedSeries;
        }

        // Returns true if the button indicates an editing action.
        public static bool IsDevExpressEditAction(string aButtonName)
        {
            return (ButtonShowChartCustomizer.Equals(aButtonName) || ButtonShowTableCustomizer.Equals(aButtonName));
        }

        /// <summary>
        /// Reads the report's view definition and sets the internal [CurrentTableDef]. Call this method before
        /// generating the HTML and other tasks that need access to the current definition of the pivot table. The method internally
        /// uses [ReadXml] if the given report is a pivot table.
        /// To be called every time a report is run.
        /// </summary>
        /// <param name="aReport">The report to use.</param>
        public void SetCurrentPivotTableDef(AlfaReport aReport)
        {
            var def = new CustomPivotTableDef();
            var controls = aReport.ViewDef?.Controls;
            // Only the first control's XML is read. If there is no control or its XmlDef is empty,
            // CurrentTableDef is left null.
            CurrentTableDef = null;
            if (controls != null && controls.Count > 0)
            {
                var controlDef = controls[0];
                var objectDef = controlDef.XmlDef;
                if (!string.IsNullOrEmpty(objectDef))
                {
                    def.ReadXml(objectDef);
                    CurrentTableDef = def;
                }
            }
        }

        private string InitParamEncode(string aParam)
        {
            aParam = aParam.Replace("=", "|");
            aParam = aParam.Replace(",", "*");
            return aParam;
        }

        /// <summary>
        /// Creates an instance of the [PivotTableSettings] class, used to store ready and unready pivot table layouts.
        /// </summary>
        /// <returns>A temporary [AlfaInstance] instance of class [PivotTableSettings].</returns>
        public AlfaInstance CreateTmpSettingsInstance()
        {
            var cls = Cntx.ModelSource.FindClassByName(LayoutSettingsClassName);
            if (cls != null)
                return Cntx.CreateTmpInstance(cls.Name);
            return null;
        }

        /// <summary>
        /// Determines whether it is a design time operation.
        /// </summary>
        public bool IsDesignTime()
        {
            return designDef != null;
        }

        /// <summary>
        /// Increments and initializes certain local variables concerning the current pivot table.
        /// </summary>
        public void CheckUserPivotTableDefs()
        {
            // This selects the current user's layouts for this report, newest LastAccess first.
            // Index 0 is therefore the most recently used layout, and userDefCount records how
            // many exist. The count drives which Load, Clear and Remove buttons EnableButtons
            // allows.
            var cls = Cntx.ModelSource.FindClassByName(LayoutSettingsClassName);
            var user = Cntx.GetCurrentUser();
            // If the layout class, the user or reportId is missing, nothing runs, and userDefCount
            // and the current reference keep their earlier values.
            if (cls != null && user != null && !string.IsNullOrEmpty(reportId))
            {
                var uRef = new AlfaReference(reportId);
                AlfaSql sql = new AlfaSql(cls.Name, "", "LastAccess");
                sql.SortOrder = SqlSortOrder.Descending;
                sql.Where = string.Concat("(AND User Contains '", user.Reference, "' Report Contains '", uRef, "')");
                AlfaSql theSql = sql;
                AlfaDataSet ds = Cntx.GetDataSet(theSql);
                if (ds.Count > 0)
                {
                    AlfaReference defRef = ds[0].Reference; // the most recently accessed one belonging to the current user.
                    currUserDefRef = defRef;
                }
                else
                {
                    currUserDefRef = AlfaReference.Empty;
                    currUserDef = "";
                }
                userDefCount = ds.Count;
                // This always runs, even with no stored layouts. An empty reference resets
                // CurrentLayoutData to defaults, so a previous report's layout does not carry
                // over.
                SetCurrentPivotGridLayout(currUserDefRef);
            }
        }

        public void SetDevExpressPivotTableDefFromContext(AlfaGlobalVars anAlfaGlobalVars, IDictionary<string, object> aContext)
        {
            // Both keys must be present, otherwise the current state is kept unchanged.
            if (!aContext.ContainsKey(DevExpressReportContextPropNames.SerializedLayout)
                || !aContext.ContainsKey(DevExpressReportContextPropNames.UserDefRef))
                return;
            // Any failure while casting or deserializing is swallowed, leaving whatever state was
            // set before the throw. CurrentLayoutData may already have been replaced even though
            // the reference was not.
            try
            {
                var refString = (string)aContext[DevExpressReportContextPropNames.UserDefRef];
                var lay = DevExpressLayoutData.FromSerializedString((string)aContext[DevExpressReportContextPropNames.SerializedLayout]);
                CurrentLayoutData = lay;
                // This rebuilds the global adapter from the restored layout immediately, so the
                // view and the manager agree before any action is handled.
                SetCurrentPivotViewLayout(anAlfaGlobalVars);
                var uRef = new AlfaReference(refString);
                // The stored reference is adopted only if it is non-empty and still resolves to an
                // instance, so a layout deleted meanwhile is not reattached.
                if (!AlfaReference.IsNullOrEmpty(uRef) && Cntx.GetInstance(uRef) != null)
                    currUserDefRef = uRef;
            }
            catch
            {
                //ignore errors
            }
        }

        /// <summary>
        /// Creates/updates the context string to be passed along to AlfaViewIntegrated and then to the client interface.
        /// To be called at the beginning of handling every action.
        /// </summary>
        public string GetDevExpressPivotTableContext(AlfaPresentationObject anObject, AlfaReference anArtifactRef = null)
        {
            // Pending changes from the view are pulled into CurrentLayoutData first, so the
            // serialized layout reflects the client's latest state rather than the state of the
            // last load.
            GetDevExpressLayoutUpdates(anObject);
            var ret = new Dictionary<string, object>
            {
                { "reportId", reportId }, // this is the primary attribute to sort correct view action calls to appropriate reports on the server.
                { DevExpressReportContextPropNames.UserDefRef, currUserDefRef.ToRefString() },
                { DevExpressReportContextPropNames.SerializedLayout , CurrentLayoutData.ToSerializedString() }
            };
            if (anArtifactRef != null && !anArtifactRef.IsEmpty)
                ret["artifactRef"] = anArtifactRef.ToRefString();
            return AlfaJsonUtility.Serialize(ret);
        }
        /// <summary>
        /// We always have collection in Context, created in Client. In that case return current collection
        /// </summary>
        /// <param name="aView"></param>
        /// <returns></returns>
        public IDictionary<string, object> GetDevExpressReportContext(IAlfaView aView)
        {
            Dictionary<string, object> dict = null;
            var contextArgs = aView?.ContextArgs;
            if (!string.IsNullOrEmpty(contextArgs))
            {
                try
                {
                    dict = AlfaJsonUtility.Deserialize<Dictionary<string, object>>(contextArgs);
                }
                catch
                {
                    dict = new Dictionary<string, object>(); // Should be already there, and the client will just use its current values.
                }
            }
            else
            {
                dict = new Dictionary<string, object>(); // We do not at all know in what state the view was before; let the client use its current settings. 
            }
            return dict;
        }

        /// <summary>
        /// Uses the given user-defined layout stored in the class cf. [SettingsClass].
        /// </summary>
        /// <param name="aDefRef">The reference to a user-defined layout stored in the class cf. [SettingsClass].</param>
        public void SetCurrentPivotGridLayout(AlfaReference aDefRef)
        {
            // Content that fails to deserialize falls back to the default layout instead of
            // throwing, while currUserDefRef still points to the stored instance.
            if (!aDefRef.IsEmpty)
            {
                currUserDefRef = aDefRef;
                currUserDef = Cntx.GetStrValue(currUserDefRef, "Content");
                try
                {
                    var lay = DevExpressLayoutData.FromSerializedString(currUserDef);
                    CurrentLayoutData = lay;
                }
                catch (Exception)
                {
                    // This means we have found an old kind of layout setting or something went wrong. Whatever the case, we reset to defaults.
                    CurrentLayoutData = DevExpressLayoutData.DefaultDevExpressLayoutData;
                }
            }
            else
            {
                CurrentLayoutData = DevExpressLayoutData.DefaultDevExpressLayoutData;
            }
        }



        /// <summary>
        /// Uses the given user-defined layout stored in the class cf. [SettingsClass].
        /// </summary>
        /// <param name="aRef">The reference to a user-defined layout stored in the class cf. [SettingsClass].</param>
        public void SetCurrentUserPivotTableDef(AlfaReference aRef)
        {
            if (!aRef.IsEmpty)
            {
                currUserDefRef = aRef;
                currUserDef = Cntx.GetStrValue(currUserDefRef, "XmlDef");
            }
            else
            {
                currUserDefRef = AlfaReference.Empty;
                currUserDef = "";
            }
        }
        public void UpdateCurrentLastAccess()
        {
            //we only want to update the user defn
            if (!currUserDefRef.IsEmpty)
            {
                var inst = Cntx.GetInstanceForUpdate(currUserDefRef);
                if (inst != null)
                    inst.PutValue("LastAccess", DateTime.UtcNow);
            }
        }

        /// <summary>
        /// Charges the action with a dataset used to display the reference image records. SelectorInfo object in the given object should have been allocated.
        /// </summary>
        /// <param name="anObject"></param>
        /// <param name="anInfo"></param>
        public void HandleDevExpressPivotDrillDownAction(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            var adapter = anObject.Globals["DevExpressPivotLayout"] as DevExpressSettingsAdapter;
            if (adapter == null || anInfo.SelectorInfo == null)
                return;
            // The drill-down references are taken and cleared in one call, so a repeated action
            // without a new selection returns early here.
            var refs = adapter.GetAndClearDrillDownRefs();
            if (refs == null || refs.Count == 0)
                return;

            try
            {
                // Unresolvable references give no images; if none resolve, the selector is left
                // without a dataset.
                var refImage = Cntx.ModelSource.GetRefImages(refs, " ");
                if (refImage.Count == 0)
                    return;

                AlfaDataSet data = Cntx.CreateDataSet(string.Empty, string.Empty);
                data.AddColumn("Description", AlfaValueType.String, false);
                data.Info = new AlfaDataSetInfo();
                data.Info.CreateColInfo(SolTr.Translate("Description"), data.GetColIndex("Description"), 100);

                foreach (AlfaRefImage item in refImage.Cast<AlfaRefImage>())
                {
                    // Each row is keyed by the record's reference, so choosing a row gives
                    // navigation a target.
                    AlfaDataSetRow row = data.AddEmptyRow(item.Reference);
                    data.SetValue(row, "Description", item.Image);
                }

                anInfo.SelectorInfo.DataSet = data;
                anInfo.SelectorInfo.Caption = SolTr.Translate("Navigate");
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Error);
            }
        }

        public void HandleDevExpressPivotDrillDownNavigation(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            // Navigation is posted only for a single target: either an explicit reference or a
            // block with exactly one entry.
            if (!anInfo.Reference.IsEmpty || anInfo.RefBlock.Count == 1)
                anInfo.PostNavigation = true;
            // The dataset is cleared so the selector's list is not carried into the navigation.
            anInfo.DataSet = null;
        }

        public void InitializePresentationObjectButtons(AlfaPresentationObject anObject)
        {
            EnableButtons(anObject);
            ShowButtons(anObject);
            SetCheckedButtons(anObject);
            // The tag is set last, after the button states reflect the current layout.
            anObject.Tag = "DevExpressPivotLayout";
        }

        private void EnableButtons(AlfaPresentationObject anObject)
        {
            // Every button is enabled first, so the checks below only ever turn buttons off.
            anObject.EnableAllButtons(true);
            // With no stored layouts, load, clear and remove are all disabled. With exactly one,
            // only load is disabled, since that single layout is already the current one after
            // CheckUserPivotTableDefs. Any other count leaves everything enabled.
            if (userDefCount == 0)
            {
                anObject.EnableButton("LoadPivotTable", false);
                anObject.EnableButton("ClearPivotTable", false);
                anObject.EnableButton("RemovePivotTable", false);
            }
            else if (userDefCount == 1)
            {
                anObject.EnableButton("LoadPivotTable", false);
            }
        }

        /// <summary>
        /// Makes the DevExpress related buttons that exist on the given object visible.
        /// </summary>
        /// <param name="anObject"></param>
        private void ShowButtons(AlfaPresentationObject anObject)
        {
            // Only buttons that actually exist on the view are made visible; missing names are
            // skipped.
            foreach (var button in from b in _devExpressButtonNames.Select(anObject.FindButtonByName) where b != null select b)
            {
                button.Visible = true;
            }
        }

        /// <summary>
        /// Indecates the toggle state for the modifier action.
        /// For instance, whether or not to show field headers, or the field list button.
        /// </summary>
        /// <param name="anObject"></param>
        private void SetCheckedButtons(AlfaPresentationObject anObject)
        {
            if (CurrentLayoutData != null)
            {
                // With a layout present, a checkable button is checked only if its name is in
                // VisibleItems. Without one, every button is checked. Buttons absent from the view
                // are skipped.
                foreach (var button in from b in DevExpressCheckableButtonNames.Select(anObject.FindButtonByName) where b != null select b)
                {
                    button.Checked = CurrentLayoutData.VisibleItems.Contains(button.Name);
                }
            }
            else //Nothing special
            {
                foreach (var button in from b in DevExpressCheckableButtonNames.Select(anObject.FindButtonByName) where b != null select b)
                {
                    button.Checked = true;
                }
            }

        }

        /// <summary>
        /// Retrieves a dataset with information on user-defined pivot tables.
        /// These are pivot tables that are based on the Excel PivotTable technology, which is available only from BI tools
        /// like Analysis Service.
        /// </summary>
        public AlfaDataSet GetUserPivotTableDefs()
        {
            AlfaDataSet data = Cntx.CreateDataSet();
            data.AddColumn("Name", AlfaValueType.String, false);

            var cls = Cntx.ModelSource.FindClassByName(SettingsClass);
            var user = Cntx.GetCurrentUser();
            if (cls != null && user != null && !string.IsNullOrEmpty(reportId))
            {
                var uRef = new AlfaReference(reportId);
                AlfaSql sql = new AlfaSql(cls.Name, "Name", "Name");
                // This filters on Query, while the layout queries filter on Report; the two
                // classes link to the report through different relations.
                sql.Where = string.Concat("(AND User Contains '", user.Reference, "' Query Contains '", uRef, "')");
                AlfaSql theSql = sql;

                data = Cntx.GetDataSet(theSql);
            }

            // Column info is set in both branches, so callers always get a captioned Name column,
            // empty when the query was skipped.
            data.Info = new AlfaDataSetInfo();
            data.Info.CreateColInfo(SolTr.Translate("Name"), data.GetColIndex("Name"));

            return data;
        }

        /// <summary>
        /// Collects the list of stored layouts from the system.
        /// </summary>
        /// <returns></returns>
        public AlfaDataSet GetDevExpressUserStoredLayouts()
        {
            AlfaDataSet data = Cntx.CreateDataSet();
            data.AddColumn("Name", AlfaValueType.String, false);

            var cls = Cntx.ModelSource.FindClassByName(LayoutSettingsClassName);
            var user = Cntx.GetCurrentUser();
            if (cls != null && user != null && !string.IsNullOrEmpty(reportId))
            {
                var uRef = new AlfaReference(reportId);
                AlfaSql sql = new AlfaSql(cls.Name, "Name", "Name");
                sql.Where = string.Concat("(AND User Contains '", user.Reference, "' Report Contains '", uRef, "')");
                AlfaSql theSql = sql;

                data = Cntx.GetDataSet(theSql);
            }

            data.Info = new AlfaDataSetInfo();
            data.Info.CreateColInfo(SolTr.Translate("Name"), data.GetColIndex("Name"));

            return data;

        }


        private string GetUserPivotTableDef(AlfaPresentationObject anObject)
        {
            var cls = Cntx.ModelSource.FindClassByName(SettingsClass);

            if (cls == null)
                return "";
            var user = Cntx.GetCurrentUser();
            if (user == null)
                return "";
            if (string.IsNullOrEmpty(reportId))
                return "";
            var uRef = new AlfaReference(reportId);

            AlfaSql sql = new AlfaSql(cls.Name, "XmlDef");
            sql.Where = string.Concat("(AND User Contains '", user.Reference, "' Query Contains '", uRef, "')");
            AlfaSql theSql = sql;

            AlfaDataSet ds = Cntx.GetDataSet(theSql);
            if (ds.Count == 0)
                return "";
            return ds.GetString(0, "XmlDef");
        }

        public void SaveCurrentPivotTableDef(AlfaReference aRef, string aName)
        {
            if (CurrentLayoutData == null)
                return;
            SaveDevExpressPivotTableLayout(aRef, aName, CurrentLayoutData.ToSerializedString());
        }

        public void SaveDevExpressPivotTableLayout(AlfaReference aRef, string aName, string aLayout)
        {
            var cls = Cntx.ModelSource.FindClassByName(LayoutSettingsClassName);
            if (cls == null)
                throw new AlfaSolutionException(SolTr.Translate("Class was not found: ") + LayoutSettingsClassName);
            var user = Cntx.GetCurrentUser();
            if (user == null)
                throw new AlfaSolutionException(SolTr.Translate("Current user is not known."));
            if (string.IsNullOrEmpty(reportId))
                throw new AlfaSolutionException(SolTr.Translate("No report definition."));
            var uRef = new AlfaReference(reportId);

            // The create-or-update and the Content and LastAccess writes commit together.
            // EndTransaction receives false on an exception or when the instance is not found. The
            // early return still goes through finally, with success left false.
            Cntx.StartTransaction();
            bool success = false;
            bool addUserDef = false;
            try
            {
                AlfaInstance def = null;
                // An empty reference means "save as new". The instance is linked to this report
                // and user so the queries in CheckUserPivotTableDefs and
                // GetDevExpressUserStoredLayouts find it. A blank name is stored as "Unknown".
                if (aRef.IsEmpty)
                {
                    def = Cntx.CreateInstance(cls.Name);
                    Cntx.AddRelation(def.Reference, "Report", uRef);
                    Cntx.AddRelation(def.Reference, "User", user.Reference);
                    if (string.IsNullOrEmpty(aName))
                        aName = "Unknown";
                    def.PutValue("Name", aName);
                    aRef = def.Reference;
                    addUserDef = true;
                }
                else
                    def = Cntx.GetInstanceForUpdate(aRef);
                if (def == null)
                    return;

                string content = aLayout;
                def.PutValue("Content", content);
                def.PutValue("LastAccess", DateTime.UtcNow);

                // The saved layout becomes the current one, so later LastAccess updates and
                // context strings refer to it.
                currUserDefRef = aRef;
                currUserDef = content;

                success = true;
            }
            finally
            {
                Cntx.EndTransaction(success);
                // The count is increased only after a committed insert; an update of an existing
                // layout leaves it unchanged.
                if (success && addUserDef)
                    userDefCount++;
            }
        }

        public void ClearUserPivotTableDef(AlfaPresentationObject anObject)
        {
            var cls = Cntx.ModelSource.FindClassByName(SettingsClass);

            if (cls == null)
                return;
            var user = Cntx.GetCurrentUser();
            if (user == null)
                return;
            if (string.IsNullOrEmpty(reportId))
                return;
            var uRef = new AlfaReference(reportId);

            AlfaSql sql = new AlfaSql(cls.Name, "XmlDef");
            sql.Where = string.Concat("(AND User Contains '", user.Reference, "' Query Contains '", uRef, "')");
            AlfaSql theSql = sql;

            AlfaDataSet ds = Cntx.GetDataSet(theSql);
            if (ds.Count == 0)
                return;

            Cntx.StartTransaction();
            bool success = false;
            try
            {
                // All matching settings rows for this user and report are removed in one
                // transaction. The in-memory state is reset only after a successful commit.
                for (int i = 0; i < ds.Count; i++)
                {
                    Cntx.DeleteInstance(ds[i].Reference);
                }
                success = true;
            }
            finally
            {
                Cntx.EndTransaction(success);
                if (success)
                {
                    userDefCount = 0;
                    currUserDefRef = AlfaReference.Empty;
                    currUserDef = "";
                }
            }
        }
        public void ClearDevExpressStoredLayouts(AlfaPresentationObject anObject)
        {
            var cls = Cntx.ModelSource.FindClassByName(LayoutSettingsClassName);

            if (cls == null)
                return;
            var user = Cntx.GetCurrentUser();
            if (user == null)
                return;
            if (string.IsNullOrEmpty(reportId))
                return;
            var uRef = new AlfaReference(reportId);

            AlfaSql sql = new AlfaSql(cls.Name, string.Empty);
            sql.Where = string.Concat("(AND User Contains '", user.Reference, "' Report Contains '", uRef, "')");
            AlfaSql theSql = sql;

            AlfaDataSet ds = Cntx.GetDataSet(theSql);
            if (ds.Count == 0)
                return;

            Cntx.StartTransaction();
            bool success = false;
            try
            {
                // This works like ClearUserPivotTableDef, but for the layout class filtered by
                // Report.
                for (int i = 0; i < ds.Count; i++)
                {
                    Cntx.DeleteInstance(ds[i].Reference);
                }
                success = true;
            }
            finally
            {
                Cntx.EndTransaction(success);
                if (success)
                {
                    userDefCount = 0;
                    currUserDefRef = AlfaReference.Empty;
                    currUserDef = "";
                }
            }
        }


        public void RemoveUserPivotTableDefs(AlfaRefArray refs)
        {
            var cls = Cntx.ModelSource.FindClassByName(LayoutSettingsClassName);
            if (cls == null)
                return; // were not to remove anything

            // The input array is copied first so that the class filter does not change the
            // caller's array.
            AlfaRefArray arr = new AlfaRefArray(refs);
            // After this filter only references of the layout class should remain. Whether "false"
            // keeps or removes that class depends on RemoveIfClass, so an empty result simply
            // means there is nothing to delete.
            arr.RemoveIfClass(cls.Id, false);
            if (arr.Count == 0)
                return;

            Cntx.StartTransaction();
            bool success = false;
            try
            {
                for (int i = 0; i < arr.Count; i++)
                {
                    Cntx.DeleteInstance(arr[i]);
                }
                success = true;
            }
            finally
            {
                Cntx.EndTransaction(success);
                if (success)
                {
                    // If the active layout was among those deleted, the current reference and
                    // content are cleared so nothing points at a deleted instance.
                    if (arr.Contains(currUserDefRef))
                    {
                        currUserDefRef = AlfaReference.Empty;
                        currUserDef = string.Empty;
                    }
                    // The count is reduced by the number of refs left after class filtering and
                    // clamped at zero. Refs that did not exist in the store still reduce it, so
                    // the count can drop below the real number of stored layouts.
                    userDefCount = userDefCount - arr.Count;
                    if (userDefCount < 0)
                        userDefCount = 0;
                }
            }

        }

        /// <summary>
        /// Returns a unique prefix from the incoming definition names in the given dataset.
        /// </summary>
        /// <param name="aPrefix">Original prefix</param>
        /// <param name="dsNames">Retrieved using [GetUserPivotTableDefs] or [GetDevExpressUserStoredLayouts]</param>
        /// <returns></returns>
        public string GetUniqueName(string aPrefix, AlfaDataSet dsNames)
        {
            var names = new Hashtable();
            for (int i = 0; i < dsNames.Count; i++)
            {

                var name = dsNames.GetString(i, "Name");

                // Duplicate names in the dataset collapse to a single key.
                names[name] = name;
            }
            // Hashtable returns null for a missing key, so a name that is not yet taken is
            // returned as it is. Otherwise suffixes are tried from 1. For example, with "View" and
            // "View_1" taken, "View_2" is returned. The loop always ends because the dataset is
            // finite.
            if (names[aPrefix] == null)
                return aPrefix;

            var counter = 1;
            while (true)
            {
                var name = aPrefix + "_" + counter.ToString(CultureInfo.InvariantCulture);
                if (names[name] == null)
                    return name;

                counter++;
            }

        }

        /// <summary>
        /// Called when monitorAndNavigate action is performed. Checks if the referenced object is a pivot report for analysis.
        /// If so, sets navigation context, so the object can be opened (much faster) diretly in run time.
        /// </summary>
        /// <param name="anObject"></param>
        /// <param name="anInfo"></param>
        public void SetDevExpressNavigationContextIfAny(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                var report = Cntx.ModelSource.ReportManager.GetReport(anInfo.Reference);
                if (report == null)
                    return;
                if (report.Type != AlfaReport.Types.Query)
                    return;
                if (!"CustomPivotTable".Equals(report.Template))
                    return;
                var list = report.ViewDef?.Controls;
                // Only views with exactly one control qualify, matching SetCurrentPivotTableDef,
                // which reads controls[0].
                if (list == null || list.Count != 1) //The view just has this unique control - none other!
                    return;
                var controlDef = list[0];
                var objectDef = controlDef.XmlDef;
                if (string.IsNullOrEmpty(objectDef))
                    return;
                var def = new CustomPivotTableDef();
                // A definition that fails to parse just skips the fast navigation path without
                // reporting an error; other failures are reported through ErrorState.
                try
                {
                    def.ReadXml(objectDef);
                }
                catch (Exception)
                {
                    return;
                }
                SetDevExpressNavigationContext(anInfo);

            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Error);
            }
        }

        public static void SetPivotTableGlobalParameters(AlfaPresentationObject anObject, AlfaDataSet aDataSet, AlfaReport aReport, AlfaReference anArtifactRef = null)
        {
            anObject.Globals["PivotReport"] = aReport;
            anObject.Globals["PivotDataSet"] = aDataSet;
            anObject.Globals["PivotReportRef"] = aReport.InstanceId;
            // The base reference is stored together with the report, so a later base change can be
            // detected and the cached report ignored.
            anObject.Globals["CurrentPivotTableBaseRef"] = anObject.BaseReference;
            if (anArtifactRef != null)
                anObject.Globals["PivotReportArtifactRef"] = anArtifactRef;
        }

        public static bool PivotGlobalDatasetExists(AlfaPresentationObject anObject)
        {
            return anObject.Globals["PivotDataSet"] != null;
        }

        private static bool IsBaseReferenceChanged(AlfaPresentationObject anObject)
        {
            var prevBaseRef = anObject.Globals["CurrentPivotTableBaseRef"] as AlfaReference;
            // A missing stored base reference counts as changed, so GetCurrentGlobalReport returns
            // null until SetPivotTableGlobalParameters has stored one.
            return prevBaseRef == null || !anObject.BaseReference.Equals(prevBaseRef);
        }

        public static AlfaReport GetCurrentGlobalReport(AlfaPresentationObject anObject)
        { // If base reference has changed, the caller may not get a reference object, thus should create a new pivot.
            if (IsBaseReferenceChanged(anObject))
                return null;
            return (AlfaReport)anObject.Globals["PivotReport"];
        }

        public static AlfaReference GetCurrentGlobalArtifactRef(AlfaPresentationObject anObj)
        {
            return anObj.Globals["PivotReportArtifactRef"] as AlfaReference;
        }

        // Sets the action's operation to DevExpress view navigation.
        public static void SetDevExpressNavigationContext(AlfaActionInfo anInfo)
        {
            anInfo.SetOperation(ButtonOperation.NavigateToDevExpress);
        }

        //Important implementation note: When passing enquoted connection string via ASPX page request,
        //it is critical to do _not wrap the whole enquoted string with additional quotes.
        //Additional quotes wrap ( e.g. ""Enquoted \"Parameter\" Value"") result in inability to pass the information
        //via Request and Querystring.
        //However if we pass the parameters in "value list" format (comma separated key-value pairs) the
        //comma in ExtendedParams will split connection string into additional parameters which breaks
        //connection string.
        private string BuildConnectionString()
        {
            if (CurrentTableDef == null)
                return string.Empty;
            //it is critical to not have space between opening " and actual param content - otherwise parameters might not get parsed
            var allparams = new Dictionary<string, string>()
            {
                {"Data Source",CurrentTableDef.DataSource },
                {"User ID" , CurrentTableDef.UserName},
                {"Password",CurrentTableDef.Password },
                {"Initial Catalog",CurrentTableDef.InitialCatalog },
                {"ExtendedParams" , CurrentTableDef.ExtendedParams }
            };
            // Cube Name and Roles are only added for MDX sources; SQL-based sources never carry
            // them.
            if (CurrentTableDef.SourceType == PivotDataSourceType.MDX)
            {
                allparams.Add("Cube Name", CurrentTableDef.Cube);
                allparams.Add("Roles", CurrentTableDef.Roles);
            }
            var serverVars = cntx.ModelSource.Alias.ServerOptions.ServerVars;
            // Each parameter whose normalized value is null or empty is dropped, so no "Key=" pair
            // with an empty value is emitted. Server variables are applied after normalization, on
            // the already quoted value. Pairs come out as "Key=Value" joined with ";", for example
            // "Data Source=srv;Initial Catalog=db", and the ExtendedParams string is appended raw
            // as a final segment.
            var res = allparams
                .Select(p =>
            new
            {
                p.Key,
                pv = NormalizeConnectionStringParameter(p.Value)
            })
                .Where(a => !string.IsNullOrEmpty(a.pv))
                .Select(a => string.Join("=", a.Key, serverVars.ApplyTo(a.pv, false))).ToList();

            // ExtendedParams is added a second time here, without a key and without normalization,
            // so its own "k=v;k=v" pairs reach the connection string as separate parameters.
            if (!string.IsNullOrEmpty(CurrentTableDef.ExtendedParams))
            {
                res.Add(serverVars.ApplyTo(CurrentTableDef.ExtendedParams, false));
            }
            return string.Join(";", res);
        }

        private string NormalizeConnectionStringParameter(string aParameter)
        {
            if (string.IsNullOrEmpty(aParameter))
                return aParameter;
            string paramValue = aParameter.Trim();
            // Values of two characters or fewer are returned trimmed but unquoted, so a value such
            // as "''" is never unwrapped to empty.
            if (paramValue.Length <= 2)
                return paramValue;
            // Only values containing whitespace get quoted. For example, "my db" becomes "\"my
            // db\"", while "mydb" stays as it is.
            if (!paramValue.Any(char.IsWhiteSpace))
                return paramValue;
            char firstChar = paramValue.First();
            char lastChar = paramValue.Last();
            // A value already wrapped in matching single or double quotes is unwrapped first, so
            // it always ends up in exactly one pair of double quotes. For example, "'a b'" becomes
            // "\"a b\"". Quotes inside the value are left untouched.
            bool isQuoted = (firstChar == '"' && lastChar == '"') || (firstChar == '\'' && lastChar == '\'');
            if (isQuoted)
                paramValue = paramValue.Substring(1, paramValue.Length - 2);
            return '"' + paramValue + '"';
        }

        // sets the controller and view settings on checkable buttons. DevExpress gui component sets the controller to its current value once layout is altered in GUI.
        public string[] GetDevExpressVisileElementsNames(AlfaPresentationObject anObject)
        {
            foreach (var vis in DevExpressCheckableButtonNames) // first cache the values
            {
                anObject.FindButtonByName(vis);
            }
            // Only buttons that exist and are checked are returned, in the order of
            // DevExpressCheckableButtonNames.
            var res = DevExpressCheckableButtonNames
                .Select(anObject.FindButtonByName)
                .Where(b => b != null && b.Checked)
                .Select(b => b.Name)
                .ToArray();
            return res;
        }

        /// <summary>
        /// Sets the help index for the pivot table view.
        /// </summary>
        /// <param name="aView"></param>
        /// <param name="aDef"></param>
        public void SetViewHelpIndex(AlfaView aView, CustomPivotTableDef aDef)
        {
            string idx = PivotTableManager.GetHelpIndexName(aDef);
            aView.SetDynamicHelpIndex(idx);
        }

        internal static string GetHelpIndexName(CustomPivotTableDef aDef)
        {
            return @"PivotTableAnalysis.html";
        }


        
        /// <summary>
        /// The specified keys will be used to populate the context parameter of the PresentationObject 
        /// as serialized string. The purpose is to pass some info (like last user selected report and its content)
        /// along with the request, so the UI can perform a prompt action and replace content of a report
        /// </summary>
        private static class DevExpressReportContextPropNames
        {
            internal const string UserDefRef = "UserDefRef";
            internal const string SerializedLayout = "SerializedLayout";
        }
        
    }
}
