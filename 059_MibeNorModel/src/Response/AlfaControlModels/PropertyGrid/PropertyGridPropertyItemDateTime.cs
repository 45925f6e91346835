/*
 * Property item holding a nullable date value and a separate, already formatted display string.
 */
using System;

namespace MibeNor.Model.Response.AlfaControlModels.PropertyGrid
{
    public class PropertyGridPropertyItemDateTime : PropertyGridPropertyItemBase
    {
        public DateTime? Value { get; set; }
        public string DisplayValue { get; set; }
    }
}
