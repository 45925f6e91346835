namespace AlfaCore
{
    public abstract partial class AlfaValue
    {
        /// <summary>Name of the element WriteXml writes a value in.</summary>
        public const string XmlElementTag = "AlfaValue";
    }
}
