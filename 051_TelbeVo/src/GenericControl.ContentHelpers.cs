namespace TelbeVo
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

        /// <summary>
        /// Creates the content with its embedded scripts, as CreateContent(true).
        /// </summary>
        public void CreateContent()
        {
            CreateContent(true);
        }

        /// <summary>
        /// Tag names for the GenericControl constructors and CreateControl.
        /// </summary>
        public static class Tags
        {
            public const string DIV = "div";
        }
    }
}
