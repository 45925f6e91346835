/*
 * Builds and serves a report view whose main control is a gallery diagram. CreateView assembles
 * the view definition: a collapsible top panel with a submit button, and a fill-docked gallery
 * control bound to presentation object "PO1". It stores that definition on the report both as an
 * object and as XML. At run time OnGetReportData loads the gallery definition once into the
 * reportDef field, resolves the base artifact and runs the stored query through
 * CustomReportExecutor. It can add icon values to the dataset before handing it to the diagram.
 * GetTranslatableStrings and ScanForQueries find the same gallery control, parse its XML and pass
 * its query to the translation scanner or the query collector.
 */
using System;
using QuanoLix;
using QuanoLix.Utilities;
using AlfaCore;
using PrideRen;
using System.Drawing;
using System.Linq;

namespace ITPlanSolution
{
    [AlfaClass("ViewHandler")]
    public class CustomGalleryReport : CustomReport_ViewHandler, ITranslatableReportTemplate, IQueryOwner
    {
        /// <summary>
        /// Cached gallery definition shared by every data request on this instance. Once its
        /// Initialized flag reports true, later refreshes reuse it without reading the control XML
        /// again.
        /// </summary>
        private GalleryDiagramDef reportDef = new GalleryDiagramDef();
        private System.Collections.Hashtable legendHash = new System.Collections.Hashtable();

        public CustomGalleryReport()
        {
        }

        /// <summary>
        /// Returns the first control definition in the view's traversal whose Type is
        /// "Presentation" and SubType is "GalleryDiagram", which is the shape CreateView gives the
        /// "GalleryDiagram" control. Returns null when the view is null or nothing matches.
        /// </summary>
        private static AlfaControlDef GetGraphicControlDef(AlfaViewDef aViewDef)
        {
            if (aViewDef == null)
            {
                return null;
            }

            return aViewDef.TraverseControlDefs()
                .FirstOrDefault(c => c.Type == "Presentation" && c.SubType == "GalleryDiagram");
        }

        /// <summary>
        /// Returns an empty array when the report has no gallery control or the control's XML is
        /// empty. A scan failure is logged at debug level, and whatever strings were already added
        /// to the array are still returned.
        /// </summary>
        public AlfaStrArray GetTranslatableStrings(AlfaReport aReport)
        {
            AlfaStrArray res = new AlfaStrArray();
            AlfaControlDef contrDef = GetGraphicControlDef(aReport.ViewDef);
            if (contrDef == null || contrDef.XmlDef.IsEmptyOrNull())
            {
                return res;
            }

            // A local definition is parsed here rather than the reportDef field, so scanning
            // leaves the cached runtime definition untouched.
            GalleryDiagramDef galleryDiagramDef = new GalleryDiagramDef();
            galleryDiagramDef.ReadXml(contrDef.XmlDef);

            try
            {
                AlfaTranslationScanner.ScanReportQuery(galleryDiagramDef.Query.Trim(), res, Cntx.ModelSource);
            }
            catch (Exception e)
            {
                LogHelper.WriteDebug(LogSubjects.Translation, e.Message, e);
            }

            return res;
        }

        /// <summary>
        /// Registers the gallery query under the control's name. It does nothing unless the owner
        /// is an AlfaReport whose view has a gallery control with non-empty XML. Unlike the
        /// translation scan, the query is passed untrimmed.
        /// </summary>
        public void ScanForQueries(QueryInfoObject aQueryInfoObj)
        {
            AlfaReport alfaReport = aQueryInfoObj.Owner as AlfaReport;
            if (alfaReport == null)
            {
                return;
            }

            AlfaControlDef contrDef = GetGraphicControlDef(alfaReport.ViewDef);
            if (contrDef == null || contrDef.XmlDef.IsEmptyOrNull())
            {
                return;
            }

            GalleryDiagramDef galleryDiagramDef = new GalleryDiagramDef();
            galleryDiagramDef.ReadXml(contrDef.XmlDef);

            try
            {
                aQueryInfoObj.AddQuery(galleryDiagramDef.Query, contrDef.Name);
            }
            catch (Exception e)
            {
                LogHelper.WriteDebug(LogSubjects.Translation, e.Message, e);
            }
        }

