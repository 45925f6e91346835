/*
 * Download info model typed "file-download-info" that carries a file token and an optional client
 * action, null by default.
 */
namespace TalleRia.Models.ClientContentModels
{
    public class AlfaFileDownloadInfoClientModel : AlfaControlClientModelBase
    {
        public AlfaFileDownloadInfoClientModel()
        {
            Type = "file-download-info";
        }

        public string? ClientAction { get; set; } = null;

        public string FileToken { get; set; }
    }
}
