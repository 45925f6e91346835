namespace PrideRen.LegacyHTML
{
    public partial class GenericControl
    {
        /// <summary>
        /// Sets the attribute, replacing a value it had; a null value removes the attribute, so
        /// no empty attribute is rendered for it.
        /// </summary>
        public void SetAttribute(string aName, string aValue)
        {
            if (aValue == null)
            {
                Attributes.Remove(aName);
            }
            else
            {
                Attributes[aName] = aValue;
            }
        }
    }
}
