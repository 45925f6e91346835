/*
 * Defines a report view and the handler that serves it at runtime. CreateView builds the view: a
 * parameters panel with a submit button, and a data-set presentation control whose events are
 * bound by name to the handler methods marked with AlfaMethodAttribute. On the first OnGetData
 * call, Init reads the report definition from the control's XML, sets up the config and manager,
 * and adjusts the toolbar buttons; later calls run the report query and strip level-number
 * columns. OnAddInstance and OnBeforeNavigate rely on the fields and artifactRef set during
 * OnGetData, so they assume data was loaded first. GetTranslatableStrings and ScanForQueries parse
 * the same control XML on their own.
 */
namespace ITPlanSolution
{
    using QuanoLix;
    using QuanoLix.Utilities;
    using AlfaCore;
    using PrideRen;
    using ZendeLin;
    using Newtonsoft.Json;
    using System;
    using System.Collections;
    using System.Data;
    using System.Linq;
    using System.Web;

    [AlfaClassAttribute("ViewHandler")]
    public class SAPContractsReport : CustomReport_ViewHandler, ITranslatableReportTemplate, IQueryOwner
    {
        /// <summary>
        /// Only Init sets this, and nothing clears it, so later OnGetData calls keep the reportDef,
        /// config and manager built on the first call.
        /// </summary>
        private bool initialized = false;
        RefApiObjectConfig config;
        RefApiObjectManager manager;
        /// <summary>
        /// Until Init runs, this holds an empty definition rather than null, so code that reads it
        /// before data is loaded does not dereference null.
        /// </summary>
        RefApiObjectReportDef reportDef = new RefApiObjectReportDef();

        public SAPContractsReport()
        {
        }

        /// <summary>
        /// Returns the first control anywhere in the view tree with Type "Presentation" and SubType
        /// "DataSet", which is the "dsObjects" control that CreateView adds. Returns null when the
        /// view is null or no control matches.
        /// </summary>
        private static AlfaControlDef GetGraphicControlDef(AlfaViewDef aViewDef)
        {
            if (aViewDef == null)
            {
                return null;
            }
            return aViewDef.TraverseControlDefs().Where((AlfaControlDef c) => { return (c.Type == "Presentation") && (c.SubType == "DataSet"); }).FirstOrDefault();
        }

        public AlfaStrArray GetTranslatableStrings(AlfaReport aReport)
        {
            AlfaStrArray array = new AlfaStrArray();
            AlfaControlDef graphicControlDef = GetGraphicControlDef(aReport.ViewDef);
            if ((graphicControlDef == null) || graphicControlDef.XmlDef.IsEmptyOrNull())
            {
                return array;
            }
            // This local definition hides the field, so scanning a report's strings leaves the
            // handler's runtime state untouched.
            RefApiObjectReportDef reportDef = new RefApiObjectReportDef();
            reportDef.ReadXml(graphicControlDef.XmlDef);
            try
            {
                // If the query cannot be scanned, the exception is only logged at debug level, and
                // the array is returned holding whatever was added to it.
                AlfaTranslationScanner.ScanReportQuery(reportDef.Query.Query.Trim(), array, Cntx.ModelSource);
            }
            catch (Exception ex)
            {
                LogHelper.WriteDebug(LogSubjects.Model, ex.Message, ex, false);
            }
            return array;
        }

        public void ScanForQueries(QueryInfoObject aQueryInfoObj)
        {
            // Query owners other than reports contribute nothing.
            AlfaReport owner = aQueryInfoObj.Owner as AlfaReport;
            if (owner == null)
            {
                return;
            }
            AlfaControlDef graphicControlDef = GetGraphicControlDef(owner.ViewDef);
            if ((graphicControlDef == null) || graphicControlDef.XmlDef.IsEmptyOrNull())
            {
                return;
            }
            RefApiObjectReportDef reportDef = new RefApiObjectReportDef();
            reportDef.ReadXml(graphicControlDef.XmlDef);
            try
            {
                // The format string is translated first and then filled in, so a definition named
                // "Contracts" yields "'Contracts' Query" in the untranslated case.
                aQueryInfoObj.AddQuery(reportDef.Query, string.Format(SolTr.Translate("'{0}' Query"), reportDef.Name));
            }
            catch (Exception ex)
            {
                LogHelper.WriteDebug(LogSubjects.Model, ex.Message, ex, false);
            }
        }

