using MibeNor.Model.Common;

namespace MibeNor.Model.Response
{
    /// <summary>
    /// Union generic html block that can either replace an html element or append to the body.
    /// </summary>
    public class LegacyHTMLBlockModel
    {
        public string SourceId { get; set; } = string.Empty;
        /// <summary>
        /// Has no initializer, so it starts at the enum's zero value. SourceId and Content start
        /// empty.
        /// </summary>
        public LegacyHtmlInsertType InsertType { get; set; }
        public string Content { get; set; } = string.Empty;
    }
}
