/*
 * Property item whose value is an icon record with a name, a path and an id.
 */
namespace MibeNor.Model.Response.AlfaControlModels.PropertyGrid
{
    public class PropertyGridPropertyItemIcon : PropertyGridPropertyItemBase
    {
        public PropertyGridIconPropertyValue Value { get; set; }
    }
}
