/*
 * Turns a grid report definition into a diagram for a presentation object and handles that
 * diagram's toolbar actions. On each data request the handler picks a base artifact and, the first
 * time only, reads the definition and its stored settings. It then builds, lays out and renders a
 * new grid report into a fresh diagram, and adds a legend when the definition asks for one. The
 * definition-size flag and the connection display mode are kept in fields, so an action changes
 * what the next data request draws, and each connection action saves the settings under the
 * definition's name.
 */
using AlfaCore;
using PrideRen;
using MibeNor;
using System;
using System.Linq;
using QuanoLix;
using QuanoLix.Utilities;

namespace ITPlanSolution
{
    [AlfaClass("PresentationObjectHandler")]
    public class ObjectGridReport : AlfaExecutable
    {
        private GridReport report = null;
        /// <summary>
        /// Guards Init, so the definition XML and the settings are read only on the first data
        /// request this handler instance receives.
        /// </summary>
        private bool initialized = false;
        private GridReportDef reportDef = new GridReportDef();
        private AlfaReference selectedObject = AlfaReference.Empty;
        private AlfaRefArray selectedObjects = new AlfaRefArray();
        /// <summary>
        /// Toggled by the DefinitionSize action; when set, the report is laid out with the
        /// definition's cell sizes instead of the full-size layout.
        /// </summary>
        private bool bDefinitionSize = false;
        /// <summary>
        /// Set only by Init; the connection actions change it and save it, and bookmarks serialize
        /// it.
        /// </summary>
        private GridReport.GridReportSettings reportSettings = null;
        public ObjectGridReport()
            : base()
        {
        }

        /// <summary>
        /// The definition must be filled from the control XML before InitializeReportSettings runs,
        /// because the settings are built from it.
        /// </summary>
        private void Init(AlfaPresentationObject anObject, AlfaReference aBaseRef)
        {
            reportDef.ReadXml(anObject.Control.XmlDef);
            reportSettings = GridReport.GridReportSettings.InitializeReportSettings(anObject, Cntx, reportDef);
            initialized = true;
        }

        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public void OnGetData(AlfaPresentationDiagram anObject)
        {
            try
            {
                DiagramViewManager.CreateSaveSilverlightButton(anObject);
                // The view's selected base artifact is the default; a non-empty master reference
                // replaces it.
                AlfaReference baseArtifact = anObject.View.GetCntxRefValue(AlfaReport.BASEARTIFACTSELECTOR);
                AlfaReference baseRef = anObject.MasterReference;
                if (!baseRef.IsEmpty)
                    baseArtifact = baseRef;

                if (!initialized)
                    Init(anObject, baseArtifact);

                AlfaReport ownerTag = (AlfaReport)anObject.View.ViewDef.OwnerTag;
                // A report bound to one or more classes needs an object: with no base artifact the
                // diagram is cleared and the method returns before the buttons or the report are
                // touched.
                if (ownerTag != null && ownerTag.ApplyToClass != null && ownerTag.ApplyToClass.Length > 0)
                {
                    if (baseArtifact.IsEmpty)
                    {
                        anObject.Diagram = null;
                        return;
                    }
                }

                EnableButtons(anObject);
                // A new report is built from the shared definition on every request, so a toggled
                // bDefinitionSize takes effect here.
                report = new GridReport(Cntx, reportDef);
                report.CreateReport(baseArtifact, anObject.ContextReference, anObject);
                if (bDefinitionSize)
                    report.LayoutReport();
                else
                    report.LayoutFullSizeReport();

                AlfaDiagram diagram = anObject.CreateDiagram();
                GridReport.SetConnectionsDisplayMode(anObject, reportSettings.ConnectionsDisplayMode);

                diagram.State.DesignRenderType = AlfaDiagramDesignRenderType.Standard;
                diagram.State.SetInitialState();
                diagram.State.UsePenWidthForTexts = false;
                diagram.BaseReference = baseArtifact;
                report.RenderToDiagram(diagram);

                if (diagram != null)
                {
                    diagram.Dirty = true;
                    diagram.SuppressRescan = true; // added to improve performance (call to SuppressRescan after Rescan does not take in effect)
                    diagram.Rescan();
                }

                anObject.Diagram = diagram;

                if (reportDef.ShowLegend)
                    report.CreateLegend(anObject);
            }
            catch (Exception ex)
            {
                // Failures are stored on the presentation object instead of being thrown, so a
                // half-finished request keeps whatever diagram was already assigned.
                anObject.ErrorState.Set(ex, AppError.Ok);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnExecuteAction")]
        public void OnExecuteAction(AlfaPresentationDiagram anObject, AlfaActionInfo anInfo)
        {
            try
            {
                switch (anInfo.Name)
                {
                    case "DefinitionSize":
                        // Only flips the flag; the layout changes when OnGetData next runs.
                        bDefinitionSize = !bDefinitionSize;
                        break;
                    case "GenerateSLXML":
                        DiagramViewManager.SaveSilverlightXML(anObject);
                        break;
                    case "btnShowHideConnections":
                        // Flips between ShowAll and HideAll, so any current mode other than
                        // ShowAll becomes ShowAll; the mode is applied to the object at once and
                        // then saved.
                        reportSettings.ConnectionsDisplayMode = (reportSettings.ConnectionsDisplayMode == AlfaPresentationDiagram.ConnectorsDisplayModeType.ShowAll ? AlfaPresentationDiagram.ConnectorsDisplayModeType.HideAll : AlfaPresentationDiagram.ConnectorsDisplayModeType.ShowAll);    
                        anObject.ConnectorsDisplayMode = reportSettings.ConnectionsDisplayMode;
                        reportSettings.Save(Cntx, reportDef.Name);
                        break;
                    default:
                        // Any other action name goes to the grid report's connection handler,
                        // which returns the mode to keep; the settings are saved even when the
                        // action did not concern connections.
                        reportSettings.ConnectionsDisplayMode = GridReport.ExecuteConnectionActionIfAny(anInfo.Name, anObject, reportSettings.ConnectionsDisplayMode);
                        reportSettings.Save(Cntx, reportDef.Name);
                        break;
                }
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex, AppError.Ok);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnCreateBookmark")]
        public void OnCreateBookmark(AlfaView aView, AppBookMark bm)
        {
            // reportSettings is only set by Init, so before the first OnGetData nothing is stored.
            if (reportSettings != null)
                bm.ContextArgs = reportSettings.SerializeSetttings();
        }

        private void EnableButtons(AlfaPresentationObject anObject)
        {
            AlfaButton DefinitionSize = anObject.FindButtonByName("DefinitionSize");
            if (DefinitionSize != null)
            {
                // The View parent of the DefinitionSize button is shown only when both column
                // width and row height are above zero; the button's checked state is synced with
                // bDefinitionSize only in that case.
                bool bDefSize = reportDef.ColumnWidth > 0 && reportDef.RowHeight > 0;
                if (DefinitionSize.Parent != null && DefinitionSize.Parent.Name == "View")
                    DefinitionSize.Parent.Visible = bDefSize;
                if (bDefSize)
                    DefinitionSize.Checked = bDefinitionSize;
            }

            AlfaButton btnConnections = anObject.FindButtonByName("btnConnections");
            if (btnConnections != null)
            {
                // Shown when the root connections query or any cell's connections query has
                // content, which means there are connections to toggle.
                btnConnections.Visible = reportDef.RootConnectionsQueryDef.Query.HasContent() ||
                                         reportDef.Cells.Cast<GridReportCellDef>().Any(cd => cd.CellItemsConnectionsQueryDef.Query.HasContent());
            }
        }
    }
}
