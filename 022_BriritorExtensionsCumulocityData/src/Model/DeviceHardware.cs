/*
 * One hardware row per managed object: serial number, revision and model copied from c8y_Hardware,
 * plus the owning id and connection tags.
 */
namespace Briritor.Extensions.CumulocityDataGetter.Model
{
    public class DeviceHardware
    {
        public string managedObject_id { get; set; }
        public string serialNumber { get; set; }
        public string revision { get; set; }
        public string model { get; set; }
        public string dataConnection { get; set; }
        public string connection { get; set; }
    }
}
