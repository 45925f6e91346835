/*
 * Turns a presentation-layer explorer tree into client models for a DevExtreme tree list, and
 * turns later node updates and search results into client update payloads. Convert assembles the
 * optional expand/collapse toolbar, the optional search box, the context menu with its rendered
 * button template, and the tree list options. The nested node hierarchy is flattened into a plain
 * parent-id list by the recursive, lazy ConvertNodes. ConvertNodes also records expanded node ids
 * in a NodesStateHolder supplied by the caller, so each caller must fully enumerate the flattened
 * sequence before it reads that holder.
 */
using TalleRia.Models.ClientContentModels;
using TalleRia.Models.ClientContentModels.DxToolbar;
using TalleRia.Models.ClientContentModels.DxTreeList;
using TalleRia.Models.ClientContentModels.ExplorerTree;
using TalleRia.Support;
using MibeNor.Model.Response;
using DevExtreme.AspNet.Data;
using Microsoft.AspNetCore.Mvc.Infrastructure;

namespace TalleRia.PresentationResponseConverters;

public class ExplorerTreeConverter :
    IPresentationModelToClientModelConverter<ExplorerTreeModel>,
    IControlUpdateResponseConverter<ExplorerUpdateModel>,
    IControlUpdateResponseConverter<ExplorerSearchResultModel>
{
    private readonly IIconSourceUrlProvider _iconUrlProvider;
    private readonly ViewToStringRenderer _viewRenderer;
    private readonly AlfaIconElementModelConverter _iconElementConverter;
    private readonly ContextMenuConverter _contextMenuConverter;

    public ExplorerTreeConverter(
        IActionContextAccessor actionContextAccessor,
        IIconSourceUrlProvider iconUrlProvider,
        ViewToStringRenderer viewRenderer,
        AlfaIconElementModelConverter iconElementConverter,
        ContextMenuConverter contextMenuConverter)
    {
        _iconUrlProvider = iconUrlProvider;
        _iconElementConverter = iconElementConverter;
        _contextMenuConverter = contextMenuConverter;
        _viewRenderer = viewRenderer;
    }

    public async IAsyncEnumerable<AlfaControlClientModelBase> Convert(ExplorerTreeModel treeModel)
    {
        // Icon sources other than stock font icons and None are resolved to URLs by the provider,
        // and the result is written back into the incoming model; this must run before the icon
        // view is rendered below, because that view reads the same ContextMenuIcon.
        if (treeModel.ContextMenuIcon is { IconSourceType: not IconModel.IconSourceTypes.StockFontIcon and not IconModel.IconSourceTypes.None })
        {
            treeModel.ContextMenuIcon.IconSource = _iconUrlProvider.GetIconSourceUrl(treeModel.ContextMenuIcon.IconSource);
        }

        ExplorerTreeToolbarModel? treeToolbarModel = treeModel.Toolbar;
        ToolbarClientModel? treeToolbarClientModel = null;

        if (treeToolbarModel is not null)
        {
            // The CSS classes on these two buttons must stay identical to ExpandAllButtonCssClass
            // and CollapseAllButtonCssClass in the returned model, which the client is given to
            // locate the buttons.
            treeToolbarClientModel = new ToolbarClientModel
            {
                Items =
                [
                    new ToolbarItemButtonClientModel
                    {
                        Location = "after",
                        ShowText = true,
                        Options = new DxButtonClientModel
                        {
                            ActiveStateEnabled = false,
                            Text = treeToolbarModel.ExpandAllText,
                            StylingMode = DevExtreme.AspNet.Mvc.ButtonStylingMode.Text,
                            ElementAttr = new Dictionary<string, string>() { { "class", "explorer-button-expand-all" }, },
                            ServerSidePresentationEventTypeName = treeModel.ExpandAllNodesPresentationEventType,
                        }
                    },
                    new ToolbarItemButtonClientModel
                    {
                        Location = "after",
                        ShowText = true,
                        Options = new DxButtonClientModel
                        {
                            ActiveStateEnabled = false,
                            Text = treeToolbarModel.CollapseAllText,
                            StylingMode = DevExtreme.AspNet.Mvc.ButtonStylingMode.Text,
                            ElementAttr = new Dictionary<string, string>() { { "class", "explorer-button-collapse-all" }, },
                            ServerSidePresentationEventTypeName = treeModel.CollapseAllNodesPresentationEventType,
                        }
                    },
                ]
            };
        }

        // The button template is rendered only when a context menu exists, as partial-view HTML of
        // ContextMenuIcon.
        string? contextMenuTemplate = treeModel.ContextMenu is not null
            ? await _viewRenderer.RenderAsync("~/ControlViews/IconView.cshtml", treeModel.ContextMenuIcon, partial: true)
            : null;

        var nodesStateHolder = new NodesStateHolder();
        // ToArray drives the lazy ConvertNodes iterator to the end, which fills nodesStateHolder;
        // without it, HasExpandedNodes would be read before any node had been visited. Top-level
        // nodes get an empty-string parent, matching RootValue below.
        var contNodes = ConvertNodes(treeModel.Nodes, string.Empty, nodesStateHolder).ToArray();


        // The plain data structure relies on KeyExpr "id", ParentIdExpr "parentId" and RootValue
        // "" matching the flattened items. HasItemsExpr lets a node show an expander before its
        // children are loaded. When no node is expanded, ExpandedRowKeys is null rather than an
        // empty array.
        DxTreeListOptionsClientModel lstOptions = new DxTreeListOptionsClientModel
        {
            AutoNavigateToFocusedRow = true,
            ExpandedRowKeys = nodesStateHolder.HasExpandedNodes ? nodesStateHolder.ExpandedNodes.ToArray() : null,
            SelectedRowKeys = treeModel.SelectedNodeID is not null ? [treeModel.SelectedNodeID,] : null,
            FocusedRowKey = treeModel.SelectedNodeID,
            ShowBorders = false,
            ShowColumnHeaders = false,
            ShowColumnLines = false,
            ShowRowLines = false,
            KeyExpr = "id",
            Selection = new DxTreeListSelectionClientModel
            {
                Mode = treeModel.IsMultiSelect is true ? "multiple" : "single",
            },
            HasItemsExpr = "hasItems",
            DataStructure = "plain",
            ParentIdExpr = "parentId",
            Paging = new DxTreeListPagingClientModel
            {
                Enabled = false,
            },
            RemoteOperations = new DxTreeListRemoteOperationsClientModel
            {
                Filtering = true,
            },
            RootValue = string.Empty,
            Columns = [new DxTreeListColumnClientModel { Name = "content", DataField="text" },],
        };

        // The search box is built only when a toolbar exists and both SearchToolID and
        // SearchPresentationEventType are non-empty. InputComponentIndex 0 and TextComponentIndex
        // 1 are positions in the Items array below, so reordering those items means updating the
        // indexes.
        ExplorerTreeSearchBoxClientModel? searchBox = treeToolbarModel is not null
                                                   && !string.IsNullOrEmpty(treeToolbarModel.SearchToolID)
                                                   && !string.IsNullOrEmpty(treeModel.SearchPresentationEventType)
            ? new ExplorerTreeSearchBoxClientModel
            {
                ContainerId = treeToolbarModel.SearchToolID,
                SearchToolbar = new ToolbarClientModel
                {
                    ElementAttr = new Dictionary<string, string>() { { "class", "explorer-search-bar" }, },
                    Items =
                    [
                        new ToolbarItemTextInputClientModel
                        {
                            Options = new DxTextBoxClientModel
                            {
                                Placeholder = treeToolbarModel.SearchPlaceholder,
                                Hint = treeToolbarModel.SearchTooltip,
                                LabelMode = "hidden",
                                Width = "100%",
                                Buttons =
                                [
                                    new DxSelectBoxButtonClientModel
                                    {
                                        // The search icon is a disabled text-style button placed
                                        // before the input, so it can't be clicked.
                                        Location = "before",
                                        Name = "explorerTreeSearchIcon",
                                        Options = new DxButtonClientModel
                                        {
                                            Icon = treeToolbarModel.SearchIcon,
                                            StylingMode = DevExtreme.AspNet.Mvc.ButtonStylingMode.Text,
                                            Disabled = true,
                                        },
                                    },
                                ],
                            },
                            Location = "before",
                        },
                        new ToolbarItemTextClientModel
                        {
                            Text = string.Empty,
                            Location = "before",
                        },
                    ],
                },
                InputComponentIndex = 0,
                TextComponentIndex = 1,
            }
            : null;

        // The sequence yields exactly one model. The context menu target selector combines the
        // tree id and the indicator class; for example, id "tree1" and class "ctx" give "#tree1
        // .ctx".
        yield return new ExplorerTreeClientModel
        {
            ContainerId = treeModel.Id,
            TreeListOptions = lstOptions,
            SearchBox = searchBox,
            ToolbarContainerId = treeToolbarModel?.Id,
            Toolbar = treeToolbarClientModel,
            ExpandAllButtonCssClass = "explorer-button-expand-all",
            CollapseAllButtonCssClass = "explorer-button-collapse-all",
            NodeContextMenuId = treeModel.NodeContextMenuID,
            ContextMenuButtonCssClass = treeModel.ContextMenuIndicatorCssClass,
            ExpandNodePresentationEventType = treeModel.ExpandNodePresentationEventType,
            CollapseNodePresentationEventType = treeModel.CollapseNodePresentationEventType,
            ExpandAllNodesPresentationEventType = treeModel.ExpandAllNodesPresentationEventType,
            CollapseAllNodesPresentationEventType = treeModel.CollapseAllNodesPresentationEventType,
            SearchPresentationEventType = treeModel.SearchPresentationEventType,
            ContextMenu = _contextMenuConverter.Convert(treeModel.ContextMenu, $"#{treeModel.Id} .{treeModel.ContextMenuIndicatorCssClass}"),
            ContextMenuButtonTemplate = contextMenuTemplate,
            NodeClickServerEventName = treeModel.NodeClickServerEventName,
        };
    }

    /// <summary>
    /// Collects ids of expanded nodes in the order ConvertNodes visits them; duplicates aren't
    /// filtered here.
    /// </summary>
    private class NodesStateHolder
    {
        internal void RegisterExpandedNode(ExplorerNodeModel node) => ExpandedNodes.Add(node.Id);
        internal bool HasExpandedNodes => ExpandedNodes.Any();
        internal List<string> ExpandedNodes { get; } = [];
    }

    /// <summary>
    /// Walks the tree depth-first, yielding each node before its descendants, and gives every child
    /// its parent's Id as ParentId. A null list yields nothing. For example, expanded A with
    /// children B and C yields A (parent ""), B (parent A), C (parent A) and records [A]. Because
    /// the method is an iterator, nothing is converted or registered until the result is
    /// enumerated.
    /// </summary>
    private IEnumerable<DxTreeListPlainDataStuctureItemClientModel> ConvertNodes(
        IList<ExplorerNodeModel>? nodes,
        string? parentId,
        NodesStateHolder stateHolder)
    {
        if (nodes == null)
            yield break;
        foreach (var nodeModel in nodes)
        {
            // A node with Icon set is treated as a stock font icon; otherwise RelativeImagePath is
            // used as a relative path, or an empty string if both are null.
            var nodeIcon = nodeModel.Icon is null ? IconModel.IconSourceTypes.IconRelativePath : IconModel.IconSourceTypes.StockFontIcon;
            var icon = new IconModel
            {
                IconSourceType = nodeIcon,
                IconSource = nodeModel.Icon ?? nodeModel.RelativeImagePath ?? string.Empty,
            };

            var nodeClientModel = new DxTreeListPlainDataStuctureItemClientModel
            {
                ParentId = parentId,
                Id = nodeModel.Id,
                Icon = _iconElementConverter.Convert(icon),
                Text = nodeModel.Caption ?? string.Empty,
                Expanded = nodeModel.Expanded,
                HasItems = nodeModel.CanHaveNodes,
                HasContextMenu = nodeModel.CanHaveContextMenu,
                HasRightView = nodeModel.HasRightView,
            };
            // The node is registered before it is yielded, so by the time a consumer sees a node,
            // its expanded state is already in the holder.
            if (nodeModel.Expanded)
                stateHolder.RegisterExpandedNode(nodeModel);
            yield return nodeClientModel;
            foreach (var item in ConvertNodes(nodeModel.Nodes, nodeModel.Id, stateHolder))
            {
                yield return item;
            }
        }
    }

    /// <summary>
    /// Null Items counts as an empty update. Each item's nodes are flattened under that item's
    /// ParentNodeId, and the result is then sorted by Id, so the parent-before-child order from
    /// ConvertNodes is not kept.
    /// </summary>
    public ControlDataBaseClientModel ConvertUpdateModel(ExplorerUpdateModel updModel)
    {
        var updNodesModels = updModel.Items ?? Enumerable.Empty<ExplorerUpdateModelItem>();

        NodesStateHolder stateHolder = new NodesStateHolder();
        // ToArray fills stateHolder before expandedIds reads it below.
        var descriptors = updNodesModels
                 .SelectMany(el => ConvertNodes(el.ExplorerNodes, el.ParentNodeId, stateHolder))
                 .OrderBy(node => node.Id)
                 .ToArray();

        // A "full" update expands only nodes flagged Expanded, or sends null if there are none.
        // Any other update type also adds every item's ParentNodeId and removes duplicates, so the
        // parents receiving new children stay open. For example, one item under "p1" with no
        // expanded nodes gives ["p1"].
        string[]? expandedIds = updModel.UpdateType == "full"
            ? stateHolder.HasExpandedNodes ? stateHolder.ExpandedNodes.ToArray() : null
            : stateHolder.ExpandedNodes.Concat(updNodesModels.Select(node => node.ParentNodeId)).Distinct().ToArray();

        return new ExplorerUpdateClientModel
        {
            Sender = updModel.Id,
            Items = descriptors,
            ExpandedRowKeys = expandedIds,
            UpdateType = updModel.UpdateType,
        };
    }

    /// <summary>
    /// Search results pass straight through; a null Id becomes an empty Sender.
    /// </summary>
    public ControlDataBaseClientModel ConvertUpdateModel(ExplorerSearchResultModel updModel)
        => new ExplorerSearchResultClientModel
        {
            Sender = updModel.Id ?? string.Empty,
            ExpandedRowKeys = updModel.ExpandedNodeIDs,
            SelectedRowKey = updModel.SelectedNodeID,
            SearchStatus = updModel.SearchStatus,
        };
}
