// Stand-in for FlexCel's TImageProperties (not served by NuGet): only the members this product calls.
namespace FlexCel.Core
{
    public class TImageProperties
    {
        public TImageProperties(TClientAnchor anAnchor, string aFileName)
        {
            Anchor = anAnchor;
            FileName = aFileName;
        }

        internal TClientAnchor Anchor { get; }

        internal string FileName { get; }
    }
}
