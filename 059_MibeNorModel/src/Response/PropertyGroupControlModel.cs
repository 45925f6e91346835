/*
 * Container for a property group; its tag becomes "PropertyGroupControl" from the type name.
 */
namespace MibeNor.Model.Response
{
    public class PropertyGroupControlModel : ContainerControlModel
    {
        public PropertyGroupControlModel() :
            base()
        {
            controlModelType = GetType().Name.Replace("Model", "");
        }
    }
}
