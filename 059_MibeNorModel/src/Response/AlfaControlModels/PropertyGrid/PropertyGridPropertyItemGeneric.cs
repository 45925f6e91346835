/*
 * Property item holding a string value and a nullable flag for an external editor.
 */
namespace MibeNor.Model.Response.AlfaControlModels.PropertyGrid
{
    public class PropertyGridPropertyItemGeneric : PropertyGridPropertyItemBase
    {
        public string Value { get; set; }

        public bool? IsExternalEditor { get; set; }
    }
}
