// Stand-in for Devart dotConnect for Oracle's OracleNumber (not served by NuGet): only the members
// this product calls.
namespace Devart.Data.Oracle
{
    /// <summary>
    /// An Oracle NUMBER value; the default value is NULL.
    /// </summary>
    public struct OracleNumber
    {
        private readonly decimal value;
        private readonly bool hasValue;

        public OracleNumber(int value)
        {
            this.value = value;
            hasValue = true;
        }

        public OracleNumber(decimal value)
        {
            this.value = value;
            hasValue = true;
        }

        public OracleNumber(double value)
        {
            this.value = (decimal)value;
            hasValue = true;
        }

        public OracleNumber(float value)
        {
            this.value = (decimal)value;
            hasValue = true;
        }

        public bool IsNull => !hasValue;

        public decimal Value => value;

        public override string ToString()
        {
            return hasValue ? value.ToString(System.Globalization.CultureInfo.InvariantCulture) : "null";
        }
    }
}
