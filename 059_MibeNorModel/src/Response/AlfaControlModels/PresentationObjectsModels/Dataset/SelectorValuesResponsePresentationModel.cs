/*
 * Response part listing selector values, where each key can be any type and carries an optional
 * count.
 */
#region Using directives

using System.Collections.Generic;

#endregion  Using directives

namespace MibeNor.Model.Response.AlfaControlModels.PresentationObjectsModels.Dataset
{
    public class SelectorValueItem
    {
        public object Key { get; set; }
        /// <summary>
        /// Null when no count is given.
        /// </summary>
        public int? Count { get; set; }
    }
    public class SelectorValuesResponsePresentationModel : ResponseModelPart
    {
        public ICollection<SelectorValueItem> SelectorValues { get; set; }
    }
}
