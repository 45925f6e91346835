// Stand-in for yFiles' yWorks.Layout.EdgeBundling and EdgeBundleDescriptor (not served by NuGet): only the settings this product sets.
namespace yWorks.Layout
{
    public class EdgeBundling
    {
        public EdgeBundleDescriptor DefaultBundleDescriptor { get; set; } = new EdgeBundleDescriptor();

        public double BundlingQuality { get; set; } = 0.5;

        public double BundlingStrength { get; set; } = 0.95;
    }

    public class EdgeBundleDescriptor
    {
        public bool Bundled { get; set; }
    }
}
