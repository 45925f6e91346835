/*
 * One device-parent reference row: the referencing object's id, the parent's id and name, and
 * connection tags.
 */
namespace Briritor.Extensions.CumulocityDataGetter.Model
{
    public class DeviceParent
    {
        public string managedObject_id { get; set; }
        public string Id { get; set; }
        public string name { get; set; }

        public string dataConnection { get; set; }
        public string connection { get; set; }
    }
}
