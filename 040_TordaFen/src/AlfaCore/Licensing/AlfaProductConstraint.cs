namespace AlfaCore.Licensing
{
    /// <summary>
    /// A constraint of a product family (what limits a capability), by name.
    /// </summary>
    public class AlfaProductConstraint
    {
        public string Name { get; set; } = "";

        public string Description { get; set; } = "";
    }
}
