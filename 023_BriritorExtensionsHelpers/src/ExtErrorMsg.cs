namespace Briritor.Extensions.Helpers
{
    /// <summary>
    /// Error message formats of the extensions; {0} is the name of the report or XML object.
    /// Callers translate them.
    /// </summary>
    public static class ExtErrorMsg
    {
        public const string ReportExecError = "Error while executing the report '{0}'.";
        public const string XmlParse = "Error while parsing the XML object {0}";
    }
}
