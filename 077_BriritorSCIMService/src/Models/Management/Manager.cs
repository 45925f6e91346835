namespace Briritor.SCIM.Service.Models.Management
{
    /// <summary>
    /// The mapping of the SCIM user's manager: a reference, matched through the property CompareTo
    /// and written as ReplaceWithValue.
    /// </summary>
    public class Manager : MappingViewModel
    {
        public string CompareTo { get; set; }
        public string ReplaceWithValue { get; set; }
    }
}