        /// <summary>
        /// Builds the whole view definition in memory, then stores it on the report both as an
        /// object and as serialized XML.
        /// </summary>
        public static void CreateView(AlfaModelSource ms, AlfaReport aReport)
        {
            AlfaViewDef item = new AlfaViewDef();
            item.CanCreateBookmark = true;
            item.OwnerTag = aReport;
            item.Name = "Report_View";
            item.Caption = Tr.TranslateMM(aReport.Caption);
            item.SaveContext = true;
            item.Type = AlfaViewDef.Types.GraphicView;
            item.DesignType = AlfaViewDef.DesignTypes.Undefined;
            item.Accessibility = AlfaAccessibility.Public;
            item.AssemblyName = "";
            item.AssemblyClass = "";
            item.AssemblyName = "ITPlan";
            // The view is bound to this class, so the event methods registered below resolve to
            // the handlers in this file.
            item.AssemblyClass = "ITPlanSolution.SAPContractsReport";
            AlfaMethod method = new AlfaMethod("OnEnterView", "OnEnterView");
            item.Methods.Add(method);
            AlfaControlDef def2 = new AlfaControlDef();
            def2.Name = "ParametersPanel";
            def2.Collapsable = true;
            def2.Type = "Panel";
            def2.Dock = "Top";
            def2.Height = 0x57;
            def2.TabIndex = 0;
            item.Controls.Add(def2);
            AlfaControlDef def3 = new AlfaControlDef();
            def3.Name = "SubmitButton";
            def3.Type = "Button";
            def3.DefaultButton = true;
            def3.Height = 20;
            def3.Width = 100;
            def3.Caption = "Update";
            def3.Submit = true;
            def3.Left = 300;
            def3.Top = 20;
            def3.TabIndex = 0;
            // The second argument is the handler name; for the data-set control it matches the
            // names in this class's AlfaMethodAttribute markers, for example
            // "OnGetPresentationData" for OnGetData.
            def3.Methods.Add(new AlfaMethod("OnClickSubmit", "OnButtonClick"));
            def2.Controls.Add(def3);
            // def3 is reused for the data-set control, and that reference is later passed to
            // InsertPublicationControl.
            def3 = new AlfaControlDef();
            def3.Name = "dsObjects";
            def3.Type = "Presentation";
            def3.SubType = "DataSet";
            def3.Dock = "Fill";
            def3.RefreshOnSubmit = true;
            // "PO1" ties this control to the presentation object of the same name created below.
            def3.Source = "PO1";
            def3.TabIndex = 1;
            def3.Methods.Add(new AlfaMethod("OnGetData", "OnGetPresentationData"));
            def3.Methods.Add(new AlfaMethod("OnAddInstance", "OnAddInstance"));
            def3.Methods.Add(new AlfaMethod("OnExecuteAction", "OnExecuteAction"));
            def3.Methods.Add(new AlfaMethod("OnGetSelector", "OnGetSelector"));
            def3.Methods.Add(new AlfaMethod("OnBeforeNavigate", "OnBeforeNavigate"));
            item.Controls.Add(def3);
            AlfaPresentationDef item2 = new AlfaPresentationDef();
            item.PresentationObjects.Add(item2);
            item2.Name = "PO1";
            item2.HasActionButton = false;
            item2.HasDeleteButton = true;
            item2.HasDetachButton = false;
            item2.HasEditButton = true;
            item2.HasShowButton = false;
            item2.HasExportButton = true;
            item2.HasNavigateButton = true;
            item2.HasToolBar = true;
            item2.HasCaptionBar = true;
            item2.HasZoomButton = false;
            AlfaButton button = new AlfaButton();
            item2.Buttons.Add(button);
            button.Name = "&New";
            button.ClassName = "";
            button.Caption = "New";
            button.Picture = "New";
            button.Hint = "Add new contracts.";
            button.Visible = true;
            button.DisableInShowMode = true;
            button.ViewMode = AppViewMode.Both;
            AlfaButton button2 = new AlfaButton();
            button.MenuItems.Add(button2);
            // Init finds this button by the name "AddContracts" to replace its caption.
            button2.Name = "AddContracts";
            button2.ClassName = "";
            button2.ObjectSelector = "SAPContractsSelector:REFAPI_EMPTY_SelectorDef";
            button2.Caption = "Add Contracts...";
            button2.Picture = "";
            button2.Hint = "Add new Contracts";
            button2.Visible = true;
            button2.DisableInShowMode = true;
            button2.ApplyTo = "BaseInstance";
            button2.ViewMode = AppViewMode.Both;
            button2.Operation = ButtonOperation.AddObject;
            // Multi-selection means RefBlock in OnAddInstance may carry several references.
            button2.MultiSelect = true;
            button = new AlfaButton();
            item2.Buttons.Add(button);
            // Init finds this button by name and shows it only when the report definition asks for
            // external navigation.
            button.Name = "NavigateContract";
            button.ClassName = "";
            button.Caption = "Navigate to Contract";
            button.Picture = "Navigate";
            button.Hint = "Navigate";
            button.Operation = ButtonOperation.NavigateToExternalUrl;
            button.ApplyTo = "SingleSelection";
            button.Visible = true;
            button.DisableInShowMode = false;
            button.ViewMode = AppViewMode.Both;
            AlfaPresentationItemDef definition2 = new AlfaPresentationItemDef("SEMANTICCLASS");
            definition2.CanDelete = true;
            definition2.CanDetach = false;
            definition2.CanEdit = true;
            definition2.CanShow = false;
            definition2.CanNavigate = true;
            item2.Items.Add(definition2);
            // A publication control is added only when the report has publication definitions.
            if (aReport.PublicationDefs.Count > 0)
            {
                aReport.InsertPublicationControl(item, def3);
            }
            aReport.ViewDef = item;
            aReport.View = XmlSerializableUtils.WriteXml(item);
        }