        /// <summary>
        /// Replaces the report's view with a freshly built graphic view that routes its handler
        /// methods to this class, as named in AssemblyClass. The built definition is kept on
        /// aReport.ViewDef and serialized into aReport.View.
        /// </summary>
        public static void CreateView(AlfaModelSource ms, AlfaReport aReport)
        {
            AlfaViewDef view = new AlfaViewDef();
            view.CanCreateBookmark = true;
            view.OwnerTag = aReport;
            view.Name = "Report_View";
            view.Caption = ((AlfaReportBase)aReport).Caption.TranslateMM();
            view.SaveContext = true;
            view.Type = AlfaViewDef.Types.GraphicView;
            view.DesignType = AlfaViewDef.DesignTypes.Undefined;
            view.Accessibility = AlfaAccessibility.Public;
            view.AssemblyName = "ITPlan";
            view.AssemblyClass = "ITPlanSolution.CustomGalleryReport";

            AlfaMethod alfaMethodView = new AlfaMethod("OnEnterView", "OnEnterView");
            view.Methods.Add(alfaMethodView);

            // Collapsible 87-pixel panel docked to the top that holds the submit button.
            AlfaControlDef panelDef = new AlfaControlDef();
            panelDef.Name = "ParametersPanel";
            panelDef.Collapsable = true;
            panelDef.Type = "Panel";
            panelDef.Dock = "Top";
            panelDef.Height = 87;
            panelDef.TabIndex = 0;
            view.Controls.Add(panelDef);

            AlfaControlDef buttonDef;
            AlfaMethod methodDef;

            // Default submit button at left 300, top 20. Clicking it invokes OnClickSubmit.
            buttonDef = new AlfaControlDef();
            buttonDef.Name = "SubmitButton";
            buttonDef.Type = "Button";
            buttonDef.DefaultButton = true;
            buttonDef.Height = 20;
            buttonDef.Width = 100;
            buttonDef.Caption = "Update";
            buttonDef.Submit = true;
            buttonDef.Left = 300;
            buttonDef.Top = 20;
            buttonDef.TabIndex = 0;

            methodDef = new AlfaMethod("OnClickSubmit", "OnButtonClick");
            buttonDef.Methods.Add(methodDef);
            panelDef.Controls.Add(buttonDef);

            // The buttonDef variable is reused for the gallery control. Its Source "PO1" must
            // equal the presentation object's Name set below, and RefreshOnSubmit makes a submit
            // reload the diagram. Data requests go to OnGetReportData and actions go to
            // OnExecuteAction.
            buttonDef = new AlfaControlDef();
            buttonDef.Name = "GalleryDiagram";
            buttonDef.Type = "Presentation";
            buttonDef.SubType = "GalleryDiagram";
            buttonDef.Dock = "Fill";
            buttonDef.RefreshOnSubmit = true;
            buttonDef.Source = "PO1";
            buttonDef.TabIndex = 1;

            methodDef = new AlfaMethod("OnGetReportData", "OnGetPresentationData");
            buttonDef.Methods.Add(methodDef);
            methodDef = new AlfaMethod("OnExecuteAction", "OnExecuteAction");
            buttonDef.Methods.Add(methodDef);
            view.Controls.Add(buttonDef);

            AlfaPresentationDef poDef;
            // Of the presentation object's buttons, only export and navigate are enabled, and the
            // toolbar and caption bar are shown.
            poDef = new AlfaPresentationDef();
            view.PresentationObjects.Add(poDef);
            poDef.Name = "PO1";
            poDef.HasActionButton = false;
            poDef.HasDeleteButton = false;
            poDef.HasDetachButton = false;
            poDef.HasEditButton = false;
            poDef.HasShowButton = false;
            poDef.HasExportButton = true;
            poDef.HasNavigateButton = true;
            poDef.HasToolBar = true;
            poDef.HasCaptionBar = true;
            poDef.HasZoomButton = false;

            AlfaPresentationItemDef poItemDef;
            // Artifact items in the diagram can only be navigated; delete, detach, edit and show
            // are all disabled.
            poItemDef = new AlfaPresentationItemDef("Artifact");
            poItemDef.CanDelete = false;
            poItemDef.CanDetach = false;
            poItemDef.CanEdit = false;
            poItemDef.CanShow = false;
            poItemDef.CanNavigate = true;
            poDef.Items.Add(poItemDef);

            // At this point buttonDef refers to the gallery control, so a publication control is
            // inserted for it, but only when the report has publication definitions.
            if (aReport.PublicationDefs.Count > 0)
            {
                aReport.InsertPublicationControl(view, buttonDef);
            }

            aReport.ViewDef = view;
            aReport.View = view.WriteXml();
        }

