namespace Briritor.Extensions.Core.DCT
{
    public partial class DCTDBQuery
    {
        /// <summary>
        /// The columns the data capture reads by name: the validation pair of an imported sheet
        /// (DataSetManager adds IsValid and ErrorMsg) and the project and budget properties the
        /// business case check reads.
        /// </summary>
        public static class DCTColumnName
        {
            public const string IsValid = "IsValid";
            public const string ErrorMsg = "ErrorMsg";
            public const string Type = "Type";
            public const string BusinessCase = "BusinessCase";
            public const string Owner = "Owner";
        }
    }
}
