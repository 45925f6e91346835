/*
 * Shows a report view that lists the objects returned by a configurable query and lets users
 * attach more objects through a selector. CreateView builds the view definition: a collapsible
 * parameters panel with an Update button, and a DataSet presentation bound to PO1 whose handler
 * names match the attributed methods below. At run time, the first OnGetData or OnGetSelector call
 * that reaches it runs Init. Init reads the RefApiObjectReportDef stored in the control's XML,
 * opens the manager's connection and sets button captions and visibility. OnGetData stores the
 * base artifact reference, which OnAddInstance, OnBeforeNavigate and OnGetSelector then rely on,
 * so those methods expect a data load to have happened first. GetTranslatableStrings and
 * ScanForQueries re-read the definition from the view definition into a fresh object and leave the
 * runtime state alone.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Linq;
using AlfaCore;
using QuanoLix;
using PrideRen;
using ZendeLin;
using QuanoLix.Utilities;

namespace ITPlanSolution
{
    /// <summary>
    /// The handler names that CreateView attaches to controls, such as OnGetPresentationData or
    /// OnGetSelector, are the same names given in the AlfaMethodAttribute on the methods below, so
    /// renaming either side breaks the link.
    /// </summary>
    [AlfaClass("ViewHandler")]
    public class RefApiObjectReport : CustomReport_ViewHandler, ITranslatableReportTemplate, IQueryOwner
    {
        /// <summary>
        /// Set only as the last step of Init; while it is false, OnGetData and OnGetSelector call
        /// Init again, so an Init that throws partway is retried on the next call.
        /// </summary>
        private  bool initialized;
        private  RefApiObjectConfig config;
        /// <summary>
        /// Null until Init runs; OnBeforeNavigate uses it without calling Init, so it depends on an
        /// earlier data load or selector call.
        /// </summary>
        private  RefApiObjectManager manager;
        /// <summary>
        /// Starts as a default instance, so OnAddInstance before Init sees an empty
        /// BaseObjectRelation and OpenEditor false and therefore adds no relation and opens no
        /// editor.
        /// </summary>
        RefApiObjectReportDef reportDef = new RefApiObjectReportDef();

        //=================================================================================================================
        // RefApiObjectReport
        //=================================================================================================================
        public RefApiObjectReport()
        {
        }

        //=================================================================================================================
        // GetGraphicControlDef
        //=================================================================================================================
        private static QuanoLix.AlfaControlDef GetGraphicControlDef(QuanoLix.AlfaViewDef aViewDef)
        {
            // A missing view definition yields null, which both callers treat as having no report
            // definition.
            if (aViewDef == null)
                return null;

            // Takes the first control, in traversal order, with Type Presentation and SubType
            // DataSet; in views built by CreateView this is dsObjects, whose XmlDef holds the
            // serialized report definition.
            return aViewDef.TraverseControlDefs().FirstOrDefault(c => c.Type == "Presentation" && c.SubType == "DataSet");
        }

        // implementation of ITranslatableReportTemplate.GetTranslatableStrings
        // in:  AlfaReport aReport
        // out: AlfaStrArray
        // ret: collection of translatable strings which are embedded in the custom report
        //=================================================================================================================
        // GetTranslatableStrings
        //=================================================================================================================
        public QuanoLix.AlfaStrArray GetTranslatableStrings(AlfaCore.AlfaReport aReport)
        {
            var pos = new QuanoLix.AlfaStrArray();
            var controlDef = GetGraphicControlDef(aReport.ViewDef);

            // With no matching control or an empty definition, an empty array is returned instead
            // of failing.
            if (controlDef == null || controlDef.XmlDef.IsEmptyOrNull())
                return pos;

            // A separate definition object is parsed here so the instance's runtime reportDef is
            // left untouched.
            var def = new RefApiObjectReportDef();
            def.ReadXml(controlDef.XmlDef);

            try
            {
                // Only the query text is scanned, trimmed of surrounding whitespace; a failing
                // scan is logged at debug level and pos is still returned.
                AlfaCore.AlfaTranslationScanner.ScanReportQuery(def.Query.Query.Trim(), pos, Cntx.ModelSource);
            }
            catch (Exception e)
            {
                LogHelper.WriteDebug(LogSubjects.Query, e.Message, e);
            }

            return pos;
        }

        //=================================================================================================================
        // ScanForQueries
        //=================================================================================================================
        public void ScanForQueries(QueryInfoObject aQueryInfoObj)
        {
            // Only query owners that are reports are handled; any other owner type makes this a
            // no-op.
            AlfaCore.AlfaReport report = aQueryInfoObj.Owner as AlfaCore.AlfaReport;

            if (report == null)
                return;

            var controlDef = GetGraphicControlDef(report.ViewDef);

            if (controlDef == null || controlDef.XmlDef.IsEmptyOrNull())
                return;

            var def = new RefApiObjectReportDef();
            def.ReadXml(controlDef.XmlDef);

            try
            {
                // Registers the definition's query under a translated caption; for example, Name
                // "Open Items" gives "'Open Items' Query" if the translation keeps the
                // placeholder.
                aQueryInfoObj.AddQuery(def.Query, string.Format(SolTr.Translate("'{0}' Query"), def.Name));
            }
            catch (Exception e)
            {
                LogHelper.WriteDebug(LogSubjects.Query, e.Message, e);
            }

        }

        //=================================================================================================================
        // CreateView
        // in:  ModelSource ms
        //      AlfaReport aReport
        //=================================================================================================================
        public static void CreateView(AlfaCore.AlfaModelSource ms, AlfaCore.AlfaReport aReport)
        {

            // Builds a new view definition from scratch and, at the end, replaces both the
            // report's ViewDef and its serialized View, so nothing from an earlier view survives.
            QuanoLix.AlfaViewDef vdef = new QuanoLix.AlfaViewDef();
            vdef.CanCreateBookmark = true;
            vdef.OwnerTag = aReport;
            vdef.Name = "Report_View";
            vdef.Caption = AlfaCore.Tr.TranslateMM(aReport.Caption);
            vdef.SaveContext = true;
            vdef.Type = QuanoLix.AlfaViewDef.Types.GraphicView;
            vdef.DesignType = QuanoLix.AlfaViewDef.DesignTypes.Undefined; 
            vdef.Accessibility =  QuanoLix.AlfaAccessibility.Public;
            // The assembly and class name point the view at this handler class.
            vdef.AssemblyName  = "ITPlan";
            vdef.AssemblyClass = "ITPlanSolution.RefApiObjectReport";

            QuanoLix.AlfaMethod method;
            method = new QuanoLix.AlfaMethod("OnEnterView", "OnEnterView");
            vdef.Methods.Add(method);

            QuanoLix.AlfaControlDef cdef;

            // Top panel holding the submit button; its fixed height of 87 leaves room for the
            // button placed at Top 20.
            cdef = new QuanoLix.AlfaControlDef();
            cdef.Name = "ParametersPanel";
            cdef.Collapsable = true;
            cdef.Type = "Panel";
            cdef.Dock = "Top";
            cdef.Height = 87;
            cdef.TabIndex = 0;
            vdef.Controls.Add(cdef);

            QuanoLix.AlfaControlDef btnDef = new QuanoLix.AlfaControlDef();
            btnDef.Name     = "SubmitButton";
            btnDef.Type     = "Button";
            btnDef.DefaultButton = true;
            btnDef.Height   = 20;
            btnDef.Width    = 100;
            btnDef.Caption  = "Update";
            btnDef.Submit   = true;
            btnDef.Left     = 300;
            btnDef.Top      = 20;
            btnDef.TabIndex = 0;
            btnDef.Methods.Add(new QuanoLix.AlfaMethod("OnClickSubmit", "OnButtonClick"));

            cdef.Controls.Add(btnDef);

            // GetGraphicControlDef finds this control by its Presentation/DataSet type pair, and
            // Source must equal the pdef.Name "PO1" below; changing any of these values breaks the
            // lookup of the definition or the binding.
            cdef = new QuanoLix.AlfaControlDef();
            cdef.Name = "dsObjects";
            cdef.Type = "Presentation";
            cdef.SubType = "DataSet";
            cdef.Dock = "Fill";
            cdef.RefreshOnSubmit = true;
            cdef.Source = "PO1";
            cdef.TabIndex = 1;
            // Each pair maps a control event to a handler name declared by an attribute in this
            // class, e.g. OnGetData to OnGetPresentationData.
            cdef.Methods.Add(new QuanoLix.AlfaMethod("OnGetData", "OnGetPresentationData"));
            cdef.Methods.Add(new QuanoLix.AlfaMethod("OnAddInstance", "OnAddInstance"));
            cdef.Methods.Add(new QuanoLix.AlfaMethod("OnExecuteAction", "OnExecuteAction"));
            cdef.Methods.Add(new QuanoLix.AlfaMethod("OnGetSelector", "OnGetSelector"));
            cdef.Methods.Add(new QuanoLix.AlfaMethod("OnBeforeNavigate", "OnBeforeNavigate"));
            vdef.Controls.Add(cdef);

            //------------ Presentation object definition
            QuanoLix.AlfaPresentationDef pdef = new QuanoLix.AlfaPresentationDef();
            vdef.PresentationObjects.Add(pdef);
            pdef.Name = "PO1";
            pdef.HasActionButton = false;
            pdef.HasDeleteButton = true;
            pdef.HasDetachButton = false;
            pdef.HasEditButton = true;
            pdef.HasShowButton = false;
            pdef.HasExportButton = true;
            pdef.HasNavigateButton = true;
            pdef.HasToolBar = true;
            pdef.HasCaptionBar = true;
            pdef.HasZoomButton = false;

            QuanoLix.AlfaButton cb;

            cb = new QuanoLix.AlfaButton();
            pdef.Buttons.Add(cb);
            cb.Name = "&New";
            cb.ClassName = "";
            cb.Caption = "New";
            cb.Picture = "New";
            cb.Hint = "Add new objects.";
            cb.Visible = true;
            cb.DisableInShowMode = true;
            cb.ViewMode = QuanoLix.AppViewMode.Both;

            QuanoLix.AlfaButton subcb;

            subcb = new QuanoLix.AlfaButton();
            cb.MenuItems.Add(subcb);
            // Init and OnAddInstance find this item by the name "AddRefObject", so the name must
            // stay in step with both.
            subcb.Name = "AddRefObject";
            subcb.ClassName = "";
            subcb.ObjectSelector = "RefApiObjectSelector:REFAPI_EMPTY_SelectorDef";
            subcb.Caption = "Add Object...";
            subcb.Picture = "";
            subcb.Hint = "Add new object";
            subcb.Visible = true;
            subcb.DisableInShowMode = true;
            subcb.ApplyTo = "BaseInstance";
            subcb.ViewMode = QuanoLix.AppViewMode.Both;
            subcb.Operation = QuanoLix.ButtonOperation.View;
            // This is only the initial setting; OnGetSelector sets the selector's MultiSelect from
            // the definition's AllowMultiSelect.
            subcb.MultiSelect = true;

            cb = new QuanoLix.AlfaButton();
            pdef.Buttons.Add(cb);
            // Init looks this button up by name to set its visibility and caption, and
            // OnBeforeNavigate reacts only to this name.
            cb.Name = "NavigateRefObject";
            cb.ClassName = "";
            cb.Caption = "Navigate to Ref Object";
            cb.Picture = "Navigate";
            cb.Hint = "Navigate";
            cb.Operation = QuanoLix.ButtonOperation.View;
            cb.ApplyTo = "SingleSelection";
            cb.Visible = true;
            cb.DisableInShowMode = false;
            cb.ViewMode = QuanoLix.AppViewMode.Both;

            QuanoLix.AlfaPresentationItemDef pdefite = new QuanoLix.AlfaPresentationItemDef("SEMANTICCLASS");
            pdefite.CanDelete = true;
            pdefite.CanDetach = false;
            pdefite.CanEdit = true;
            pdefite.CanShow = false;
            pdefite.CanNavigate = true;
            pdef.Items.Add(pdefite);

            // The publication control is inserted only when the report has publication
            // definitions; cdef at this point is the dsObjects presentation control.
            if (aReport.PublicationDefs.Count > 0)
                aReport.InsertPublicationControl(vdef, cdef);
            
            // The object and its XML serialization are assigned together so the two stay
            // consistent.
            aReport.ViewDef = vdef;
            aReport.View = XmlSerializableUtils.WriteXml(vdef);
        }

        //=================================================================================================================
        // Init
        //=================================================================================================================
        void Init(AlfaPresentationObject anObject)
        {
            // A fresh definition is created on each call so values from an earlier Init do not
            // carry over; with no object or control, all defaults remain.
            reportDef = new RefApiObjectReportDef();

            if ((anObject!=null) && (anObject.Control!=null) )
                reportDef.ReadXml(anObject.Control.XmlDef);

            config = new RefApiObjectConfig();
            // Order matters: the manager picks its class configuration by reportDef.ConfigName
            // before opening its connection, so ReadXml must run first.
            config.CheckServerVarsXml(Cntx);
            manager = new RefApiObjectManager(Cntx);
            manager.SetCurrentClassConfig(this.reportDef.ConfigName);
            manager.InitConnection();

            // Buttons are looked up by name, and any that are not found are simply skipped below.
            AlfaButton addButton   = anObject.FindButtonByName("AddRefObject");
            AlfaButton navBUtton   = anObject.FindButtonByName("NavigateRefObject");
            AlfaButton editButton  = anObject.FindButtonByName("Edit");
            AlfaButton deleteButton= anObject.FindButtonByName("Delete");
            AlfaButton gotoButton  = anObject.FindButtonByName("Navigate");

            // An empty configured caption keeps the caption set in CreateView ("Add Object..."); a
            // non-empty one is translated.
            if ((addButton!=null) &&(this.reportDef.AddButtonCaption!="") )
                addButton.Caption = AlfaCore.Tr.TranslateMM(this.reportDef.AddButtonCaption);

            if (navBUtton!=null)
            {
                // Visibility comes from the definition, so with the default
                // HasExternNavigationButton=false the button is hidden even though CreateView made
                // it visible.
                navBUtton.Visible = this.reportDef.HasExternNavigationButton;
                if (this.reportDef.NavButtonCaption!="")
                    navBUtton.Caption = AlfaCore.Tr.TranslateMM(this.reportDef.NavButtonCaption);
            }

            if (editButton!=null)
                editButton.Visible = this.reportDef.HasEditButton;

            if (deleteButton!=null)
                deleteButton.Visible = this.reportDef.HasDeleteButton; 
            
            if (gotoButton!=null)
                gotoButton.Visible = this.reportDef.HasNavigateButton; 

            // Set last, so any exception above leaves the flag false.
            initialized = true;
        }

        //=================================================================================================================
        // OnInitObject
        //=================================================================================================================
        [AlfaMethodAttribute("ViewHandler", "OnInitObject")]
        public void OnInitObject(AlfaPresentationDataSet anObject)
        {
        }

        //=================================================================================================================
        // OnGetData
        // Occurs when a user clicks the Update command (Editor Report)
        // in: AlfaPresentationObject anObect
        // ret: none
        //=================================================================================================================
        [AlfaMethodAttribute("ViewHandler", "OnGetPresentationData")]
        public void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {
                // When bExecute is false, the method returns before the data set is touched.
                if (!bExecute)
                    return;
               
                // Cleared first so that an early return or an exception leaves no stale rows
                // showing.
                anObject.DataSet = null;

                // Stored on the instance because OnAddInstance and OnGetSelector read it later; a
                // non-empty master reference overrides the view's base artifact selector.
                artifactRef = anObject.View.GetCntxRefValue(AlfaReport.BASEARTIFACTSELECTOR);

                AlfaReference masterRef = anObject.MasterReference;
                if (!masterRef.IsEmpty)
                    artifactRef = masterRef;

                // Init runs only after artifactRef is set, and on the first call only.
                if (!this.initialized)
                    Init(anObject);

                AlfaCore.AlfaReport alfaReport = (AlfaCore.AlfaReport)anObject.View.ViewDef.OwnerTag;
                // A report bound to a class needs an artifact; without one the view stays empty
                // instead of running the query unscoped.
                if ((alfaReport != null) && !string.IsNullOrEmpty(alfaReport.ApplyToClass) && artifactRef.IsEmpty)
                    return;

                // The artifact and context references are passed so that the query can be
                // parametrized with them.
                AlfaCore.AlfaDataSet ds = GetDataSet(anObject, reportDef.Query, artifactRef, anObject.ContextReference);
                anObject.DataSet = ds;  

            }
            catch (Exception e)
            {
                // Failures are recorded on the presentation object's error state rather than
                // propagated.
                anObject.ErrorState.Set(e, QuanoLix.AppError.Error);
            }
        }

        //=================================================================================================================
        // GetDataSet
        // Execute the search entry
        // in:    AlfaPresentationObject anObject
        //        ReportQueryDef aSearchEntry
        //        AlfaReference anArtifactRef
        //        AlfaReference aContextRef
        // ret:   AlfaDataSet
        //=================================================================================================================
        private AlfaCore.AlfaDataSet GetDataSet(AlfaPresentationObject anObject, ReportQueryDef aSearchEntry, QuanoLix.AlfaReference anArtefactRef, QuanoLix.AlfaReference aContextRef)
        {
            // Only leading whitespace is stripped; a query that is blank after this returns null
            // without calling NormalizeDataSet.
            string queryStr = aSearchEntry.Query.TrimStart(new char[] { '\r', '\n', '\t', ' ' });
            if (queryStr == "")
                return null;

            // The executor is restricted to the report user type, with the report obtained from
            // the presentation object as the restricted object.
            CustomReportExecutor executor = new CustomReportExecutor(Cntx.ModelSource, AlfaCore.AlfaDbRestrictedUserType.Report, (AlfaCore.IAlfaDbRestrictedObject)GetReport(anObject));
            executor.AutoWildCard = Cntx.ModelSource.SearchManager.AutoWildCard;

            AlfaCore.AlfaDataSet ds = null;
            // With a presentation object, the query runs through it and row stereotypes are added
            // when the query needs them; otherwise the SQL is parametrized with the two references
            // and run directly. OnGetData always takes the first branch.
            if (anObject != null)
            {
                ds = executor.ExecuteQuery(anObject, queryStr, "", anArtefactRef, aContextRef);
                if (PrideRen.CommonUtil.RequireRowStereotypes(queryStr))
                    PrideRen.CommonUtil.SetRowStereotypes(Cntx.ModelSource, ds);
            }
            else
            {
                queryStr = AlfaSql.GetParametrizedSql(Cntx.ModelSource, queryStr, anArtefactRef, aContextRef, null);
                ds = executor.GetDataSetByBriritorQuery(queryStr);
            }
            
            NormalizeDataSet(ds);
            return ds;
        }

        // Remove numeric columns ('LevelIDNum')
        //=================================================================================================================
        // NormalizeDataSet
        //=================================================================================================================
        void NormalizeDataSet(AlfaDataSet ds)
        {
            // Iterates backwards so that removing a column does not shift columns not yet visited;
            // e.g. [Name, LevelIDNum1, LevelIDNum2] removes index 2, then index 1, and keeps Name.
            // Any column whose name contains the text is removed.
            for(int i=ds.Columns.Count-1; i>=0; i--)
                 if (ds.Columns[i].IndexOf("LevelIDNum") != -1)
                      ds.RemoveColumn(ds.Columns[i]);
        }

        //=================================================================================================================
        // OnAddInstance
        // in:  AlfaPresentationObject anObject
        //      AlfaActionInfo anInio
        // ret: -
        //=================================================================================================================
        [AlfaCore.AlfaMethodAttribute("ViewHandler", "OnAddInstance")]
        public void OnAddInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {   
            try
            {
                // Only the AddRefObject menu item is handled; other add actions do nothing here.
                if (anInfo.Name == "AddRefObject")
                {
                    // This is the artifact recorded by the last OnGetData call.
                    AlfaReference baseArtifactRef = this.artifactRef;
                    foreach (AlfaReference baseObject in (ArrayList)anInfo.RefBlock)
                    {
                        // Relates each selected object to the base artifact only when the artifact
                        // is non-empty with a positive instance id, a relation name is configured,
                        // and the selected reference is non-empty.
                        if (!baseArtifactRef.IsEmpty && baseArtifactRef.InstanceId > 0 && reportDef.BaseObjectRelation != "" && !baseObject.IsEmpty)
                            Cntx.AddRelation(baseObject, reportDef.BaseObjectRelation, baseArtifactRef);
                    }
                    

                    //open editor for an object - if it is the single of new objects and the report_def-Property has been set
                    AlfaReference newRef = AlfaReference.Empty;
                    // The editor is a candidate only when exactly one object was chosen; two or
                    // more selected objects never open an editor.
                    if (((ArrayList)anInfo.RefBlock).Count == 1)
                        newRef = (AlfaReference)((ArrayList)anInfo.RefBlock)[0];

                    if (!newRef.IsEmpty && reportDef.OpenEditor)
                    {
                        string className = Cntx.GetClassAndStereotypeName(newRef);
                        QuanoLix.DefaultEditorType editorType = Cntx.ModelSource.Solution.GetClassDefaultEditorType(className);
                        bool hasEditor = false;
                        // Wizard-type classes count as editable only if a wizard name is set; all
                        // other classes need an editor definition.
                        if (editorType == QuanoLix.DefaultEditorType.Wizard)
                        {
                            if (!string.IsNullOrEmpty(Cntx.ModelSource.Solution.GetClassWizard(className)))
                                hasEditor = true;
                        }
                        else
                        {
                            AlfaEditorDef ed = Cntx.ModelSource.Solution.GetClassEditor(className);
                            if (ed != null)
                                hasEditor = true;
                        }

                        if (hasEditor)
                        {
                            // Makes the framework continue by editing the single new object.
                            anInfo.NextOperation = QuanoLix.ButtonOperation.Edit;
                            anInfo.Reference = newRef;
                        }
                    }


                }

            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, QuanoLix.AppError.Error);
            }
        }

        //=================================================================================================================
        // OnBeforeNavigate
        // in:  AlfaPresentationObject anObject
        //      AlfaActionInfo anInio
        // ret: -
        //=================================================================================================================
        [AlfaCore.AlfaMethodAttribute("ViewHandler", "OnBeforeNavigate")]
        public override void OnBeforeNavigate(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {   
            try
            {
                // Only the external navigation button is handled; other navigation continues
                // unchanged.
                if (anInfo.Name == "NavigateRefObject")
                {
                    string refClassName = Cntx.GetClassAndStereotypeName(anInfo.Reference);
                    // The manager builds the link, so Init must already have run.
                    string myLink = manager.CreateNavigationLink(anInfo.Reference);

                    // The operation is switched to an external URL, and the link is passed in
                    // View.
                    anInfo.SetOperation(QuanoLix.ButtonOperation.NavigateToExternalUrl);
                    anInfo.View = myLink;
                }

            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, QuanoLix.AppError.Error);
            }
        }

        //=================================================================================================================
        // OnGetSelector
        // in:  AlfaPresentationObject anObject
        //      AlfaActionInfo anInio
        // ret: -
        //=================================================================================================================
        [AlfaCore.AlfaMethodAttribute("ViewHandler", "OnGetSelector")]
        public void OnGetSelector(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                if (!this.initialized)
                    Init(anObject);

                // A missing class configuration for the configured name is raised as an error,
                // caught below and shown on the object's error state.
                if (manager.ClassConfig == null)
                    throw new AlfaSolutionException(String.Format(SolTr.Translate("The configuration for the class {0} has not been found."), manager.ObjectClass));

                anInfo.SelectorInfo.MultiSelect = reportDef.AllowMultiSelect;
                anInfo.SelectorInfo.Caption = "Select Objects";
                anInfo.SelectorInfo.SelectorType = AlfaSelectorType.DataSet;
                // The selector is limited to the configured class, and its class selector is
                // hidden.
                anInfo.SelectorInfo.SelectableClasses.Add(manager.ClassConfig.ClassName);

                AlfaSelectorDef selDef = new AlfaSelectorDef();
                selDef.CreateClassEntry(manager.ClassConfig.ClassName, false);
                selDef.HasClassSelector = false;

                var selectorContext = new RefApiSelectorContext(manager.ClassConfig);

                // Uses the same conditions as OnAddInstance; when they hold, the base artifact is
                // added as an instance key under the relation name.
                if (!artifactRef.IsEmpty && artifactRef.InstanceId > 0 && reportDef.BaseObjectRelation != "")
                     selectorContext.InstanceKeys.Add(reportDef.BaseObjectRelation, new AlfaRefValue(artifactRef));

                // The context travels to the selector through the Tag.
                anInfo.SelectorInfo.Tag = selectorContext;
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, QuanoLix.AppError.Error);
            }
        }

    }
}
