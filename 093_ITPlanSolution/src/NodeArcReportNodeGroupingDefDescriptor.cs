/*
 * A property grid descriptor for a NodeArcReportNodeGroupingDef, opened as a nested descriptor
 * under the parent passed in. It offers ChildNodeInitialSizeName as an exclusive drop-down of item
 * size names. The list is built once in the constructor from the sorted size definition data set,
 * and the same collection is returned on every call. All other members use the base behaviour.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;
using System.ComponentModel;
using StandardValuesCollection = System.ComponentModel.TypeConverter.StandardValuesCollection;
using System.Drawing.Design;

namespace ITPlanSolution;

public class NodeArcReportNodeGroupingDefDescriptor : AlfaObjDescriptor
{
    private readonly StandardValuesCollection _nodeSizesCollection;

    private NodeArcReportNodeGroupingDef _groupingDef => (NodeArcReportNodeGroupingDef)baseObject;

    public NodeArcReportNodeGroupingDefDescriptor(IAlfaPropertyGrid aGrid, NodeArcReportNodeGroupingDef anObject,
        AlfaObjDescriptor aParent)
        : base(aGrid, anObject, "Node Grouping Description", typeof(NodeArcReportNodeGroupingTemplate).AssemblyQualifiedName, aParent)
    {
        SetMembersVisiblity();

        var context = MS.Context;
        var itemSizeNameDataSet = DiagramInformationFlowDef.GetFromDB(context).CreateSizeDefDataSet(context);
        itemSizeNameDataSet.Sort();

        // The size names are taken from column 0 of each row and used as they are, with no
        // conversion between shown and stored forms.
        _nodeSizesCollection = new StandardValuesCollection(itemSizeNameDataSet.Rows.Enumerate()
            .Select(r => r.GetString(0)).ToArray());
    }

    public override bool HasMemberCollection(AlfaMemberDescriptor md)
    {
        if (md.Name == nameof(NodeArcReportNodeGroupingDef.ChildNodeInitialSizeName))
            return true;
        return base.HasMemberCollection(md);
    }

    public override bool IsMemberCollectionExclusive(AlfaMemberDescriptor md)
    {
        if (md.Name == nameof(NodeArcReportNodeGroupingDef.ChildNodeInitialSizeName))
            return true;

        return base.IsMemberCollectionExclusive(md);
    }

    public override StandardValuesCollection GetMemberCollection(AlfaMemberDescriptor md)
    {
        var memberName = md.Name;

        if (memberName == nameof(NodeArcReportNodeGroupingDef.ChildNodeInitialSizeName))
            return _nodeSizesCollection;
        return base.GetMemberCollection(md);
    }

    public override bool ChangeMember(AlfaMemberDescriptor md, object aVal)
    {
        var result = base.ChangeMember(md, aVal);
        // Only NodeResizing triggers a refresh, and the base call runs first so that the refresh
        // sees the new value.
        if (md.Name == nameof(NodeArcReportNodeGroupingDef.NodeResizing))
        {
            SetMembersVisiblity();
        }
        return result;
    }

    private void SetMembersVisiblity()
    {
    }

    private static string[] _keepChildNodeSizeRelevantProperties =
    [
        nameof(NodeArcReportNodeGroupingDef.MaximalContainerNodeWidth),
        nameof(NodeArcReportNodeGroupingDef.MaximalContainerNodeHeight),
        nameof(NodeArcReportNodeGroupingDef.MaximalContainerNodeWidthColumnName),
        nameof(NodeArcReportNodeGroupingDef.MaximalContainerNodeHeightColumnName)
    ];
}
