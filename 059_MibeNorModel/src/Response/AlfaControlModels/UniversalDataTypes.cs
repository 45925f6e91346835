namespace MibeNor.Model.Response.AlfaControlModels
{
    /// <summary>
    /// Names of the data types shared between server and client
    /// </summary>
    public static class UniversalDataTypes
    {
        /// <summary>
        /// Data type names exchanged with the client as plain strings. Changing a value breaks
        /// matching on the other side.
        /// </summary>
        public const string DataType_Boolean = "Boolean";
        public const string DataType_Date = "Date";
        public const string DataType_DateTime = "DateTime";
        public const string DataType_Integer = "Integer";
        public const string DataType_Real = "Real";
        public const string DataType_String = "String";
        public const string DataType_Time = "Time";
    }
}
