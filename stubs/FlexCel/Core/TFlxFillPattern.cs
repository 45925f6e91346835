// Stand-in for FlexCel's TFlxFillPattern (not served by NuGet): only the members this product calls.
namespace FlexCel.Core
{
    public class TFlxFillPattern
    {
        public TFlxFillPattern()
        {
            FgColor = TExcelColor.Automatic;
        }

        public TFlxPatternStyle Pattern { get; set; }

        /// <summary>The colour of a solid fill.</summary>
        public TExcelColor FgColor { get; set; }

        internal TFlxFillPattern Clone()
        {
            return (TFlxFillPattern)MemberwiseClone();
        }
    }
}