        private void Init(AlfaPresentationObject anObject, AlfaReference aBaseRef)
        {
            reportDef.ReadXml(anObject.Control.XmlDef);
        }

        /// <summary>
        /// Runs only when bExecute is true. Any exception is shown on the diagram's caption bar
        /// instead of being thrown.
        /// </summary>
        [AlfaMethod("ViewHandler", "OnGetPresentationData")]
        public void OnGetReportData(AlfaGalleryDiagram anObject)
        {
            try
            {
                if (bExecute == false)
                {
                    return;
                }

                // The artifact comes from the view's base-artifact context selector. A non-empty
                // master reference overrides it.
                AlfaReference baseArtifact = anObject.View.GetCntxRefValue(AlfaReport.BASEARTIFACTSELECTOR);
                baseArtifact = anObject.View.GetCntxRefValue(AlfaReport.BASEARTIFACTSELECTOR);
                AlfaReference masterArtifact = anObject.MasterReference;
                if (masterArtifact.IsEmpty == false)
                {
                    baseArtifact = masterArtifact;
                }

                // A report restricted to a class needs an artifact. If none was resolved, the
                // diagram gets neither a definition nor data.
                if (string.IsNullOrEmpty(((AlfaReport)anObject.View.ViewDef.OwnerTag).ApplyToClass) == false &&
                    baseArtifact.IsEmpty)
                {
                    return;
                }

                if (reportDef.Initialized == false)
                {
                    Init(anObject, baseArtifact);
                }

                anObject.DiagramDef = reportDef;

                // A blank query leaves DataSet unassigned, so the diagram gets only its
                // definition.
                string Query = reportDef.Query.Trim();
                if (string.IsNullOrEmpty(Query) == false)
                {
                    // Executes under the Report restricted user type, using the base artifact, an
                    // empty string argument and an empty second reference.
                    AlfaDataSet ds = new CustomReportExecutor(Cntx.ModelSource, AlfaDbRestrictedUserType.Report, GetReport(anObject)).ExecuteQuery(anObject, Query, "", baseArtifact, AlfaReference.Empty);
                    if (reportDef.ShowClassIcon)
                    {
                        FillIconInformation(ds);
                    }

                    anObject.DataSet = ds;
                }
            }
            catch (Exception e)
            {
                anObject.CaptionBarException = e;
            }
        }

        /// <summary>
        /// Makes sure an "A_ITEMICON" column exists, appending it when missing. For example, a
        /// three-column dataset gets the new column at index 3. Each row then receives the "Icon"
        /// value read for its reference. Blank icon values are skipped, so the row keeps whatever
        /// the column already held.
        /// </summary>
        private void FillIconInformation(AlfaDataSet ds)
        {
            int iconColIndex = ds.Columns.IndexOf("A_ITEMICON");
            if (iconColIndex == -1)
            {
                ds.AddColumn("A_ITEMICON", AlfaValueType.String, false);
                iconColIndex = ds.Columns.Count - 1;
            }

            foreach (var dsRow in ds.Rows)
            {
                string iconValue = Cntx.GetStrValue(dsRow.Reference, "Icon");
                if (string.IsNullOrWhiteSpace(iconValue) == false)
                {
                    dsRow[iconColIndex].Set(iconValue);
                }
            }
        }

        /// <summary>
        /// Gallery actions are accepted and ignored; the override has no effect.
        /// </summary>
        [AlfaMethod("ViewHandler", "OnExecuteAction")]
        public override void OnExecuteAction(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
        }
    }
}
