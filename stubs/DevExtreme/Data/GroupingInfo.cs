// Stand-in for DevExtreme.AspNet.Data's GroupingInfo (not served by NuGet): one group level of a load request.
namespace DevExtreme.AspNet.Data
{
    public class GroupingInfo : SortingInfo
    {
        public string GroupInterval { get; set; }

        public bool? IsExpanded { get; set; }
    }
}
