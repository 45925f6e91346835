/*
 * One software entry of a managed object: a c8y_Software key as name, its entry as value, plus
 * connection tags.
 */
namespace Briritor.Extensions.CumulocityDataGetter.Model
{
    public class DeviceSoftware
    {
        public string managedObject_id { get; set; }
        public string Id { get; set; }
        public string name { get; set; }
        public string value { get; set; }

        public string dataConnection { get; set; }
        public string connection { get; set; }
    }
}
