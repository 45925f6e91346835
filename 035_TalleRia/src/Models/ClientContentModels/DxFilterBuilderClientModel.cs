using System.Collections.Generic;

namespace TalleRia.Models.ClientContentModels
{
    /// <summary>
    /// Model for the DevExtreme filter builder: the fields a filter can be made of and the filter
    /// itself.
    /// </summary>
    public class DxFilterBuilderClientModel
    {
        /// <summary>
        /// Extra HTML attributes for the element.
        /// </summary>
        public Dictionary<string, string> ElementAttr { get; set; }

        public IList<DxFilterBuilderFieldClientModel> Fields { get; set; }

        public System.Collections.IList Value { get; set; }
    }
}