        /// <summary>
        /// Reads the report definition, prepares the config and manager, and applies the
        /// definition's button settings to the presentation object.
        /// </summary>
        private void Init(AlfaPresentationObject anObject)
        {
            reportDef = new RefApiObjectReportDef();
            // Without a control or its XML, reportDef stays an empty default definition.
            if (anObject != null && anObject.Control != null)
                reportDef.ReadXml(anObject.Control.XmlDef);
            config = new RefApiObjectConfig();
            config.CheckServerVarsXml(Cntx);
            manager = new RefApiObjectManager(Cntx);
            // OnBeforeNavigate later uses this manager to build navigation links for the
            // configured class.
            manager.SetCurrentClassConfig(reportDef.ConfigName);

            var b = anObject.FindButtonByName("AddContracts");
            if (b != null)
            {
                // An empty caption keeps the "Add Contracts..." caption set in CreateView.
                if (reportDef.AddButtonCaption != "")
                    b.Caption = Tr.TranslateMM(reportDef.AddButtonCaption);
            }
            b = anObject.FindButtonByName("NavigateContract");
            if (b != null)
            {
                b.Visible = reportDef.HasExternNavigationButton;
                if (reportDef.NavButtonCaption != "")
                    b.Caption = Tr.TranslateMM(reportDef.NavButtonCaption);
            }
            // Buttons looked up by name are shown or hidden according to the definition's flags,
            // and a name with no matching button is skipped.
            b = anObject.FindButtonByName("Edit");
            if (b != null)
            {
                b.Visible = reportDef.HasEditButton;
            }
            b = anObject.FindButtonByName("Delete");
            if (b != null)
            {
                b.Visible = reportDef.HasDeleteButton;
            }
            b = anObject.FindButtonByName("Navigate");
            if (b != null)
            {
                b.Visible = reportDef.HasNavigateButton;
            }
            // Set last, so an exception earlier in Init leaves the flag false and the next
            // OnGetData call retries.
            initialized = true;
        }

        [AlfaMethodAttribute("ViewHandler", "OnGetPresentationData")]
        public void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {
                if (!bExecute)
                    return;
                // Cleared first, so an early return or an exception leaves no stale rows from an
                // earlier call.
                anObject.DataSet = null;
                artifactRef = anObject.View.GetCntxRefValue(AlfaReport.BASEARTIFACTSELECTOR);
                AlfaReference masterReference = anObject.MasterReference;
                // A non-empty master reference overrides the artifact taken from the view's
                // context.
                if (!masterReference.IsEmpty)
                    artifactRef = masterReference;
                if (!initialized)
                    Init(anObject);
                AlfaReport report = (AlfaReport)anObject.View.ViewDef.OwnerTag;
                // A report restricted to a class shows nothing until an artifact is selected.
                if ((report != null) && (!string.IsNullOrEmpty(report.ApplyToClass)) && artifactRef.IsEmpty)
                    return;
                AlfaDataSet dataSet = GetDataSet(anObject, reportDef.Query, artifactRef, anObject.ContextReference);
                anObject.DataSet = dataSet;
            }
            catch (Exception e) { anObject.ErrorState.Set(e); };
        }

        /// <summary>
        /// Runs the definition's SQL and returns the resulting data set, or null when there is no
        /// query.
        /// </summary>
        private AlfaDataSet GetDataSet(AlfaPresentationObject anObject, ReportQueryDef aSearchEntry, AlfaReference anArtefactRef, AlfaReference aContextRef)
        {
            // Only leading whitespace is removed, so a query made only of spaces and line breaks
            // counts as empty and yields a null data set.
            string sql = aSearchEntry.Query.TrimStart(new char[] { '\r', '\n', '\t', ' ' });
            if (sql == "")
                return null;

            CustomReportExecutor re = new CustomReportExecutor(Cntx.ModelSource, AlfaDbRestrictedUserType.Report, GetReport(anObject));
            re.AutoWildCard = Cntx.ModelSource.SearchManager.AutoWildCard;

            AlfaDataSet ds = null;
            if (anObject != null)
            {
                ds = re.ExecuteQuery(anObject, sql, "", anArtefactRef, aContextRef);
                if (CommonUtil.RequireRowStereotypes(sql))
                {
                    // Row stereotypes are filled in only when the SQL text requires them.
                    CommonUtil.SetRowStereotypes(Cntx.ModelSource, ds);
                }
            }
            else
            {
                // With no presentation object, the artifact and context references are substituted
                // into the SQL text before it is executed directly.
                sql = AlfaSql.GetParametrizedSql(Cntx.ModelSource, sql, anArtefactRef, aContextRef);
                ds = re.GetDataSetByBriritorQuery(sql);
            }
            NormalizeDataSet(ds);
            return ds;
        }

