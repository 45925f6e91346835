/*
 * Describes one page of a content area with its IDs, captions, optional toolbar and the content
 * items it holds.
 */
using MibeNor.Model.Response.AlfaControlModels;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace MibeNor.Model.Response
{
    public class ContentPageModel
    {
        public string PageID { get; set; } = "";
        public string ButtonID { get; set; } = "";
        public string Caption { get; set; } = "";
        public string Subcaption { get; set; } = string.Empty;
        public PresentationObjectToolbarModel Toolbar { get; set; }
        /// <summary>
        /// Serialized by Newtonsoft.Json through JsonProperty; null until assigned.
        /// </summary>
        [JsonProperty]
        public List<ContentItemModel> Items { get; set; }

        /// <summary>
        /// Defaults to letting items on the page be moved.
        /// </summary>
        public bool AllowMoveContentPageItems { get; set; } = true;
        public bool IsNewExpandItem { get; set; } = false;
    }
}
