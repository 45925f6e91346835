/*
 * A diagram item that carries label texts, an optional text colour, an icon name and grouping data
 * for child items nested in container nodes. SetCustomText lets the base set its text first, then
 * writes each label into its named area of the user item.
 */
using QuanoLix;
using System.Drawing;

namespace ITPlanSolution;

internal class NodeArcReportItem : DiagramItemBase
{
    internal ICollection<ItemLabel>? ItemLabels;
    internal string ItemSource { get; set; } = string.Empty;
    internal GroupNodeDetails? GroupDetails { get; set; } = null;
    internal IList<NodeArcReportItem>? Children { get; set; }
    internal Color? TextColor { get; set; } = null;
    internal string? IconName { get; set; } = null;

    protected override void SetCustomText(AlfaDiagramUserItem anUserItem)
    {
        base.SetCustomText(anUserItem);
        if (ItemLabels == null)
            return;
        foreach (var label in ItemLabels)
        {
            anUserItem.SetText(label.AreaName, label.LabelText);
            // Recolouring requires the shape to be an AlfaDiagramContainerShape, since it is cast
            // without a check. A label whose area name is not found keeps its colour.
            if (TextColor.HasValue)
            {
                var shape = ((AlfaDiagramContainerShape)anUserItem.Shape).FindByName(label.AreaName);
                if (shape != null)
                    shape.TextAttr.Color = TextColor.Value;
            }
        }
    }

    /// <summary>
    /// Pairs a text with the name of the shape area it is written to.
    /// </summary>
    internal class ItemLabel
    {
        internal string LabelText { get; set; }
        internal string AreaName { get; set; }
    }

    internal class GroupNodeDetails
    {
        public AlfaDiagramNodeInNodeResizeModel NodeResizing { get; set; }
        internal int MinimalChildNodeSize { get; set; }
        internal int MaximalNumberOfChildNodes { get; set; }
        internal int ChildNodePadding { get; set; }
        internal int MaximalContainerNodeWidth { get; set; }
        internal int MaximalContainerNodeHeight { get; set; }
        internal string ChildItemsAreaName { get; set; }
    }
}
