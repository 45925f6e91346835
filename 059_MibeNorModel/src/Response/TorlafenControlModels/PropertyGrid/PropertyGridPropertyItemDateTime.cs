using System;

namespace MibeNor.Model.Response.TorlafenControlModels.PropertyGrid
{
    public class PropertyGridPropertyItemDateTime : PropertyGridPropertyItemBase
    {
        public DateTime? Value { get; set; }
        /// <summary>
        /// Preformatted text sent beside the raw date, which may be null.
        /// </summary>
        public string DisplayValue { get; set; }
    }
}
