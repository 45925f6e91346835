/*
 * One firmware row per managed object: name and version from c8y_Firmware, plus owner id and
 * connection tags.
 */
namespace Briritor.Extensions.CumulocityDataGetter.Model
{
    public class DeviceFirmware
    {
        public string managedObject_id { get; set; }
        public string name { get; set; }
        public string version { get; set; }
        public string dataConnection { get; set; }
        public string connection { get; set; }
    }
}
