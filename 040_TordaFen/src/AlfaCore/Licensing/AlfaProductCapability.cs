namespace AlfaCore.Licensing
{
    /// <summary>
    /// A capability of a product family, by name.
    /// </summary>
    public class AlfaProductCapability
    {
        public string Name { get; set; } = "";

        public string Description { get; set; } = "";
    }
}
