/*
 * Builds and runs a report view that shows aspect indicators as a data set with a parameter panel,
 * export and navigation, and New, Edit and Copy buttons. CreateView writes the view definition
 * into the report as an object and as XML. At run time the framework calls the attributed handlers
 * by name. OnGetData reads the report definition from the DataSet control's XmlDef on its first
 * call, hides the New button when the definition asks for that, and builds the data through an
 * AspectIndicatorsReport that it keeps in a field. OnBeforeEdit, OnGetSelector and OnAddInstance
 * reuse that field, so they expect OnGetData to have run first. GetTranslatableStrings and
 * ScanForQueries read the same definition from the view's DataSet control to collect query text
 * and to list the queries.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Reflection;
using System.Linq;

using QuanoLix;
using QuanoLix.Utilities;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
    /// <summary>Handles Aspect Indicators Custom Report</summary>
    [AlfaClass("ViewHandler")]
    public class AspectIndicatorsReport_ViewHandler : CustomReport_ViewHandler, ITranslatableReportTemplate, IQueryOwner
    {
        /// <summary>
        /// Parsed report definition, created once by Init and then read by UpdateButtons and
        /// OnBeforeEdit.
        /// </summary>
        private AspectIndicatorsReportDef reportDef;
        /// <summary>
        /// Replaced on each OnGetData call that passes the early returns; the edit, selector and
        /// copy handlers call into whichever instance was built last.
        /// </summary>
        private AspectIndicatorsReport aspectReport;
        /// <summary>
        /// Set by Init so the definition is parsed only once for each handler instance.
        /// </summary>
        private bool initialized = false;
        AlfaReference selectedObject = AlfaReference.Empty;

        AlfaRefArray selectedObjects = new AlfaRefArray();
        Dictionary<string, Rectangle> entryRangeDict = new Dictionary<string, Rectangle>();

        #region Contructor
        public AspectIndicatorsReport_ViewHandler() : base() { }
        #endregion

        #region CreateView
        /// <summary>
        /// Static builder: it fills a new view definition and stores it on the report both as the
        /// live object and as serialized XML.
        /// </summary>
        public static void CreateView(AlfaModelSource ms, AlfaReport aReport)
        {
            // Document VIEW  /////////
            AlfaViewDef viewDef = new AlfaViewDef();
            viewDef.CanCreateBookmark = true;
            // OnGetData casts OwnerTag back to AlfaReport to check ApplyToClass, so it must stay
            // the report.
            viewDef.OwnerTag = aReport;
            viewDef.Name = "Report_View";
            viewDef.Caption = Tr.TranslateMM(aReport.Caption);
            viewDef.SaveContext = true;
            viewDef.Type = AlfaViewDef.Types.GraphicView;
            viewDef.DesignType = AlfaViewDef.DesignTypes.ReportView;
            viewDef.Accessibility = AlfaAccessibility.Public;
            viewDef.ObjectViewMode = ObjectViewMode.ObjectView;
            // The assembly and full class name point the framework at this handler class so it can
            // dispatch the method names mapped below.
            viewDef.AssemblyName = typeof(AspectIndicatorsReport_ViewHandler).Assembly.GetName().Name;
            viewDef.AssemblyClass = typeof(AspectIndicatorsReport_ViewHandler).FullName;

            viewDef.Methods.Add(new AlfaMethod("OnEnterView", "OnEnterView"));

            // Toolbar Pane
            AlfaControlDef paramsPanel = new AlfaControlDef();
            paramsPanel.Name = "ParametersPanel";
            paramsPanel.Collapsable = true;
            paramsPanel.Type = "Panel";
            paramsPanel.Dock = "Top";
            paramsPanel.Height = 87;
            paramsPanel.TabIndex = 0;

            viewDef.Controls.Add(paramsPanel);

            AlfaControlDef submitButton = new AlfaControlDef();
            submitButton.Name = "SubmitButton";
            submitButton.Type = "Button";
            submitButton.DefaultButton = true;
            submitButton.Height = 20;
            submitButton.Width = 100;
            submitButton.Caption = "Update";
            submitButton.Submit = true;
            submitButton.Left = 300;
            submitButton.Top = 20;
            submitButton.TabIndex = 0;

            submitButton.Methods.Add(new AlfaMethod("OnClickSubmit", "OnButtonClick"));

            paramsPanel.Controls.Add(submitButton);

            // The DataSet control's Source and the presentation object's Name both use this value;
            // they must match for the control to find its presentation definition.
            string poName = "PO1";
            AlfaControlDef tabCtrlDef = new AlfaControlDef();
            tabCtrlDef.Name = "AspectIndicatorsDataSet";
            tabCtrlDef.Type = "Presentation";
            tabCtrlDef.SubType = "DataSet";
            tabCtrlDef.Dock = "Fill";
            // Clicking the Update submit button reloads the data set, which calls OnGetData again.
            tabCtrlDef.RefreshOnSubmit = true;
            tabCtrlDef.Source = poName;
            tabCtrlDef.TabIndex = 1;

            // The second name in each mapping matches an AlfaMethod attribute on a handler below,
            // e.g. "OnGetPresentationData" reaches OnGetData.
            tabCtrlDef.Methods.Add(new AlfaMethod("OnGetData", "OnGetPresentationData"));
            tabCtrlDef.Methods.Add(new AlfaMethod("OnAddInstance", "OnAddInstance"));
            tabCtrlDef.Methods.Add(new AlfaMethod("OnGetSelector", "OnGetSelector"));
            tabCtrlDef.Methods.Add(new AlfaMethod("OnBeforeEdit", "OnBeforeEdit"));

            viewDef.Controls.Add(tabCtrlDef);

            AlfaPresentationDef poDef1 = new AlfaPresentationDef();
            poDef1.Name = poName;
            poDef1.AssemblyName = string.Empty;
            poDef1.AssemblyClass = string.Empty;
            poDef1.HasActionButton = false;
            poDef1.HasDeleteButton = false;
            poDef1.HasDetachButton = false;
            poDef1.HasEditButton = false;
            poDef1.HasShowButton = false;
            poDef1.HasExportButton = true;
            poDef1.HasNavigateButton = true;
            poDef1.HasToolBar = true;
            poDef1.HasCaptionBar = true;
            poDef1.HasZoomButton = false;

            viewDef.PresentationObjects.Add(poDef1);

            // Rows of the Artifact item can only be navigated; delete, detach, edit and show are
            // turned off.
            AlfaPresentationItemDef itemDef = new AlfaPresentationItemDef("Artifact");
            itemDef.CanDelete = false;
            itemDef.CanDetach = false;
            itemDef.CanEdit = false;
            itemDef.CanShow = false;
            itemDef.CanNavigate = true;

            poDef1.Items.Add(itemDef);

            // UpdateButtons looks this button up by its Name "&New" to hide it, so the name and
            // that lookup must agree.
            AlfaButton newBtn = new AlfaButton(ButtonOperation.Create);
            newBtn.Transaction = false;
            newBtn.ApplyTo = "BaseInstance";
            newBtn.RescanAfterExecution = true;
            newBtn.Caption = "New";
            newBtn.Name = "&New";
            newBtn.Picture = "New";
            poDef1.Buttons.Add(newBtn);

            poDef1.Buttons.Add(new AlfaButton(ButtonOperation.Edit)
            {
                Transaction = true,
                ApplyTo = "SingleSelection",
                ApplyToCategory = "OBJREF",
                RescanAfterExecution = true,
                Caption = "Edit",
                Name = "EditIndicators",
                View = "AspectIndicatorsReport_Editor",
                Picture = "Edit"
                
            });
            // Copy is a menu entry under New; its Name "CopyIndicators" is what OnGetSelector and
            // OnAddInstance check before acting.
            newBtn.MenuItems.Add(new AlfaButton(ButtonOperation.AddObject)
            {
                Transaction = true,
                ApplyTo = "SingleSelection",
                ApplyToCategory = "HASIND",
                RescanAfterExecution = true,
                Caption = "Copy Aspect Indicators from Selected Object...",
                Name = "CopyIndicators",
                ObjectSelector = "SimpleSelector:EMPTY_SelectorDef"
            });
            // A publication control is added only when the report has at least one publication
            // definition.
            if (aReport.PublicationDefs.Count > 0)
            {
                aReport.InsertPublicationControl(viewDef, tabCtrlDef);
            }

            aReport.ViewDef = viewDef;
            aReport.View = XmlSerializableUtils.WriteXml(viewDef);
        }
        #endregion

        #region GetGraphicControlDef
        /// <summary>
        /// Returns the first presentation control of subtype DataSet, or null when there is
        /// no view definition or no such control; its XmlDef holds the report definition read by
        /// the two scanning methods.
        /// </summary>
        static AlfaControlDef GetGraphicControlDef(AlfaViewDef aViewDef)
        {
            if (aViewDef == null) return null;
            return aViewDef.TraverseControlDefs().FirstOrDefault(c => c.Type == "Presentation" && c.SubType == "DataSet");
        }
        #endregion

        #region GetTranslatableStrings
        /// <summary>
        /// Collects translatable text from the three query lists in the report definition and
        /// returns an empty array when there is no DataSet control or its XmlDef is empty.
        /// </summary>
        public AlfaStrArray GetTranslatableStrings(AlfaReport aReport)
        {
            AlfaStrArray strings = new AlfaStrArray();
            AlfaControlDef controlDef = GetGraphicControlDef(aReport.ViewDef);
            if (controlDef == null || controlDef.XmlDef.IsEmptyOrNull()) return strings;
            AspectIndicatorsReportDef reportDef = new AspectIndicatorsReportDef();
            // ReadXml sits outside the try, so a parse error reaches the caller, while a failure
            // while scanning is only logged.
            reportDef.ReadXml(controlDef.XmlDef);
            try
            {
                foreach (IReportQuery query in reportDef.AspectQueries.OfType<IReportQuery>())
                {
                    AlfaTranslationScanner.ScanReportQuery(query.Query.Trim(), strings, Cntx.ModelSource);
                }
                foreach (IReportQuery query in reportDef.IndicatorTypeQueries.OfType<IReportQuery>())
                {
                    AlfaTranslationScanner.ScanReportQuery(query.Query.Trim(), strings, Cntx.ModelSource);
                }
                foreach (IReportQuery query in reportDef.ObjectQueries.OfType<IReportQuery>())
                {
                    AlfaTranslationScanner.ScanReportQuery(query.Query.Trim(), strings, Cntx.ModelSource);
                }
            }
            catch(Exception ex) 
            {
                LogHelper.WriteDebug(LogSubjects.System, ex.Message, ex);
            }
            
            return strings;
        }
        #endregion ITranslatableReportTemplate

        #region ScanForQueries
        /// <summary>
        /// Lists the aspect, indicator type and object queries, each tagged with a translated
        /// label; an owner that is not an AlfaReport adds nothing.
        /// </summary>
        public void ScanForQueries(QueryInfoObject aQueryInfoObj)
        {
            if (aQueryInfoObj.Owner is not AlfaReport aReport)
            {
                return;
            }

            AlfaControlDef controlDef = GetGraphicControlDef(aReport.ViewDef);
            if (controlDef == null || controlDef.XmlDef.IsEmptyOrNull()) return;
            AspectIndicatorsReportDef reportDef = new AspectIndicatorsReportDef();
            // As in GetTranslatableStrings, a parse error is thrown to the caller and a failure
            // while adding queries is only logged.
            reportDef.ReadXml(controlDef.XmlDef);
            try
            {
                foreach (PrideRen.IReportQuery query in reportDef.AspectQueries.OfType<IReportQuery>())
                {
                    aQueryInfoObj.AddQuery(query, SolTr.Translate("Aspect Query"));
                }
                foreach (PrideRen.IReportQuery query in reportDef.IndicatorTypeQueries.OfType<IReportQuery>())
                {
                    aQueryInfoObj.AddQuery(query, SolTr.Translate("Indicator Type Query"));
                }
                foreach (PrideRen.IReportQuery query in reportDef.ObjectQueries.OfType<IReportQuery>())
                {
                    aQueryInfoObj.AddQuery(query, SolTr.Translate("Object Query"));
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteDebug(LogSubjects.System, ex.Message, ex);
            }
        }
        #endregion IQueryOwner

        #region Init
        /// <summary>
        /// Reads the definition from the presentation control's own XmlDef; the base reference
        /// argument is not used here.
        /// </summary>
        void Init(AlfaPresentationObject anObject, AlfaReference aBaseRef)
        {
            reportDef = new AspectIndicatorsReportDef();
            reportDef.ReadXml(anObject.Control.XmlDef);
            initialized = true;
        }
        #endregion Init

        #region OnGetData
        [AlfaMethod("ViewHandler", "OnGetPresentationData")]
        public void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {
                // When the inherited bExecute flag is false, no data is built.
                if (!bExecute) return;

                // The master reference wins when it is set, so a detail view follows its master;
                // otherwise the base artifact from the view context is used.
                AlfaReference baseRef = anObject.View.GetCntxRefValue(AlfaReport.BASEARTIFACTSELECTOR);
                AlfaReference refToCompare = anObject.MasterReference;
                if (!refToCompare.IsEmpty) baseRef = refToCompare;

                // Init must run before UpdateButtons because UpdateButtons reads reportDef.
                if (!initialized) Init(anObject, baseRef);
                UpdateButtons(anObject);

                AlfaReport report = (AlfaReport)anObject.View.ViewDef.OwnerTag;
                // A report bound to a class with no base object builds nothing and keeps the
                // earlier aspectReport, or none if this is the first call.
                if (report != null && !string.IsNullOrEmpty(report.ApplyToClass) && baseRef.IsEmpty) return;

                aspectReport = new AspectIndicatorsReport(Cntx, reportDef);

                // The data set is built for the chosen base reference and the object's context
                // reference, then the legend is added to the same presentation object.
                anObject.DataSet = aspectReport.CreateReport(baseRef, anObject.ContextReference, anObject, true);

                aspectReport.CreateLegend(anObject);
            }
            catch (Exception ex)
            {
                // Errors are shown on the caption bar instead of being thrown to the framework.
                anObject.CaptionBarException = ex;
            }
        }
        #endregion OnGetData

        #region OnExecuteAction
        [AlfaMethod("ViewHandler", "OnExecuteAction")]
        public void OnExecuteAction(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // Handles only the GenerateSLXML action and treats the presentation object as a
                // diagram.
                if (anInfo.Name == "GenerateSLXML")
                {
                    DiagramViewManager.SaveSilverlightXML((AlfaPresentationDiagram)anObject);
                }
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex, AppError.Error);
            }
        }
        #endregion OnExecuteAction

        #region OnAddInstance
        [AlfaMethod("ViewHandler", "OnAddInstance")]
        public void OnAddInstance(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // Copies from the first selected row only. For example, rows A and B selected and
                // targets X and Y chosen give a copy from A to X and to Y, and B is ignored.
                if (anInfo.Name == "CopyIndicators")
                {
                    if (anObject.DataSet == null) return;
                    AlfaRefArray selecteObjects = anObject.DataSet.GetSelection();
                    if (selecteObjects.Count == 0) return;

                    // RefBlock holds the targets picked in the selector that OnGetSelector set up.
                    AlfaRefArray targetObjects = anInfo.RefBlock;
                    if (targetObjects.Count == 0) return;

                    aspectReport.CopyIndicators(selecteObjects[0], targetObjects);
                }
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex, AppError.Error);
            }
        }
        #endregion OnAddInstance

        #region OnBeforeEdit
        [AlfaMethod("ViewHandler", "OnBeforeEdit")]
        public void OnBeforeEdit(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
        {
            try
            {
                if (reportDef == null) return;
                // The current definition is serialized into the "ReportDef" global before the edit
                // starts.
                string reportDefXml = XmlSerializableUtils.WriteXml(reportDef);
                anObject.Globals["ReportDef"] = reportDefXml;

                // The edit reference is replaced only when the report gives a non-empty lead
                // reference for the data set; otherwise the framework's own choice stays.
                AlfaReference lead = aspectReport.GetLeadReference(anObject.DataSet);
                if (!lead.IsEmpty)
                {
                    anInfo.Reference = lead;
                }
            }
            catch(Exception ex) 
            {
                anObject.ErrorState.Set(ex, AppError.Error);
            }
        }
        #endregion OnBeforeEdit

        #region OnGetSelector
        [AlfaMethod("ViewHandler", "OnGetSelector")]
        public new void OnGetSelector(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
        {
            try
            {
                if (anInfo.Name == "CopyIndicators")
                {
                    AlfaDataSet objectDS = aspectReport.GetObjectDataSet(anObject.DataSet.GetSelection());
                    if (AlfaDataSet.IsNullOrEmpty(objectDS)) return;

                    // Used as a set of distinct class names. For example, three objects of classes
                    // A, A and B make A and B selectable.
                    Dictionary<string, string> classes = new Dictionary<string, string>();
                    for (int i = 0; i < objectDS.Count; ++i)
                    {
                        string className = Cntx.GetClassName(objectDS[i].Reference);
                        classes[className] = className;
                    }

                    // The list is cleared first so that only classes found in this data set are
                    // offered.
                    anInfo.SelectorInfo.SelectableClasses.Clear();
                    foreach (string cls in classes.Keys) anInfo.SelectorInfo.SelectableClasses.Add(cls);
                    anInfo.SelectorInfo.DataSet = objectDS;
                    anInfo.SelectorInfo.SelectorType = AlfaSelectorType.DataSet;
                    anInfo.SelectorInfo.Caption = "Select Target Objects";
                }
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex, AppError.Error);
            }
        }
        #endregion OnGetSelector

        #region UpdateButtons
        /// <summary>
        /// Hides New when the definition is single-object or not object-leading. For example,
        /// SingleObject false and ObjectLeading true leave it visible. The method never sets
        /// Visible back to true.
        /// </summary>
        void UpdateButtons(AlfaPresentationObject anObject)
        {
            if (reportDef.SingleObject || !reportDef.ObjectLeading)
            {
                AlfaButton newButton = anObject.FindButtonByName("&New");
                if(newButton != null)
                {
                    newButton.Visible = false;
                }
            }
        }
        #endregion UpdateButtons
    }
}
