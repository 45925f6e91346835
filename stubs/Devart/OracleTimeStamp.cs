// Stand-in for Devart dotConnect for Oracle's OracleTimeStamp (not served by NuGet): only the
// members this product calls.
using System;

namespace Devart.Data.Oracle
{
    /// <summary>
    /// An Oracle TIMESTAMP value; the default value is NULL.
    /// </summary>
    public struct OracleTimeStamp
    {
        private readonly DateTime value;
        private readonly bool hasValue;

        public OracleTimeStamp(DateTime value)
        {
            this.value = value;
            hasValue = true;
        }

        public bool IsNull => !hasValue;

        public DateTime Value => value;

        public override string ToString()
        {
            return hasValue ? value.ToString("o") : "null";
        }
    }
}
