using System.Collections.Generic;

namespace TalleRia.Models.ClientContentModels
{
    /// <summary>
    /// Model for the DevExtreme filter builder.
    /// </summary>
    public class DxFilterBuilderClientModel
    {
        /// <summary>
        /// Extra HTML attributes for the element.
        /// </summary>
        public Dictionary<string, string> ElementAttr { get; set; }
    }
}
