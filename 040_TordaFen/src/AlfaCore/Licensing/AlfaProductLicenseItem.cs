namespace AlfaCore.Licensing
{
    /// <summary>
    /// A licensed capability with its constraint, both by name.
    /// </summary>
    public class AlfaProductLicenseItem
    {
        public string Capability { get; set; } = "";

        public string Contstraint { get; set; } = "";
    }
}
