using System.Linq;
using QuanoLix;
using AlfaCore;
using PrideRen.NextGen.PresentationModelFactories;
using MibeNor.Model.Response;
using Microsoft.Extensions.DependencyInjection;

namespace PrideRen
{
    public partial class AlfaBookmarkDesktop
    {
        /// <summary>
        /// Handles the events of the folder tree: selecting a folder resends the bookmark list of
        /// the right part, expanding sends the changed nodes, collapsing resends the list only when
        /// it moved the selection. Every event saves the settings and returns the toolbar state.
        /// </summary>
        public void HandleExplorerEvent(PresentationEvent e, AlfaPresentationManager manager)
        {
            // The document desktop's factory builds the right part from the control's dataset,
            // which is what the bookmark list is as well.
            DocumentDesktopModelFactory modelFactory = manager.GetModelFactory<DocumentDesktopModelFactory>();
            switch (e.Type)
            {
                case PresentationEventType.Explorer_NavigateToNode:
                    e.Sender.PreprocessEvent(e);
                    e.Sender.ExecuteEvent(e);
                    break;
                case PresentationEventType.Explorer_SelectNode:
                    // The result carries the id of the selected folder node.
                    SelectFolder(e.Result);
                    e.ResponseParts.Add(modelFactory.CreateExplorerNodeContentViewModel(Control));
                    break;
                case PresentationEventType.Explorer_ExpandNodeInfo:
                {
                    string[] nodeIds = e.EventPayload.ContainsKey("nodes")
                        ? e.EventPayload["nodes"].ToObject<string[]>()
                        : null;
                    if (nodeIds == null)
                    {
                        e.ResponseParts.Add(EmptyResponseModel.Default);
                        break;
                    }

                    var (update, changedNodes) = Explorer.ExpandNodesByNodeIDs(nodeIds);
                    var explorerUpdateModelFactory = manager.BriritorServicesProvider.GetRequiredService<PresentationExplorerUpdateModelFactory>();
                    ResponseModelPart explorerResponseModel = update
                        ? explorerUpdateModelFactory.CreateExplorerAllNodesUpdateModel(Id, Explorer.RootNode as AlfaExplNode)
                        : changedNodes.Any()
                            ? explorerUpdateModelFactory.CreateExplorerUpdateModel(changedNodes, Id)
                            : (ResponseModelPart)EmptyResponseModel.Default;
                    e.ResponseParts.Add(explorerResponseModel);
                    break;
                }
                case PresentationEventType.Explorer_CollapseNodeInfo:
                {
                    AlfaExplNode selectedNode = Explorer.SelectedNode;
                    // The event argument holds the id of the node to collapse.
                    CollapseNode((string)e.Arg);
                    if (selectedNode != Explorer.SelectedNode)
                        e.ResponseParts.Add(modelFactory.CreateExplorerNodeContentViewModel(Control));
                    else
                        e.ResponseParts.Add(EmptyResponseModel.Default);
                    break;
                }
            }

            SaveSettings();
            e.ResponseParts.Add(manager.GetModelFactory<PresentationObjectToolbarModelFactory>().CreateToolbarState(this));
        }
    }
}
