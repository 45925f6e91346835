namespace AlfaCore.Licensing
{
    /// <summary>
    /// One capability of a product with the constraint it is licensed under, both by name.
    /// </summary>
    public class AlfaProductItem
    {
        public string Capabilitiy { get; set; } = "";

        public string Constraint { get; set; } = "";
    }
}
