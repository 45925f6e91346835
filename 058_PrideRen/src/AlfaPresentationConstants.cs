using AlfaCore;

namespace PrideRen
{
    /// <summary>
    /// Names the reports of the presentation use when they build AQL queries: the reference
    /// column of a data set, properties of the meta-model and the line break between joins.
    /// </summary>
    public static class AlfaPresentationConstants
    {
        /// <summary>The column holding an object's reference.</summary>
        public const string DS_REFSTR = AlfaMandatorySystemNames.PropName.REFSTR;

        /// <summary>Property names of the meta-model.</summary>
        public const string P_SYMBOL = "Symbol";
        public const string P_CURRENCY = "Currency";
        public const string P_CONTRACT = "Contract";
        public const string P_DELIVERABLE = "Deliverable";
        public const string P_STEREOTYPE = "Stereotype";
        public const string P_USER = "User";

        /// <summary>Separates the lines of a multi-line query part (e.g. several joins).</summary>
        public const string CL_CRLF = "\r\n";
    }
}
