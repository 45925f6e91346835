namespace Briritor.Extensions.CumulocityDataGetter.Model
{
    /// <summary>
    /// One field of a managed object, flattened from its JSON; parent is the property_id of the
    /// enclosing field (0 at the top).
    /// </summary>
    public class Property
    {
        public int property_id { get; set; }
        public string name { get; set; }
        public string value { get; set; }
        public int parent { get; set; }
        public string managedObject_id { get; set; }
        public string dataConnection { get; set; }
        public string connection { get; set; }
    }
}
