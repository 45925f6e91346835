/*
 * Lists diagrams in a report view and decides which view opens when a listed item is followed.
 * OnEnterView reads the DiagramListReportDef XML stored on the view's DataSet control and keeps
 * the visible diagram descriptions it names. OnGetReportData fills the presentation either from a
 * fixed ReportDiagram query or, when wj is set, by merging the results of the definition's
 * queries. The rows' navigation-view column is cached so that OnBeforeNavigate can pick a target
 * view for each row. The static members let the hosting platform read the same definition to
 * collect translatable strings, queries and the diagram definitions and reports it depends on.
 * DiagramListReportDef holds that definition and reads and writes it as XML.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Text.RegularExpressions;
using System.Collections.Specialized;  //NameValueCollection
using System.Linq;
using System.Xml;

using AlfaCore;
using QuanoLix;
using QuanoLix.Utilities;
using PrideRen;

using FlexCel.Core;


namespace ITPlanSolution
{
    /// <summary>
    /// Displays DiagramDef objects
    /// </summary>
	[AlfaClass("ViewHandler")]
	public class DiagramListReport : CustomReport_ViewHandler, ITranslatableReportTemplate, IQueryOwner, IMetamodelObjectsConsumer
	{
        #region Fields

        /// <summary>
        /// Null until OnEnterView runs; after that it holds only the descriptions that are visible
        /// and named by the definition, in the order the definition lists them, and it is passed on
        /// to create actions through the presentation's Globals.
        /// </summary>
        private AlfaDiagramDescriptionArray availableDefs = null;

        /// <summary>
        /// Starts as an empty definition so that EnableButtons and OnBeforeNavigate can read it
        /// before any XML is loaded; OnEnterView replaces it only when the view has a DataSet
        /// control.
        /// </summary>
        DiagramListReportDef reportDef = new DiagramListReportDef();

        /// <summary>
        /// Maps a row reference to the navigation view named in that row's NavigationViewColumn;
        /// CreateNavigationDictionary rebuilds it on each data load and OnBeforeNavigate checks it
        /// first.
        /// </summary>
        Dictionary<AlfaReference, string> navDict = new Dictionary<AlfaReference, string>();
        #endregion

        #region Constructors
        //---------------------------------------------
		public DiagramListReport() : base()
		{
		}
        #endregion
      
        #region Interface Implementations

        #region ITranslatableReportTemplate
        //--------------------------------------------------------
        private static AlfaControlDef GetRootControlDef(AlfaViewDef aViewDef)
        {
            if (aViewDef == null)
            {
                return null;
            }
            // The definition XML lives on the first control of type Presentation with sub type
            // DataSet; a view without one yields null, and every caller treats that as "no
            // definition".
            return aViewDef.TraverseControlDefs().FirstOrDefault((AlfaControlDef c) => c.Type == "Presentation" && c.SubType == "DataSet");
        }
        //--------------------------------------------------------
        public static DiagramListReportDef ReadReportDef(AlfaViewDef aViewDef)
        {
            if (aViewDef == null)
            {
                return null;
            }
            AlfaControlDef rootCD = GetRootControlDef(aViewDef);
            DiagramListReportDef result = new DiagramListReportDef();
            // A view whose DataSet control has no XML gives null rather than an empty definition,
            // so EnumerateUsedObjects can tell "nothing configured" apart from "configured with no
            // entries".
            if (rootCD != null && rootCD.XmlDef.HasContent())
            {
                XmlSerializableUtils.ReadXml(result, DiagramListReportDef.XMLTAG, rootCD.XmlDef);
                return result;
            }
            return null;
        }
        //--------------------------------------------------------
        public AlfaStrArray GetTranslatableStrings(AlfaReport aReport)
        {
            AlfaStrArray result = new AlfaStrArray();
            AlfaControlDef representationCD = GetRootControlDef(aReport.ViewDef);
            // With no definition there are no queries to scan, so the empty array is returned
            // rather than null.
            if (representationCD == null || representationCD.XmlDef.IsEmptyOrNull())
            {
                return result;
            }
            // ReadXml appends to Queries and Defs, so a new definition is built on every call to
            // keep entries from doubling up.
            DiagramListReportDef def = new DiagramListReportDef();
            def.ReadXml(representationCD.XmlDef);

            // A query that fails to scan is logged and stops the scan; strings found before it are
            // still returned.
            try
            {
                foreach (ReportQueryDef entry in def.Queries)
                {
                    AlfaTranslationScanner.ScanReportQuery(entry.Query.Trim(), result, Cntx.ModelSource);
                }
            }
            catch (Exception ex1)
            {
                LogHelper.WriteDebug(LogSubjects.Error, ex1.Message, ex1, false);
            }
            return result;
        }
        //--------------------------------------------------------
        public void ScanForQueries(QueryInfoObject aQueryInfoObj)
        {
            QueryInfo queryInfo = aQueryInfoObj;
            // Only owners that are reports carry a view definition; any other owner adds no
            // queries.
            AlfaReport report = queryInfo.Owner as AlfaReport;
            if (report == null)
            {
                return;
            }

            AlfaControlDef representationCD = GetRootControlDef(report.ViewDef);
            if (representationCD == null || representationCD.XmlDef.IsEmptyOrNull())
            {
                return;
            }
            DiagramListReportDef def = new DiagramListReportDef();
            def.ReadXml(representationCD.XmlDef);

            try
            {
                // Every query is registered under the same translated label, so they can't be told
                // apart by label alone.
                foreach (IReportQuery entry in def.Queries.OfType<IReportQuery>())
                {
                    aQueryInfoObj.AddQuery(entry, SolTr.Translate("Indicator Rule Query"));
                }
            }
            catch (Exception ex1)
            {
                LogHelper.WriteDebug(LogSubjects.Error, ex1.Message, ex1, false);
            }
        }
        //--------------------------------------------------------
        //IMetamodelObjectsConsumer
        //--------------------------------------------------------
        public System.Collections.Generic.IEnumerable<MetamodelObjectIdentifier> EnumerateUsedObjects(object aConsumer, string anObjectsType = null)
        {
            AlfaReport report = aConsumer as AlfaReport;
            if (report == null)
            {
                return Enumerable.Empty<MetamodelObjectIdentifier>();
            }

            // The filter accepts null, meaning both kinds, or exactly "Report" or
            // "DiagramDefinition"; any other type returns nothing without reading the view.
            if (anObjectsType != null && anObjectsType != "Report" && anObjectsType != "DiagramDefinition")
            {
                return Enumerable.Empty<MetamodelObjectIdentifier>();
            }
            
            DiagramListReportDef def = ReadReportDef(report.ViewDef);
            if (def == null)
            {
                return Enumerable.Empty<MetamodelObjectIdentifier>();
            }
            List<MetamodelObjectIdentifier> objIds = new List<MetamodelObjectIdentifier>();

            // Each entry can add up to two identifiers: its diagram definition name and its
            // navigation report. Blank names are skipped, so an entry that has only a NavReport
            // still reports the report.
            foreach (DiagramListReportDef.DiagramDefInfo info in def.Defs)
            {
                if (info.Name.HasContent())
                {
                    if (anObjectsType == null || anObjectsType == "DiagramDefinition")
                    {
                        objIds.Add(new MetamodelObjectIdentifier("DiagramDefinition", info.Name));
                    }
                }
                if (info.NavReport.HasContent())
                {
                    if (anObjectsType == null || anObjectsType == "Report")
                    {
                        // The third argument marks this reference as a navigation report, which
                        // sets it apart from other report references.
                        objIds.Add(new MetamodelObjectIdentifier("Report", info.NavReport, "Navigation Report"));
                    }
                }
            }
            return objIds;
        }
        //--------------------------------------------------------
        public bool RenameUsedObject(object aConsumer, MetamodelObjectIdentifier anId, string aNewName)
        {
            // Renaming is never carried out here; returning false reports that nothing was
            // changed.
            return false;
        }
        //--------------------------------------------------------
        #endregion
        #endregion

        #region AlfaReport Creator
        //--------------------------------------------------------
        public static void CreateView(AlfaModelSource ms, AlfaReport aReport)
        {
            // New diagram list reports start from the graphic view definition named
            // "ReportDiagrams".
            CreateViewInternal(ms, aReport, "ReportDiagrams");
        }
        //--------------------------------------------------------
        protected static void CreateViewInternal(AlfaModelSource ms, AlfaReport aReport, string aViewName)
        {
            // When the template view is absent the report is left unchanged, with no view set.
            AlfaViewDef aVD = ms.ViewManager.GetGraphicViewDef(aViewName);
            if (aVD == null)
            {
                return;
            }
            AlfaViewDef avd = new AlfaViewDef();
            // The template is copied into a new definition so that renaming and resizing below do
            // not change the shared template.
            avd.Set(aVD);
            // The name is made unique per report instance; for example, instance id 42 gives
            // "Report_42".
            avd.Name = "Report_" + aReport.InstanceId;
            avd.Caption = Tr.TranslateMM(aReport.Caption);
            avd.DesignType = AlfaViewDef.DesignTypes.Undefined;
            avd.Height = 600;

            aReport.ViewDef = avd;
            // ViewDef holds the object and View holds its serialized XML; both are set so they
            // describe the same view.
            aReport.View = XmlSerializableUtils.WriteXml(avd);
        }
        #endregion
        #region Event Handlers
        //--------------------------------------------------------
        [AlfaMethod("ViewHandler", "OnEnterView")]
        public override void OnEnterView(IAlfaView aView)
        {
            base.OnEnterView(aView);
            // When the base handler has already recorded an error, no diagram list is built and
            // availableDefs keeps its previous value.
            if (aView.ErrorState.IsError)
            {
                return;
            }
            try
            {
                availableDefs = new AlfaDiagramDescriptionArray();

                Dictionary<string, AlfaDiagramDescription> dictDiagrams = Cntx.ModelSource.DiagramManager.GetDescriptionDictionary();
                // Stays null when there is no DataSet control and wj is set; in that case no names
                // are collected and availableDefs stays empty.
                List<string> diagramDefNames = null;
                IAlfaControl dataSetDef = aView.FindControl("DataSet");
                if (dataSetDef != null)
                {
                    reportDef = new DiagramListReportDef();
                    reportDef.ReadXml(dataSetDef.XmlDef);
                    diagramDefNames = new List<string>();
                    foreach (DiagramListReportDef.DiagramDefInfo info in reportDef.Defs)
                    {
                        // Names are taken in definition order. A name given twice adds its
                        // description twice, and names missing from the model's diagram dictionary
                        // are dropped below.
                        diagramDefNames.Add(info.Name);
                    }
                }
                else if (wj == null)
                {
                    // Without a DataSet control and with wj null, every diagram definition the
                    // model knows is offered.
                    diagramDefNames = new List<string>(dictDiagrams.Keys);
                }

                if (diagramDefNames != null)
                {
                    foreach (string defName in diagramDefNames)
                    {
                        AlfaDiagramDescription desc;
                        if (dictDiagrams.TryGetValue(defName, out desc))
                        {
                            // Descriptions that are not Visible are left out even when the
                            // definition names them.
                            if (desc.Visibility == Visibility.Visible)
                            {
                                availableDefs.Add(desc);
                            }
                        }
                    }
                }
            }
            catch (Exception ex1)
            {
                // Errors are recorded on the view rather than thrown, so the view can still show
                // its error state.
                aView.ErrorState.Set(ex1, AppError.Exception);
            }
        }
        //--------------------------------------------------------
        [AlfaMethod("ViewHandler", "OnGetControlData")]
        public void OnGetDiagramDefs(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                AlfaDataSet dataSet = Cntx.CreateDataSet();
                dataSet.AddColumn("Name", AlfaValueType.String, false);
                // The stored value is the definition name and the displayed text is its caption,
                // so sorting and selection below work on names.
                foreach (AlfaDiagramDescription desc in availableDefs)
                {
                    AlfaDataSetRow row = dataSet.AddEmptyRow();
                    row[0].Set(desc.Name);
                    row[0].TranslatedDatum = desc.Caption;
                }
                // One extra row with no value is added after the descriptions, so the list holds
                // one more entry than availableDefs.
                dataSet.AddEmptyRow();
                dataSet.SortColumns.Add("Name");
                dataSet.Sort();                              
                // Selects the row whose name matches the view's current :DIAGRAMDEF context value,
                // so a chosen definition stays selected when the list is rebuilt.
                string curDefName = aView.GetCntxStrValue(":DIAGRAMDEF");
                dataSet.Select(curDefName, true);
               
                aCtrl.DataSet = dataSet;
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Exception);
            }
        }
        //--------------------------------------------------------
        private void Init(AlfaPresentationObject anObject, AlfaReference aBaseRef)
        {
        }
        //---------------------------------
        [AlfaMethod("ViewHandler", "OnGetPresentationData")]
        public void OnGetReportData(AlfaPresentationDataSet anObject)
        {
            try
            {
                // While bExecute is false no data is loaded and the presentation's data set and
                // navigation cache are left unchanged.
                if (!bExecute)
                {
                    return;
                }

                // The master reference of the presentation takes precedence over the context's
                // base artifact; the context value is used only when the master reference is
                // empty.
                artifactRef = anObject.View.GetCntxRefValue(AlfaReport.BASEARTIFACTSELECTOR);
                AlfaReference curObjRef = anObject.MasterReference;
                if (!curObjRef.IsEmpty)
                {
                    artifactRef = curObjRef;
                }

                // When wj names a class to apply to but no artifact is known, the New button is
                // disabled and no data is loaded, so no diagram can be created without a master
                // object.
                if (this.wj != null && !string.IsNullOrEmpty(wj.ApplyToClass) && artifactRef.IsEmpty)
                {
                    EnableButtons(anObject, false);
                    return;
                }

                EnableButtons(anObject, true);
                AlfaDataSet ds = null;
                if (wj == null)
                {
                    // Without wj a fixed query over ReportDiagram objects is used; its caption
                    // column holds metamodel strings, which are translated before display.
                    AlfaSql sql = new AlfaSql("ReportDiagram", "NAME,DESCRIPTION,DIAGRAMDEF_CAPTION", "NAME,DIAGRAMDEF_CAPTION");
                    sql.AutoDSInfo = true;
                    ds = Cntx.GetDataSet(sql);
                    ds.TranslateMMStrings("DIAGRAMDEF_CAPTION");
                }
                else
                {
                    // Queries run in definition order. Empty or null results are skipped, the
                    // first non-empty result becomes the base set, and later ones are appended to
                    // it.
                    for (int i = 0; i < reportDef.Queries.Count; i++)
                    {
                        ReportQueryDef kv = reportDef.Queries[i];
                        AlfaDataSet curDs = GetDataSet(anObject, kv);
                        if (AlfaDataSet.IsNullOrEmpty(curDs))
                        {
                            continue;
                        }

                        if (ds == null)
                        {
                            ds = curDs;
                        }
                        else
                        {
                            ds.AddDataSet(curDs, false);
                        }
                    }
                }

                // Runs even when ds is null, so cached navigation views from an earlier load are
                // always cleared.
                CreateNavigationDictionary(ds);

                anObject.DataSet = ds;
            }
            catch (Exception ex)
            {
                // Failures are shown on the presentation's caption bar instead of stopping the
                // view.
                anObject.CaptionBarException = ex;
            }
        }
       
        //---------------------------------
        [AlfaMethod("ViewHandler", "OnCreateInstance")]
        public virtual void OnCreateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // The action reads the available definitions from Globals, so they are stored
                // there before anything else happens.
                anObject.Globals["AvailableDefs"] = availableDefs;
                // When exactly one definition is available and the new object is a kind of
                // ReportDiagram, its DIAGRAMDEF is preset so no choice is needed; with zero or
                // several definitions it is left unset.
                if (availableDefs != null && availableDefs.Count == 1 && Cntx.FindClassById(anInfo.Reference.ClassId).HasParent("ReportDiagram"))
                {
                    Cntx.PutValue(anInfo.Reference, "DIAGRAMDEF", availableDefs[0].Name);
                }

                if (!artifactRef.IsEmpty)
                {
                    // New objects are linked to the artifact found by the last OnGetReportData, so
                    // they appear under the same master object.
                    Cntx.AddRelation(anInfo.Reference, "MASTEROBJECT", artifactRef);
                }
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex, AppError.Exception);
            }
        }
        //-------------------------------------------------------
        [AlfaMethod("ViewHandler", "OnBeforeNavigate")]
        public virtual void OnBeforeNavigate(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
        {
            try
            {
                string navView = "";
                AlfaClass cls = Cntx.FindClassById(anInfo.Reference.ClassId);
                
                // The two checks below run only when wj is set and data is loaded; otherwise
                // navigation falls straight to the item definition and the class defaults.
                if (wj != null && anObject.DataSet != null)
                {
                    // A view named in the row's navigation column wins over every other rule.
                    if (navDict.TryGetValue(anInfo.Reference, out navView))
                    {
                        anInfo.View = navView;
                        return;
                    }

                    string defName = "";
                    if (cls.Name == "ReportDiagram")
                    {
                        // The diagram definition is read from the loaded row when the data set has
                        // a DIAGRAMDEF column, which avoids a lookup; otherwise it is fetched from
                        // the stored object.
                        if (anObject.DataSet.Columns.Contains("DIAGRAMDEF"))
                        {
                            int row = anObject.DataSet.Rows.IndexOf(anInfo.Reference);
                            // A reference missing from the rows leaves defName empty, which skips
                            // the navigation-report lookup.
                            if (row != -1)
                            {
                                defName = anObject.DataSet.GetString(row, "DIAGRAMDEF");
                            }
                        }
                        else
                        {
                            defName = Cntx.GetStrValue(anInfo.Reference, "DIAGRAMDEF");
                        }
                    }
                    else if (cls.HasParent("USERPROJECT"))
                    {
                        // For project classes the class name itself is matched against the
                        // definition entries.
                        defName = cls.Name;
                    }

                    if (defName != "")
                    {
                        string navReportStr = reportDef.GetNavReport(defName);
                        if (navReportStr != "")
                        {
                            // A value that already contains a colon is used as given, such as
                            // "GraphicView:X"; a bare name such as "Costs" becomes "Report:Costs".
                            navView = navReportStr.Contains(':') ? navReportStr : "Report:" + navReportStr;
                        }
                    }
                }

                if (!navView.IsEmptyOrNull())
                {
                    anInfo.View = navView;
                    return;
                }

                // Next in priority is the navigator view configured on the presentation item for
                // this class.
                AlfaPresentationItemDef curItemDef = anObject.GetItemDef(cls);
                if (curItemDef != null && !curItemDef.NavigatorView.IsEmptyOrNull())
                {
                    anInfo.View = curItemDef.NavigatorView;
                    return;
                }

                // Last come fixed defaults by class; a class that matches neither leaves View set
                // to an empty string.
                if (cls.Name == "ReportDiagram")
                {
                    navView = "GraphicView:ReportDiagramStatusLink";
                }
                else if (cls.HasParent("USERPROJECT"))
                {
                    navView = "GraphicView:DefaultStaticDiagram";
                }
                anInfo.View = navView;
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex, AppError.Exception);
            }
        }
        //-------------------------------------------------------
        [AlfaMethod("ViewHandler", "OnDuplicateInstance")]
        public virtual void OnDuplicateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo, AlfaReference aSrcRef)
        {
            try
            {
                string actionName = anInfo.Name;
                switch (actionName)
                {
                    case "CreateDiagramAsCopy":
                        AlfaReference baseRef = anObject.BaseReference;
                        AlfaClass baseCls = Cntx.ModelSource.FindClassById(baseRef.ClassId);
                        // duplicate the Diagram with the original Diagram as source
                        AlfaReference destRef = anInfo.Instance.Reference;

                        // The copy receives the source diagram's content; NAME is then read from
                        // the new instance and given a translated prefix.
                        DiagramManager.CreateDiagramCopy(Cntx, aSrcRef, anInfo.Instance);
                        // set the name of the new diagram
                        string name = Cntx.GetStrValue(destRef, "NAME");
                        // For example, a diagram named "Plan A" becomes "Copy of Plan A", with the
                        // prefix in the user's language.
                        name = SolTr.Translate("Copy of") + " " + name;
                        Cntx.PutValue(destRef, "NAME", name);

                        if (!artifactRef.IsEmpty)
                        {
                            Cntx.AddRelation(anInfo.Reference, "MASTEROBJECT", artifactRef);
                        }
                        break;
                    case "CreateDiagramForObject":
                        // Same preset as OnCreateInstance, except that the new diagram is attached
                        // to the source object passed in, not to artifactRef.
                        anObject.Globals["AvailableDefs"] = availableDefs; // pass it to the Action
                        if (availableDefs != null && availableDefs.Count == 1 && Cntx.FindClassById(anInfo.Reference.ClassId).HasParent("ReportDiagram"))
                        {
                            Cntx.PutValue(anInfo.Reference, "DIAGRAMDEF", availableDefs[0].Name);
                        }

                        if (!aSrcRef.IsEmpty)
                        {
                            Cntx.AddRelation(anInfo.Reference, "MASTEROBJECT", aSrcRef);
                        }
                        // Action names other than these two are ignored.
                        break;
                }
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex, AppError.Exception);
            }
        }
        /// <summary>
        /// The override body is empty and does not call the base method, so executed actions do
        /// nothing in this handler.
        /// </summary>
        [AlfaMethod("ViewHandler", "OnExecuteAction")]
        public override void OnExecuteAction(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
        }
        #endregion
        #region Non Alfa Methods
        //----------------------------
        private AlfaDataSet GetDataSet(AlfaPresentationObject anObject, ReportQueryDef aSearchEntry)
        {
            // Only leading whitespace is stripped; a query made only of whitespace gives null,
            // which OnGetReportData skips.
            string query = aSearchEntry.Query.TrimStart('\r', '\n', '\t', ' ');
            if (query == "")
            {
                return null;
            }

            CustomReportExecutor sqlEx = new CustomReportExecutor(Cntx.ModelSource, AlfaDbRestrictedUserType.Report, wj);
            sqlEx.AutoWildCard = Cntx.ModelSource.SearchManager.AutoWildCard;
            AlfaDataSet res = null;
            if (anObject != null)
            {
                // Runs the query for the presentation with artifactRef as the artifact and the
                // presentation's context reference as further context.
                res = sqlEx.ExecuteQuery(anObject, query, "", artifactRef, anObject.ContextReference);
                // Row stereotypes are filled in only when the query text asks for them.
                if (CommonUtil.RequireRowStereotypes(query))
                {
                    CommonUtil.SetRowStereotypes(Cntx.ModelSource, res);
                }
            }
            else
            {
                // Without a presentation the query parameters are resolved against artifactRef
                // alone, using an empty context reference.
                query = AlfaSql.GetParametrizedSql(Cntx.ModelSource, query, artifactRef, AlfaReference.Empty, null);
                res = sqlEx.GetDataSetByBriritorQuery(query);
            }

            // Tree results are fully expanded so every level is shown and reachable by navigation.
            if (res.IsTree)
            {
                res.ExpandAllRows();
            }

            return res;
        }
         //----------------------------
        private void EnableButtons(AlfaPresentationObject anObject, bool bEnable)
        {
            // The button is found by its caption "&New"; a presentation without it is left
            // unchanged.
            AlfaButton newBut = anObject.FindButtonByName("&New");
            if (newBut != null)
            {
                newBut.Enabled = bEnable;
                // Visibility follows the definition's ShowInteractionButtons setting alone, while
                // bEnable only controls whether the button can be clicked.
                newBut.Visible = reportDef.ShowInteractionButtons;
            }
        }
 
        //---------------------------
        void CreateNavigationDictionary(AlfaDataSet ds)
        {
            // Cleared first so references from an earlier load can't keep stale navigation views.
            navDict.Clear();
            if (ds == null || reportDef.NavigationViewColumn.IsEmptyOrNull())
            {
                return;
            }

            // A configured column name that the data set lacks turns navigation caching off for
            // this load.
            int iCol = ds.GetColIndex(reportDef.NavigationViewColumn);
            if (iCol == -1)
            {
                return;
            }

            for (int i = 0; i < ds.Count; i++)
            {
                AlfaDataSetRow row = ds[i];
                // Only rows at level zero or below start a recursion; deeper rows are reached
                // through their parents in AddDictionaryEntries.
                if (row.Level <= 0)
                {
                    AddDictionaryEntries(row, iCol);
                }
            }
        }
        //---------------------------
        void AddDictionaryEntries(AlfaDataSetRow aRow, int iCol)
        {
            // Rows without a reference can't be navigated, but their children are still visited.
            if (!aRow.Reference.IsEmpty)
            {
                string navView = aRow.GetString(iCol, true);
                if (!navView.IsEmptyOrNull())
                {
                    // Assigning through the indexer means a reference seen twice keeps the last
                    // non-empty view found for it.
                    this.navDict[aRow.Reference] = navView;
                }
            }
            if (aRow.HasChildren)
            {
                foreach (var childRow in aRow.Rows)
                {
                    AddDictionaryEntries(childRow, iCol);
                }
            }
        }
        #endregion
    }

    /// <summary>
    /// Defines parameters of the DiagramListReport XMLView.
    /// </summary>
    public class DiagramListReportDef : IAlfaXmlSerializable
    {
        public const string XMLTAG = "DiagramListReportDef";
        public string XmlElementTag { get { return XMLTAG; } }
        public string Name { get; set; } = "";
        public string NavigationViewColumn { get; set; } = "";
        public bool ShowInteractionButtons { get; set; } = true;

        /// <summary>
        /// Queries and Defs expose the live lists, so reading XML into the same instance again adds
        /// to what is already there.
        /// </summary>
        private ReportQueryDefArray queries = new ReportQueryDefArray();
        public ReportQueryDefArray Queries { get { return queries; } }

        private List<DiagramDefInfo> defs = new List<DiagramDefInfo>();
        public List<DiagramDefInfo> Defs { get { return defs; } }

       //--------
        public void ReadXml(string aStr)
        {
            // Blank input leaves the definition as it is; a null string is not checked here.
            if (aStr.Trim() == "")
            {
                return;
            }
            StringReader sr = new StringReader(aStr);
            XmlTextReader xmltr = null;
            try
            {

                xmltr = new XmlTextReader(sr);
                // Setting the resolver to null stops the reader from fetching external DTDs or
                // entities.
                xmltr.XmlResolver = null;

                while (xmltr.Read())
                {
                    switch (xmltr.NodeType)
                    {
                        case XmlNodeType.Element:
                            // Only the element named by XMLTAG is read; reading ends at the first
                            // end tag met in the outer loop.
                            if (xmltr.Name == XMLTAG)
                            {
                                ReadXml(xmltr);
                            }
                            break;
                        case XmlNodeType.EndElement:
                            return;
                    }//switch
                }//while
            }//try
            finally
            {
                if (xmltr != null)
                {
                    xmltr.Close();
                }
            }
        }
        //--------
        public void ReadXml(XmlReader reader)
        {
            for (int i = 0; i < reader.AttributeCount; i++)
            {
                reader.MoveToAttribute(i);
                if (reader.Name == "NavigationViewColumn")
                {
                    this.NavigationViewColumn = reader.Value;
                }
                else if (reader.Name == "ShowInteractionButtons")
                {
                    try
                    {
                        // XmlConvert accepts "true", "false", "1" and "0"; any other value is
                        // logged and the previous setting, true by default, is kept.
                        this.ShowInteractionButtons = XmlConvert.ToBoolean(reader.Value);
                    }
                    catch (Exception ex1)
                    {
                        LogHelper.WriteDebug(LogSubjects.Error, ex1.Message, ex1, false);
                    }
                }
                else if (reader.Name == "Name")
                {
                    this.Name = reader.Value;
                }
            }
            // Moves back from the attributes to the element so that IsEmptyElement and the child
            // loop below see the element itself.
            reader.MoveToElement();
            if (reader.IsEmptyElement)
                return;
            // Child elements named Query and DiagramDefInfo are appended in document order; the
            // first end tag met is taken as this element's own and ends reading.
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        if (reader.Name == "Query")
                        {
                            ReportQueryDef def = new ReportQueryDef();
                            def.ReadXml(reader);
                            this.Queries.Add(def);
                        }
                        if (reader.Name == "DiagramDefInfo")
                        {
                            DiagramDefInfo ddf = new DiagramDefInfo();
                            ddf.ReadXml(reader);
                            this.defs.Add(ddf);
                        }
                        break;

                    case XmlNodeType.EndElement:
                        return;
                }
            }
        }//method
        //--------
        public void WriteXml(AlfaXmlWriter writer)
        {
            writer.WriteStartElement(DiagramListReportDef.XMLTAG);
            // Empty Name and NavigationViewColumn values are left out, and ReadXml keeps its empty
            // defaults when they are absent, so a write followed by a read gives the same values.
            if (!string.IsNullOrEmpty(Name))
            {
                writer.WriteAttributeString("Name", Name);
            }            
            if (!string.IsNullOrEmpty(NavigationViewColumn))
            {
                writer.WriteAttributeString("NavigationViewColumn", NavigationViewColumn);
            }
            // Always written, so a stored false is not lost to the default of true on reading.
            writer.WriteAttributeString("ShowInteractionButtons", XmlConvert.ToString(ShowInteractionButtons));
            for (int i = 0; i < this.Queries.Count; i++)
            {
                Queries[i].WriteXml(writer);
            }
            for (int i = 0; i < this.defs.Count; i++)
            {
                defs[i].WriteXml(writer);
            }            
            writer.WriteEndElement();
        }
        //---------
        public string GetNavReport(string aDefName)
        {
            // Returns the NavReport of the first entry whose name matches exactly, including case,
            // and an empty string when none matches. OnBeforeNavigate treats that empty string as
            // "no navigation report".
            foreach(DiagramDefInfo ddi in Defs)
            {
                if(ddi.Name == aDefName)
                {
                    return ddi.NavReport;
                }
            }
            return "";
        }

        public class DiagramDefInfo : IAlfaXmlSerializable
        {
            public const string XMLTAG = "DiagramDefInfo";
            public string XmlElementTag { get { return XMLTAG; } }
            public string Name { get; set; } = "";
            public string NavReport { get; set; } = "";

            //-----------
            public string ShowName
            {
                get
                {
                    // An empty name is shown as a translated placeholder instead of a blank label.
                    if (Name == "")
                    {
                        return SolTr.Translate("Unknown Definition");
                    }
                    return Name;
                }
            }
            //--------
            public void ReadXml(XmlReader reader)
            {
                for (int i = 0; i < reader.AttributeCount; i++)
                {
                    reader.MoveToAttribute(i);
                    if (reader.Name == "Name")
                    {
                        this.Name = reader.Value;
                    }
                    else if (reader.Name == "NavReport")
                    {
                        this.NavReport = reader.Value;
                    }
                }
                reader.MoveToElement();
                // An empty element has no children; for a non-empty one the reader stays on the
                // start tag and the parent's loop reads on from there.
                if (reader.IsEmptyElement)
                    return;
            }//method
            //--------
            public void WriteXml(AlfaXmlWriter writer)
            {
                writer.WriteStartElement(DiagramDefInfo.XMLTAG);
                // Empty values are left out, which the defaults in ReadXml reproduce on reading.
                if (!string.IsNullOrEmpty(Name))
                {
                    writer.WriteAttributeString("Name", Name);
                }
                if (!string.IsNullOrEmpty(NavReport))
                {
                    writer.WriteAttributeString("NavReport", NavReport);
                }
                writer.WriteEndElement();
            }
        }
    }
    //-------------------------------------------
    [AlfaClass("AlfaDesignTemplate")]
    public class DiagramListReportTemplate
    {
        /// <summary>
        /// The second argument of each member attribute matches a DiagramListReportDef property
        /// name.
        /// </summary>
        [AlfaDMember("Navigation View Column", "NavigationViewColumn", Group = "Common")] public int NavigationViewColumn;
        [AlfaDMember("Show Interaction Buttons", "ShowInteractionButtons", Group = "Common")] public bool ShowInteractionButtons;
    }
    //-------------------------------------
    public class DiagramListReportDescriptor : AlfaObjDescriptor
    {
        public DiagramListReportDescriptor(IAlfaPropertyGrid aGrid, DiagramListReportDef anObject)
            : base(aGrid, anObject, "View Description", "ITPlanSolution.DiagramListReportTemplate,ITPlan")
        {

        }
        public override bool ChangeMember(AlfaMemberDescriptor md, object aVal)
        {
            // Delegates to the base method and adds no handling of its own for changed members.
            bool result = base.ChangeMember(md, aVal);
            return result;
        }
    }
    //-------------------------------------------
    [AlfaClass("AlfaDesignTemplate")]
    public class DiagramDefInfoTemplate
    {
        /// <summary>
        /// As with the report template, the second arguments match DiagramDefInfo property names,
        /// and HasConverter is set for both members.
        /// </summary>
        [AlfaDMember("Diagram Def", "Name", HasConverter = true, Group = "Common")] public int Name;
        [AlfaDMember("Navigation Report", "NavReport", HasConverter = true, Group = "Common")] public int NavReport;
    }
}
