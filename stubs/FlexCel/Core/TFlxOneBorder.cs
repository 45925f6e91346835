// Stand-in for FlexCel's TFlxOneBorder (not served by NuGet): only the members this product calls.
namespace FlexCel.Core
{
    public class TFlxOneBorder
    {
        public TFlxOneBorder()
        {
            Color = TExcelColor.Automatic;
        }

        public TFlxBorderStyle Style { get; set; }

        public TExcelColor Color { get; set; }

        internal TFlxOneBorder Clone()
        {
            return (TFlxOneBorder)MemberwiseClone();
        }

        internal string Key
        {
            get { return (int)Style + ":" + Color.Key; }
        }
    }
}
