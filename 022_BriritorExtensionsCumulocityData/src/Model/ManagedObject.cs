namespace Briritor.Extensions.CumulocityDataGetter.Model
{
    /// <summary>
    /// The attributes of a managed object that are imported as they are; the other fields go to
    /// Property rows.
    /// </summary>
    public class ManagedObject
    {
        public string id { get; set; }
        public string name { get; set; }
        public string type { get; set; }
        public string owner { get; set; }
        public string lastUpdated { get; set; }
        public string creationTime { get; set; }
        public string dataConnection { get; set; }
        public string connection { get; set; }
    }
}
