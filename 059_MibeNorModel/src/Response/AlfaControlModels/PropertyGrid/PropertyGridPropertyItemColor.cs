/*
 * Property item that holds a color as a string value.
 */
namespace MibeNor.Model.Response.AlfaControlModels.PropertyGrid
{
    public class PropertyGridPropertyItemColor : PropertyGridPropertyItemBase
    {
        public string Value { get; set; }
    }
}
