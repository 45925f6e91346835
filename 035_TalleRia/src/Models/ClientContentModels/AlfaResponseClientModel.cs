/*
 * Response envelope that gathers lists of navigation, HTML, CSS, script and control data blocks, a
 * single error block, a page title and a cancel flag.
 */
namespace TalleRia.Models.ClientContentModels
{
    public class AlfaResponseClientModel
    {
        public List<AlfaNavigateUrlClientModel> navigation { get; set; }
        public List<AlfaHtmlBlockClientModel> html { get; set; }

        public List<AlfaCssBlockClientModel> css { get; set; }

        public List<AlfaScriptBlockClientModel> script { get; set; }

        public AlfaHtmlBlockClientModel error { get; set; }

        /// <summary>
        /// Starts as an empty string, not null.
        /// </summary>
        public string SkinVersion { get; set; } = string.Empty;

        public List<ControlDataBaseClientModel> controlData { get; set; }

        public string PageTitle { get; set; }

        public bool? RequestCanceled { get; set; }
    }
}
