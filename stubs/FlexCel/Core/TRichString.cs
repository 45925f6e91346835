// Stand-in for FlexCel's TRichString (not served by NuGet): only the members this product calls.
namespace FlexCel.Core
{
    public class TRichString
    {
        internal TRichString(string aValue)
        {
            Value = aValue ?? string.Empty;
        }

        public string Value { get; }

        public override string ToString()
        {
            return Value;
        }
    }
}
