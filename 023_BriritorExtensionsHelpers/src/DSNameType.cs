namespace Briritor.Extensions.Helpers
{
    /// <summary>
    /// What a report's result data set is named after (see AlfaReportExtensions.GetReportValueDataSet):
    /// the report's name, or its reference string, which stays unique when two reports share a name.
    /// </summary>
    public enum DSNameType
    {
        ReportName,
        ReportReference
    }
}
