/*
 * Property item whose value is a nullable bool, so an unset value differs from false.
 */
namespace MibeNor.Model.Response.AlfaControlModels.PropertyGrid
{
    public class PropertyGridPropertyItemBool : PropertyGridPropertyItemBase
    {
        public bool? Value { get; set; }
    }
}
