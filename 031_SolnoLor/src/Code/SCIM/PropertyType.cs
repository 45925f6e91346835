namespace SolnoLor.Code.SCIM
{
    /// <summary>
    /// Type of a mapped SCIM user property (PropertyConfig.Type); a Reference property is matched
    /// through its CompareTo property.
    /// The members and their order are those of the SCIM service's PropertyType
    /// (TalriVio.Models.Scim), so both read the same stored mapping: String is 0 and Reference is 3.
    /// </summary>
    public enum PropertyType
    {
        String,
        Boolean,
        DateTime,
        Reference
    }
}
