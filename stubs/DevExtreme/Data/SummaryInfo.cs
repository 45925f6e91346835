// Stand-in for DevExtreme.AspNet.Data's SummaryInfo (not served by NuGet): one aggregate (sum, min, max, avg, count).
namespace DevExtreme.AspNet.Data
{
    public class SummaryInfo
    {
        public string Selector { get; set; }

        public string SummaryType { get; set; }
    }
}
