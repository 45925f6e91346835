// Stand-in for Aspose.Svg.DataTypes.SVGLength and SVGAnimatedLength (paid licence, not to use).
namespace Aspose.Svg.DataTypes
{
    public class SVGLength
    {
        internal SVGLength(float value)
        {
            Value = value;
        }

        /// <summary>The length in user units (pixels).</summary>
        public float Value { get; }
    }

    public class SVGAnimatedLength
    {
        internal SVGAnimatedLength(SVGLength baseVal)
        {
            BaseVal = baseVal;
        }

        public SVGLength BaseVal { get; }

        public SVGLength AnimVal => BaseVal;
    }
}
