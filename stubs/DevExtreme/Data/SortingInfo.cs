// Stand-in for DevExtreme.AspNet.Data's SortingInfo (not served by NuGet): one sort key of a load request.
namespace DevExtreme.AspNet.Data
{
    public class SortingInfo
    {
        public string Selector { get; set; }

        public bool Desc { get; set; }
    }
}
