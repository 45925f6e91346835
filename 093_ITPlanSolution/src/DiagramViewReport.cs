/*
 * Drives a report view that shows a diagram for the view's base artifact, through either the
 * standard diagram view or one of the custom views stored as XML on the view's
 * Presentation/Diagram control. OnEnterView reads that XML into reportDef and resolves diagramDef,
 * and the OnGetControlData handlers fill the selection controls. OnGetPresentationData then finds
 * or builds the diagram and records diagramRef, which the action, delete and open handlers later
 * read or reset. Because diagramRef and bAggregate are instance state, the open and delete
 * handlers act on whatever the last OnGetPresentationData resolved. The class also reports which
 * diagram definition a report uses and which of its strings need translation.
 */
using QuanoLix;
using QuanoLix.Utilities;
using AlfaCore;
using PrideRen;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace ITPlanSolution
{
    /// <summary>
    /// Shows Diagram Reports.
    /// </summary>
    [AlfaClass("ViewHandler")]
    public class DiagramViewReport : CustomReport_ViewHandler, ITranslatableReportTemplate, IMetamodelObjectsConsumer
    {
        /// <summary>
        /// Starts as an empty definition, so Views and BaseProperty can be read even when
        /// OnEnterView finds no XML.
        /// </summary>
        private DiagramViewReportDef reportDef = new DiagramViewReportDef();
        /// <summary>
        /// The report's own DiagramDef, unless the base object is itself a report diagram, in which
        /// case the definition name stored on that object wins.
        /// </summary>
        private string diagramDefName = "";
        protected AlfaDiagramDescription diagramDef = null;
        /// <summary>
        /// Reference to the stored diagram instance for the current artifact; Empty means none
        /// exists yet, and the open handlers then create one.
        /// </summary>
        private AlfaReference diagramRef = AlfaReference.Empty;
        /// <summary>
        /// Set by the ActivateAggregation action, passed once to the next diagram load or update in
        /// OnGetPresentationData, and cleared right after.
        /// </summary>
        protected bool bAggregate = false;
        /// <summary>
        /// Class id given to data set rows for custom views in OnGetDiagramViews; the row's
        /// InstanceId is the index into reportDef.Views, which lets OnGetPresentationData tell
        /// custom views from standard ones.
        /// </summary>
        private const int pseudoClassId = 19998;

        public DiagramViewReport() : base()
        {
        }

        /// <summary>
        /// Returns the first control definition, in TraverseControlDefs order, with type
        /// Presentation and subtype Diagram; that control's XmlDef holds the report definition.
        /// Returns null when there is no view definition or no such control.
        /// </summary>
        private static AlfaControlDef GetRootControlDef(AlfaViewDef aViewDef)
        {
            if (aViewDef is null)
                return null;

            return aViewDef.TraverseControlDefs().FirstOrDefault(c => c.Type == "Presentation" && c.SubType == "Diagram");
        }

        /// <summary>
        /// Returns null rather than an empty definition when the control is missing or its XML is
        /// empty, so every caller must check the result.
        /// </summary>
        public static DiagramViewReportDef ReadReportDef(AlfaViewDef aViewDef)
        {
            if (aViewDef is null)
                return null;

            AlfaControlDef rootControlDef = GetRootControlDef(aViewDef);

            DiagramViewReportDef result = new DiagramViewReportDef();

            if (rootControlDef is not null && rootControlDef.XmlDef.HasContent())
            {
                result.ReadXml("DiagramViewReportDef", rootControlDef.XmlDef);
                return result;
            }

            return null;
        }

        /// <summary>
        /// Collects each non-empty custom view name plus the strings of every indicator rule of
        /// each view; returns an empty array when the report has no diagram control or no XML.
        /// </summary>
        public AlfaStrArray GetTranslatableStrings(AlfaReport aReport)
        {
            AlfaStrArray result = new AlfaStrArray();

            AlfaControlDef rootControlDef = GetRootControlDef(aReport.ViewDef);

            if (rootControlDef is null || rootControlDef.XmlDef.IsEmptyOrNull())
                return result;

            DiagramViewReportDef rd = new DiagramViewReportDef();

            if (rootControlDef is not null && rootControlDef.XmlDef.HasContent())
            {
                rd.ReadXml("DiagramViewReportDef", rootControlDef.XmlDef);

                foreach (CustomDiagramViewDef dvd in rd.Views)
                {
                    if(!string.IsNullOrEmpty(dvd.Name))
                        result.Add(dvd.Name);

                    foreach (ReportIndicatorRule rir in dvd.IndicatorRules)
                        rir.GetTranslatedStrings(result, Cntx.ModelSource);
                }
            }

            return result;
        }

        /// <summary>
        /// Yields at most one object: the diagram definition named in the report XML, and only when
        /// the consumer is an AlfaReport and the requested type is null or DiagramDefinition.
        /// Because this is an iterator, the XML is read only when the sequence is enumerated.
        /// </summary>
        public IEnumerable<MetamodelObjectIdentifier> EnumerateUsedObjects(object aConsumer, string anObjectsType = null)
        {
            AlfaReport aReport = aConsumer as AlfaReport;

            if (aReport is not null)
            {
                if (anObjectsType == null || anObjectsType == MetamodelObjectIdentifier.DiagramDefinition)
                {
                    DiagramViewReportDef rd = ReadReportDef(aReport.ViewDef);

                    if(rd is not null && rd.DiagramDef.HasContent())
                        yield return new MetamodelObjectIdentifier(MetamodelObjectIdentifier.DiagramDefinition, rd.DiagramDef);
                }
            }
        }

        public bool RenameUsedObject(object aConsumer, MetamodelObjectIdentifier anId, string aNewName)
        {
            return false;
            // No need to rename. The diagrams are recreated when needed.
        }

        /// <summary>
        /// New reports use the ReportDiagramStatusLink graphic view as their template.
        /// </summary>
        public static void CreateView(AlfaModelSource ms, AlfaReport aReport)
        {
            CreateViewInternal(ms, aReport, "ReportDiagramStatusLink");
        }

        /// <summary>
        /// Builds a view definition from the named graphic view, renames it per report and stores
        /// it on the report both as an object and as serialized XML; if the named view does not
        /// exist, the report is left unchanged.
        /// </summary>
        protected static void CreateViewInternal(AlfaModelSource ms, AlfaReport aReport, string aViewName)
        {
            AlfaViewDef baseViewDef = ms.ViewManager.GetGraphicViewDef(aViewName);

            if (baseViewDef == null)
                return;
            AlfaViewDef viewDef = new AlfaViewDef();

            viewDef.Set(baseViewDef);

            // For example, a report with instance id 42 gets a view named Report_42.
            viewDef.Name = "Report_" + aReport.InstanceId;
            viewDef.Caption = Tr.TranslateMM(aReport.Caption);
            viewDef.DesignType = AlfaViewDef.DesignTypes.Undefined;
            viewDef.Height = 600;

            aReport.ViewDef = viewDef;
            aReport.View = XmlSerializableUtils.WriteXml(viewDef);
        }

        [AlfaMethod("ViewHandler", "OnEnterView")]
        public override void OnEnterView(IAlfaView aView)
        {
            base.OnEnterView(aView);

            // Stops when the base handler has already put the view into an error state.
            if (aView.ErrorState.IsError)
                return;

            try
            {
                // Same search as GetRootControlDef, but over the live view's controls; if no XML
                // is found, reportDef keeps its previous value.
                AlfaControlDef rootControlDef = aView.ViewDef.GetAllControls()
                                                             .OfType<AlfaControlDef>()
                                                             .FirstOrDefault(c => c.Type == "Presentation" && c.SubType == "Diagram");

                if(rootControlDef is not null && rootControlDef.XmlDef.IsEmptyOrNull() == false)
                {
                    reportDef = new DiagramViewReportDef();
                    reportDef.ReadXml(rootControlDef.XmlDef);
                }

                diagramDefName = reportDef.DiagramDef;

                AlfaClass refClass = Cntx.FindClassById(aView.BaseReference.ClassId);

                // When the base object is itself a report diagram, the definition name stored on
                // it overrides the one in the report XML.
                if (refClass != null && refClass.HasParent(AlfaArtifacts.ReportDiagramClassName))
                {
                    diagramDefName = Cntx.GetStrValue(aView.BaseReference, AlfaArtifacts.ReportDiagramDiagramDef);
                }

                // If no definition has this name, diagramDef is null; CreateNewDiagram then
                // throws, link class names stay empty and OnGetObjectPropertyValues sets no data.
                diagramDef = Cntx.ModelSource.DiagramManager.DiagramDefs.FindByName(diagramDefName);

                AlfaControl ctrl = aView.FindControlBySubType(AlfaControlDef.OPENDIAGRAM);


                // Disable "Open Diagram" if there is an OnOpenPresentationDiagram callback.
                if (ctrl != null && rootControlDef != null && rootControlDef.FindMethodByType("OnOpenPresentationDiagram") != null)
                {
                    ctrl.Visible = false;
                }
            }
            catch (Exception exc)
            {
                // Failures are shown on the view instead of being thrown to the caller.
                aView.ErrorState.Set(exc, AppError.Error);
            }
        }

        /// <summary>
        /// Creates the stored diagram instance on demand, then gives the control what it needs to
        /// open that diagram in design mode.
        /// </summary>
        [AlfaMethod("ViewHandler", "OnOpenDiagram")]
        public virtual void OnOpenDiagram(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                if (diagramRef.IsEmpty)
                    CreateNewDiagram();

                // Checked again so that an Empty reference after creation is reported as an error
                // instead of being opened.
                if (diagramRef.IsEmpty)
                    throw new AlfaSolutionException(SolTr.Translate("A new diagram object cannot be created."));

                aCtrl.Data = DiagramUtility.GetOpenDiagramData(Cntx, diagramRef, AlfaDiagramOpenInfo.OpenMode.DiagramDesign);
            }
            catch (Exception exc)
            {
                aView.ErrorState.Set(exc, AppError.Error);
            }
        }

        /// <summary>
        /// Fills a state pick list from the names ObjectStateManager returns and selects the state
        /// stored on the context object under ObjectStateDiagramStatus.
        /// </summary>
        [AlfaMethod("ViewHandler", "OnGetControlData")]
        public void OnGetObjectStates(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                AlfaStrArray stateNames = ObjectStateManager.GetStateNames(Cntx);
                AlfaDataSet ds = Cntx.CreateStringDataSet(stateNames, false, false);
                CommonUtil.TranslateMMDataSet(ds);

                string state = Cntx.GetStrValue(aView.ContextReference, AlfaArtifacts.ObjectStateDiagramStatus);

                // Adds a row at the top, ahead of the state names, before the stored state is
                // selected.
                ds.InsertRow(0);
                ds.Select(state, true);

                aCtrl.DataSet = ds;
            }
            catch (Exception exc)
            {
                aView.ErrorState.Set(exc, AppError.Error);
            }
        }

        /// <summary>
        /// Lists the link properties of diagramDef's link classes and pre-selects those saved in
        /// the context object's link-property text.
        /// </summary>
        [AlfaMethod("ViewHandler", "OnGetControlData")]
        public void OnGetLinkProperties(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                AlfaStrArray linkClassNames = new AlfaStrArray();

                if (diagramDef != null)
                {
                    linkClassNames = DiagramUtility.GetLinkClassNames(Cntx, diagramDef);
                }

                AlfaDataSet ds = DiagramUtility.GetLinkPropertiesDataSet(Cntx, linkClassNames, false);

                string checkedLinkPropStr = Cntx.GetStrValue(aView.ContextReference, AlfaArtifacts.ReportDiagramContextInfoLinkProperty, false);

                if (!AlfaDataSet.IsNullOrEmpty(ds) && checkedLinkPropStr != "")
                {
                    AlfaStrArray checkedLinkProphArray = new AlfaStrArray();
                    checkedLinkProphArray.SetFromText(checkedLinkPropStr);

                    foreach (string lp in checkedLinkProphArray)
                    {
                        // Each saved entry is either qualified as class:property or is a bare
                        // property name.
                        if (lp.IndexOf(':') != -1)
                        {
                            // A qualified entry selects its matching row directly.
                            ds.Select(lp, true);

                        }
                        else
                        {
                            // If no class reference exists in the diagram static view, mark the link in all available classes.
                            foreach (string linkCn in linkClassNames)
                            {
                                // For example, a bare entry Owner with link classes Uses and Feeds
                                // selects both Uses:Owner and Feeds:Owner.
                                string options = linkCn + ':' + lp;
                                ds.Select(options, true);
                            }
                        }
                    }

                    // Sorting by name happens only after selection, and only when the data set has
                    // rows and a saved value exists.
                    ds.SortByColumn("Name");
                }

                aCtrl.DataSet = ds;
            }
            catch (Exception exc)
            {
                aView.ErrorState.Set(exc, AppError.Error);
            }
        }

        /// <summary>
        /// Merges reference-enum rows, when the control has a range, with one row per custom view,
        /// then selects the references saved as the current diagram view.
        /// </summary>
        [AlfaMethod("ViewHandler", "OnGetControlData")]
        public virtual void OnGetDiagramViews(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                AlfaDataSet ds = null;
                AlfaValue currView = Cntx.GetValue(aView.ContextReference, AlfaArtifacts.ReportDiagramContextInfoDiagramView);

                if (!string.IsNullOrEmpty(aCtrl.ControlDef.Range))
                {
                    ((PrideRen.AlfaView) aView).CreateRefEnumDataSet(((AlfaControl) aCtrl), aView.BaseReference, currView);
                    ds = aCtrl.DataSet;
                }

                if (reportDef != null && reportDef.Views.Count > 0)
                {
                    // Without range rows, a Name data set is created with one empty row first, so
                    // the custom views have a place to go.
                    if (ds == null || ds.Columns.Count == 0)
                    {
                        ds = Cntx.CreateDataSet(AlfaArtifacts.DataSetAttributes.Name, AlfaArtifacts.DataSetAttributes.Name);
                        ds.AddEmptyRow();
                    }

                    for (int i = 0; i < reportDef.Views.Count; i++)
                    {
                        CustomDiagramViewDef dvDef = reportDef.Views[i] as CustomDiagramViewDef;
                        AlfaDataSetRow row = ds.AddEmptyRow();
                        // For example, the third custom view gets reference (pseudoClassId, 2),
                        // which OnGetPresentationData maps back to reportDef.Views[2].
                        row.Reference = new AlfaReference(pseudoClassId, i);
                        row[0].Set(dvDef.Name);
                        // The untranslated name is kept as the datum beside its translation.
                        row[0].TranslatedDatum = Tr.TranslateMM(dvDef.Name);
                    }

                    // Sorts by the first column unless sort columns were already set, so custom
                    // views are ordered among the range rows.
                    if(ds.SortColumns.Count == 0)
                    {
                        ds.SortColumns.Add(ds.Columns[0]);
                    }

                    ds.Sort();
                }

                // If no range and no custom views are defined, an empty data set is used.
                if (ds == null)
                    ds = Cntx.CreateDataSet(AlfaArtifacts.DataSetAttributes.Name, AlfaArtifacts.DataSetAttributes.Name);

                // Selection matches by reference, so a saved pseudo reference selects its custom
                // view row again.
                AlfaRefArray refs = currView.GetReferences();
                ds.Select(refs, true);
                aCtrl.DataSet = ds;
            }
            catch (Exception exc)
            {
                aView.ErrorState.Set(exc, AppError.Error);
            }
        }
    
        /// <summary>
        /// Does nothing when no diagram definition was resolved; otherwise lists the property
        /// values for the definition's available classes and selects each entry of the saved
        /// object-property-value text.
        /// </summary>
        [AlfaMethod("ViewHandler", "OnGetControlData")]
        public virtual void OnGetObjectPropertyValues(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                if (diagramDef != null)
                {
                    AlfaStrArray filterPropClasses = DiagramUtility.GetAvailableClasses(Cntx, diagramDef);
                    AlfaDataSet ds = DiagramUtility.GetObjectPropertyValuesDataSet(Cntx, filterPropClasses);

                    string objectPropertyValues = Cntx.GetStrValue(aView.ContextReference, AlfaArtifacts.ReportDiagramContextInfoObjectPropertyValue, false);

                    AlfaStrArray objectPropertyValuesArray = new AlfaStrArray();
                    objectPropertyValuesArray.SetFromText(objectPropertyValues);
                    for (int i = 0; i < objectPropertyValuesArray.Count; i++)
                    {
                        ds.Select(objectPropertyValuesArray[i], true);
                    }

                    aCtrl.DataSet = ds;
                }
            }
            catch (Exception exc)
            {
                aView.ErrorState.Set(exc, AppError.Error);
            }
        }

        /// <summary>
        /// Resolves the artifact and its stored diagram, then either loads that diagram or builds a
        /// new one from the definition, through a custom view or the DiagramViewManager, and places
        /// the result on the presentation object.
        /// </summary>
        [AlfaMethod("ViewHandler", "OnGetPresentationData")]
        public void OnGetPresentationData(AlfaPresentationDiagram anObject)
        {
            try
            {
                // Returns before the reset below, so the previous diagram stays in place while
                // bExecute is false.
                if (bExecute == false)
                    return;

                // Both are cleared first, so a failure further down leaves no stale diagram or
                // reference.
                anObject.Diagram = null;
                diagramRef = AlfaReference.Empty;


                /// Retrieve the stored DiagramReference for the designated BaseObject...
                if (anObject.View.ViewDef.OwnerTag == null)
                {
                    // Without an owner tag, the presentation's base reference is the artifact;
                    // otherwise the report's base artifact selector supplies it.
                    artifactRef = anObject.BaseReference;
                }
                else
                {
                    artifactRef = anObject.View.GetCntxRefValue(AlfaReport.BASEARTIFACTSELECTOR);
                }

                // A non-empty master reference overrides both of these.
                AlfaReference masterRef = anObject.MasterReference;
                if (masterRef.IsEmpty == false)
                {
                    artifactRef = masterRef;
                }

                AlfaClass refClass = Cntx.FindClassById(artifactRef.ClassId);

                // The diagram is found in this order: the artifact is itself a report diagram (its
                // master object then becomes the artifact); the report names a base property that
                // holds the diagram; or a query matches on master object and definition name.
                if (refClass != null && refClass.HasParent(AlfaArtifacts.ReportDiagramClassName))
                {
                    diagramRef = artifactRef;
                    artifactRef = Cntx.GetRefValue(diagramRef, AlfaArtifacts.ReportDiagramMasterObject);
                }
                else if (!reportDef.BaseProperty.IsEmptyOrNull())
                {
                    diagramRef = Cntx.GetRefValue(artifactRef, reportDef.BaseProperty);
                }
                else if (!artifactRef.IsEmpty && diagramDef != null)
                {
                    //old implicit association between reportobject and its report diagram (no linkage in metamodel)
                    AlfaSql sql = new AlfaSql(AlfaArtifacts.ReportDiagramClassName, "", "");
                    // Single quotes in the definition name are doubled so the name stays inside
                    // the quoted literal.
                    sql.Where = "(AND  " + AlfaArtifacts.ReportDiagramMasterObject + " = " + artifactRef.ToSqlString() + " " + AlfaArtifacts.ReportDiagramDiagramDef + " = '" + diagramDef.Name.Replace("'", "''") + "')";
                    AlfaDataSet dataSet = Cntx.GetDataSet(sql);
                    // With several matches, the first row is used; with none, diagramRef stays
                    // Empty.
                    if (dataSet.Count > 0)
                    {
                        diagramRef = dataSet[0].Reference;
                    }
                }

                // Button state depends on diagramRef and artifactRef, so these calls come after
                // both are settled.
                UpdateButtons(anObject);
                EnableButtons(anObject);

                AlfaDiagram diagram = null;
                AlfaReference currViewContextRef = anObject.ContextReference;
                AlfaReference diagramViewRef = Cntx.GetRefValue(currViewContextRef, AlfaArtifacts.ReportDiagramContextInfoDiagramView);

                // A pseudo-class reference whose index falls within reportDef.Views selects a
                // custom view; any other value, including Empty or an index out of range, falls
                // through to the standard view.
                if (diagramViewRef.ClassId == pseudoClassId && diagramViewRef.InstanceId < reportDef.Views.Count)
                {
                    /// The new diagram (custom) view...
                    CustomDiagramViewDef customViewDef = reportDef.Views[diagramViewRef.InstanceId] as CustomDiagramViewDef;
                    CustomDiagramView view = new CustomDiagramView(Cntx, customViewDef);

                    if (!diagramRef.IsEmpty)
                    {
                        /// Load an existing diagram...
                        diagram = view.LoadInformationFlowDiagram(anObject, artifactRef, diagramRef, currViewContextRef, bAggregate);
                    }
                    else
                    {
                        /// Create a new diagram...
                        AlfaDiagramCreateInfo info = GetDiagramCreateInfo();
                        diagram = Cntx.ModelSource.DiagramManager.CreateNewDiagram(info, Cntx.ModelSource);

                        InformationFlowDiagramContext diagramContext = InformationFlowStaticDiagram.CreateDiagramContext(Cntx, anObject, diagram, currViewContextRef);

                        view.UpdateInformationFlowDiagram(anObject, artifactRef, diagram, diagramContext, bAggregate);
                    }

                    // Aggregation applies to this one rendering only.
                    if (bAggregate == true)
                        bAggregate = false;
                }
                else
                {
                    /// The new diagram (the standard) view...
                    DiagramViewManager man = new DiagramViewManager(Cntx);

                    if (!diagramRef.IsEmpty)
                    {
                        diagram = man.LoadInformationFlowDiagram(anObject, diagramRef, currViewContextRef, diagramViewRef, bAggregate);
                    }
                    else
                    {
                        AlfaDiagramCreateInfo info = GetDiagramCreateInfo();
                        diagram = Cntx.ModelSource.DiagramManager.CreateNewDiagram(info, Cntx.ModelSource);
                        InformationFlowDiagramContext diagramContext = InformationFlowStaticDiagram.CreateDiagramContext(Cntx, diagram, currViewContextRef);

                        man.UpdateInformationFlowDiagram(anObject, diagram, diagramContext, diagramViewRef, bAggregate);
                    }

                    if (bAggregate == true)
                        bAggregate = false;
                }

                anObject.Diagram = diagram;
            }
            catch (Exception exc)
            {
                // Errors appear in the caption bar, and Diagram stays null from the reset above.
                anObject.CaptionBarException = exc;
            }
        }

        /// <summary>
        /// DeleteCurrentDiagram deletes the stored diagram instance, if there is one, and forgets
        /// it; ActivateAggregation marks the next rendering as aggregated. Other actions are
        /// ignored.
        /// </summary>
        [AlfaMethod("ViewHandler", "OnExecuteAction")]
        public override void OnExecuteAction(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                switch (anInfo.Name)
                {
                    case AlfaArtifacts.ActionInfo.DeleteCurrentDiagram:
                        {
                            if (!diagramRef.IsEmpty)
                            {
                                Cntx.DeleteInstance(diagramRef);
                            }

                            diagramRef = AlfaReference.Empty;
                            break;
                        }
                    case AlfaArtifacts.ActionInfo.ActivateAggregation:
                        {
                            bAggregate = true;
                            break;
                        }
                }
            }
            catch (Exception exc)
            {
                anObject.ErrorState.Set(exc, AppError.Error);
            }
        }

        [AlfaMethod("ViewHandler", "OnDeleteInstance")]
        public void OnDeleteInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                AlfaReference instanceRef = AlfaReference.Empty;
                // Leaves Empty in anInfo when there is no stored diagram or when the diagram is
                // the artifact itself, so a base object that is a report diagram is not handed
                // over.
                if (!diagramRef.IsEmpty && !diagramRef.Equals(artifactRef))
                {
                    instanceRef = diagramRef;
                    diagramRef = AlfaReference.Empty; // Marker: do not save in OnSetPresentationObjectData.
                }

                anInfo.Reference = instanceRef;
            }
            catch (Exception exc)
            {
                anObject.ErrorState.Set(exc, AppError.Error);
            }
        }

        /// <summary>
        /// Follows the same flow as OnOpenDiagram, but for the presentation's button: create the
        /// diagram if needed, refresh button visibility for the new reference, then return the open
        /// data in anInfo.Parameters.
        /// </summary>
        [AlfaMethod("ViewHandler", "OnOpenPresentationDiagram")]
        public virtual void OnOpenPresentationDiagram(AlfaPresentationDiagram anObject, AlfaActionInfo anInfo)
        {
            try
            {
                if (diagramRef.IsEmpty)
                    CreateNewDiagram();

                if (diagramRef.IsEmpty)
                    throw new AlfaSolutionException(SolTr.Translate("A new diagram object cannot be created."));

                EnableButtons(anObject);

                anInfo.Parameters = DiagramUtility.GetOpenDiagramData(Cntx, diagramRef, AlfaDiagramOpenInfo.OpenMode.DiagramDesign);
            }
            catch (Exception exc)
            {
                anObject.ErrorState.Set(exc, AppError.Error);
            }
        }

        /// <summary>
        /// Ensures an Action menu button exists with one EditDiagram child that opens the
        /// presentation diagram; because buttons are looked up by name first, repeated calls add no
        /// duplicates.
        /// </summary>
        protected void UpdateButtons(AlfaPresentationObject anObject)
        {
            AlfaButton b = anObject.FindButtonByName(AlfaArtifacts.ButtonInfo.New);
            if (b == null)
            {
                b = anObject.RootButton.CreateChildButton(AlfaButtonType.Action);
                b.Name = AlfaArtifacts.ButtonInfo.New;
                b.Caption = Tr.TranslateMM("Action");
                b.Picture = "Action";
            }

            if (b.FindButtonByName("EditDiagram") == null)
            {
                AlfaButton b1 = b.CreateChildButton(AlfaButtonType.Action);
                b1.Name = "EditDiagram";
                b1.Operation = ButtonOperation.Design_OpenPresentationDiagram;
                b1.ApplyTo = AlfaArtifacts.bsChoiceBaseInstance;
                b1.DisableInShowMode = true;
                b1.ViewMode = AppViewMode.Edit;
                b1.EditAfterCreate = true;
                b1.Caption = SolTr.Translate("Open Diagram...");
            }
        }

        protected override void EnableButtons(AlfaPresentationObject anObject)
        {
            base.EnableButtons(anObject);

            AlfaButton b = anObject.FindButtonByName(AlfaArtifacts.ActionInfo.DeleteCurrentDiagram);
            if (b != null)
            {
                // The delete button is shown only when a stored diagram exists that is separate
                // from the artifact, the same test OnDeleteInstance uses.
                bool bVis = !diagramRef.IsEmpty && !diagramRef.Equals(artifactRef);
                b.Visible = bVis;
            }
        }

        /// <summary>
        /// Requires diagramDef; creates a stored diagram instance and keeps only its reference.
        /// </summary>
        private void CreateNewDiagram()
        {
            if (diagramDef == null)
                throw new AlfaSolutionException(SolTr.Translate("A diagram definition must be defined for the new diagram."));

            AlfaDiagramCreateInfo info = GetDiagramCreateInfo();
            diagramRef = Cntx.ModelSource.DiagramManager.CreateNewDiagramReference(info, Cntx.ModelSource);
        }

        /// <summary>
        /// For example, a definition captioned Network and an artifact imaged Server A give the
        /// name "Network for Server A" through the translated format; a blank image is replaced by
        /// "Object".
        /// </summary>
        private AlfaDiagramCreateInfo GetDiagramCreateInfo()
        {
            string desc = Cntx.ModelSource.GetRefImage(artifactRef).Image;
            if (string.IsNullOrEmpty(desc))
            {
                desc = SolTr.Translate("Object");
            }
            string diagramName = string.Format(SolTr.Translate("{0} for {1}"), Tr.TranslateMM(diagramDef.Caption), desc);

            AlfaDiagramCreateInfo info = new AlfaDiagramOperationInfo().CreateInfo;
            info.DiagramClass = AlfaArtifacts.ReportDiagramClassName;
            info.DiagramName = diagramName;
            info.DiagramDef = diagramDef.Name;
            info.BaseReference = artifactRef;
            info.BaseProperty = reportDef.BaseProperty;
            // BackProperty is the same master-object attribute that OnGetPresentationData reads
            // and queries on to find this diagram again.
            info.BackProperty = AlfaArtifacts.ReportDiagramMasterObject;

            return info;
        }

    }
}
