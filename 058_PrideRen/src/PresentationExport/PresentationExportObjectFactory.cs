/*
 * Maps a presentation object to the export wrapper that matches its runtime type. It returns null
 * for unhandled types or when a case's conditions fail. Most types are wrapped directly. A toolbar
 * is resolved to a cockpit view export by inspecting what its activator holds. An export bar, or a
 * view flagged as a console report, yields a console report export.
 */
using QuanoLix;

namespace PrideRen.PresentationExport;

public class PresentationExportObjectFactory
{
    public AlfaPresentationExport GetPresentationExportObject(IPresentationObject? anObj)
    {
        // Filter the object that has to be exported (only 1 object can be exported at a time)
        AlfaPresentationExport? rc = null;

        // Type patterns are tried top to bottom, and the first match wins. If a listed type
        // derives from one listed earlier, its case is never reached, so keep the order in mind
        // when adding cases.
        switch (anObj)
        {
            case AlfaPresentationBusinessGraphics presentationBusinessGraphics:
                rc = new AlfaPresentationBusinessGraphicsExport(presentationBusinessGraphics);
                break;

            case AlfaMatrix matrix:
                rc = new AlfaPresentationMatrixExport(matrix);
                break;

            case AlfaPresentationGanttDiagram ganttDiagram:
                rc = new AlfaPresentationGanttExport(ganttDiagram);
                break;

            case AlfaPresentationDataTable dataTable:
                rc = new AlfaPresentationDataTableExport(dataTable);
                break;

            case AlfaGalleryDiagram galleryDiagram:
                rc = new AlfaGalleryDiagramExport(galleryDiagram);
                break;

            case AlfaPresentationDataSet dataSet:
                rc = new AlfaPresentationDatasetExport(dataSet);
                break;

            case AlfaPresentationDiagram diagram:
                rc = new AlfaPresentationDiagramExport(diagram);
                break;

            case AlfaPresentationVisioDiagram visioDiagram:
                rc = new AlfaPresentationVisioDiagramExport(visioDiagram);
                break;

            case AlfaPresentationHtml html:
                rc = new AlfaPresentationHtmlExport(html);
                break;

            case AlfaPresentationTreeDiagram treeDiagram:
                rc = new AlfaPresentationTreeDiagramExport(treeDiagram);
                break;
            
            case AlfaProfileToolBar toolbar:
                // Filter selected view inside toolbar view and check whether it is a cockpit to export or not.
                SelectorBasedObjectView? selectedView = toolbar.Activator?.Activator as SelectorBasedObjectView;
                if (selectedView?.RightView != null)
                {
                    AlfaView rightView = selectedView.RightView;
                    // Only a right view that is an object view in Cockpit mode is exported. Any
                    // other right view leaves rc null, without trying the toolbar's own view.
                    if (rightView.IsObjectView && rightView.ObjectViewMode == ObjectViewMode.Cockpit)
                    {
                        AlfaViewSummary? viewSummary = null;
                        if (toolbar.IncludeFilterSummary)
                        {
                            // The summary is taken from the selector's main View, not from the
                            // exported right view.
                            viewSummary = selectedView.View.GetViewSummary(false);
                        }

                        rc = new CockpitViewExport(rightView, viewSummary);
                    }
                }
                else
                {
                    if (toolbar.Activator?.Activator is AlfaPresentationExplorer detailsExplorer &&
                               detailsExplorer.RightView != null)
                    {
                        AlfaView rightView = detailsExplorer.RightView;
                        if (rightView.IsObjectView && rightView.ObjectViewMode == ObjectViewMode.Cockpit)
                        {
                            // This explorer path never attaches a filter summary, even when
                            // IncludeFilterSummary is set.
                            rc = new CockpitViewExport(rightView, null);
                        }
                    }
                    else
                    {
                        // This is the last fallback: the toolbar's own view, with a summary when
                        // the toolbar asks for one.
                        AlfaView toolbarView = toolbar.View;
                        if (toolbarView is { IsObjectView: true, ObjectViewMode: ObjectViewMode.Cockpit })
                        {
                            AlfaViewSummary? viewSummary = null;
                            if (toolbar.IncludeFilterSummary)
                            {
                                viewSummary = toolbarView.GetViewSummary(false);
                            }

                            rc = new CockpitViewExport(toolbarView, viewSummary);
                        }
                    }
                }

                break;

            case AlfaPresentationExportBar exportBar:
                rc = new ConsoleReportExport(exportBar.View);
                break;

            case AlfaView view:
                // A plain view is exported only as a console report. Other views leave rc null.
                if (view.IsConsoleReportView)
                {
                    rc = new ConsoleReportExport(view);
                }

                break;
            case AlfaDevExpDashboardPresentationObject devExpBoard:
                rc = new DevExpressDashboardExport(devExpBoard);
                break;
            case AlfaPresentationCardsView cView:
                rc = new PresentationCardViewExport(cView);
                break;
        }

        return rc;
    }
}
