/*
 * Row for an asset parent that is a known group, named from the group map, with connection tags.
 */
namespace Briritor.Extensions.CumulocityDataGetter.Model
{
    public class ManagedObjectGroup
    {
        public string managedObject_id { get; set; }
        public string Id { get; set; }
        public string name { get; set; }

        public string dataConnection { get; set; }
        public string connection { get; set; }
    }
}
