/*
 * Holds a single DeviceParent under a property of the same name.
 */
namespace Briritor.Extensions.CumulocityDataGetter.Model
{
    public class DeviceParents
    {
        public DeviceParent DeviceParent { get; set; }
    }
}
