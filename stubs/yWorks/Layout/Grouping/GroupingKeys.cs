// Stand-in for yFiles' yWorks.Layout.Grouping.GroupingKeys (not served by NuGet): the data provider keys of a grouped graph.
namespace yWorks.Layout.Grouping
{
    public static class GroupingKeys
    {
        public static readonly object GroupDpKey = "yWorks.Layout.Grouping.GroupingKeys.GroupDpKey";

        public static readonly object NodeIdDpKey = "yWorks.Layout.Grouping.GroupingKeys.NodeIdDpKey";

        public static readonly object ParentNodeIdDpKey = "yWorks.Layout.Grouping.GroupingKeys.ParentNodeIdDpKey";

        public static readonly object GroupNodeInsetsDpKey = "yWorks.Layout.Grouping.GroupingKeys.GroupNodeInsetsDpKey";
    }
}
