namespace TalleRia.Models.ClientContentModels
{
    /// <summary>
    /// One finding in the data quality list: Template is its markup rendered on the server, Key the
    /// id of the finding. ResolutionId and ServerEventName name the resolution offered for it and
    /// stay null when there is none.
    /// </summary>
    public class DxDataQualityFindingListItemClientModel : DxListItemClientModel
    {
        public string Template { get; set; }

        public string? ResolutionId { get; set; }

        public string? ServerEventName { get; set; }
    }
}
