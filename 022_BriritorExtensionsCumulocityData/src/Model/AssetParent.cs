namespace Briritor.Extensions.CumulocityDataGetter.Model
{
    /// <summary>
    /// One asset-parent link; managedObject_id is the child object that names this parent as its
    /// asset parent, and Id is the parent's own id.
    /// </summary>
    public class AssetParent
    {
        /// <summary>
        /// Represent the id used to add data in cmdb.
        /// If nested objects recursion is used, this would be the top most
        /// parent id
        /// </summary>
        public string managedObject_id { get; set; }
        public string Id { get; set; }
        public string name { get; set; }

        public string dataConnection { get; set; }
        public string connection { get; set; }
    }
}