        /// <summary>
        /// Removes every column whose name contains "LevelIDNum" anywhere, not just at the start.
        /// </summary>
        private void NormalizeDataSet(AlfaDataSet ds)
        {
            // The loop runs backwards because removing a column shifts later indexes. For columns
            // [A, LevelIDNum1, B], removing index 1 moves B to index 1, which has already been
            // visited, so nothing is skipped.
            for (int i = ds.Columns.Count - 1; i >= 0; i--)
            {
                if (ds.Columns[i].IndexOf("LevelIDNum") != -1)
                    ds.RemoveColumn(ds.Columns[i]);
            }
        }

        [AlfaMethodAttribute("ViewHandler", "OnAddInstance")]
        public void OnAddInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // Only the "AddRefObject" action is handled; other actions fall through with no
                // effect.
                if (anInfo.Name == "AddRefObject")
                {
                    foreach (AlfaReference reference in ((ArrayList)anInfo.RefBlock))
                    {
                        // A relation is added only when the base artifact is a stored instance (id
                        // above zero), a relation name is configured and the reference is
                        // non-empty. artifactRef is whatever the last OnGetData call set.
                        if (!artifactRef.IsEmpty && (artifactRef.InstanceId > 0) &&
                             (reportDef.BaseObjectRelation != "") && !reference.IsEmpty)
                            Cntx.AddRelation(reference, reportDef.BaseObjectRelation, artifactRef);
                    }
                    AlfaReference addedRef = AlfaReference.Empty;
                    // Only a single added reference can open an editor; adding three contracts at
                    // once stays in the view.
                    if (((ArrayList)anInfo.RefBlock).Count == 1)
                        addedRef = anInfo.RefBlock[0];

                    if (!(addedRef.IsEmpty) && reportDef.OpenEditor)
                    {
                        string aClassName = Cntx.GetClassAndStereotypeName(addedRef);
                        var defaultEditor = Cntx.ModelSource.Solution.GetClassDefaultEditorType(aClassName);
                        bool canDoTheDefaultEditor = false;
                        // A wizard default needs a wizard name for the class, while any other
                        // default needs an editor object.
                        if (defaultEditor == DefaultEditorType.Wizard)
                        {
                            if (!string.IsNullOrEmpty(Cntx.ModelSource.Solution.GetClassWizard(aClassName)))
                                canDoTheDefaultEditor = true;
                        }
                        else
                        {
                            var editor = Cntx.ModelSource.Solution.GetClassEditor(aClassName);
                            if (editor != null)
                                canDoTheDefaultEditor = true;
                        }
                        if (canDoTheDefaultEditor)
                        {
                            // Tells the framework to navigate to the new object once the add
                            // completes.
                            anInfo.NextOperation = ButtonOperation.Navigate;
                            anInfo.Reference = addedRef;
                        }
                    }
                }
            }
            catch (Exception ex) { anObject.ErrorState.Set(ex); }
        }

        [AlfaMethodAttribute("ViewHandler", "OnBeforeNavigate")]
        public override void OnBeforeNavigate(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // Normal navigation is replaced by a View operation showing the link built by the
                // manager. The manager is created in Init, so this relies on OnGetData having run.
                if (anInfo.Name == "NavigateRefObject")
                {
                    string aClassName = Cntx.GetClassAndStereotypeName(anInfo.Reference);
                    string link = manager.CreateNavigationLink(anInfo.Reference);
                    anInfo.SetOperation(ButtonOperation.View);
                    anInfo.View = link;
                }
            }
            catch (Exception ex) { anObject.ErrorState.Set(ex); }
        }

        [AlfaMethodAttribute("ViewHandler", "OnGetSelector")]
        public void OnGetSelector(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            // Every selector request ends with an error recorded in the object's error state
            // rather than an exception propagating to the caller.
            try
            {
                throw new AlfaSolutionException(SolTr.Translate("The SAP Connector is not implemented."));
            }
            catch (Exception ex) { anObject.ErrorState.Set(ex); }
        }
    }
}
