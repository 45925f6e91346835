/*
 * Response part describing a navigation: URL and query strings, a navigation target chosen from
 * the string constants, and whether the URL is normal or a user session file.
 */
namespace MibeNor.Model.Response
{
    /// <summary>
    /// Summary description for NavigateUrlModel
    /// </summary>
    public class NavigateUrlModel : ResponseModelPart
    {
        public const string NavigateTo_NewTab = "new-tab";
        public const string NavigateTo_NewWindow = "new-window";
        public const string NavigateTo_SameWindow = "same-window";
        public const string NavigateTo_SameWindowReplace = "replace";
        public const string NavigateTo_Partial = "partial";
        public const string NavigateTo_PartialReplace = "partial-replace";

        public enum NavigationUrlNature
        {
            Normal,
            UserSessionFile
        }

        /// <summary>
        /// Backing fields start empty, so Url and Query read as empty strings until set; assigning
        /// null still stores null.
        /// </summary>
        private string _url = string.Empty;
        private string _query = string.Empty;

        public NavigateUrlModel()
        {
        }

        public string Query { set { _query = value; } get { return _query; } }

        public string Url { set { _url = value; } get { return _url; } }

        /// <summary>
        /// Not initialized, so it stays null unless one of the constants is assigned.
        /// </summary>
        public string NavigateTo { set; get; }

        public NavigationUrlNature UrlNature { set; get; }
    }
}
