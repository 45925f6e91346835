using QuanoLix;

namespace AlfaCore.UIThemes.Models
{
    public partial class UIStyleGroup
    {
        public bool IsPublic()
        {
            return Accessibility == AlfaAccessibility.Public;
        }

        /// <summary>
        /// A copy through the XML form; the references are left out of XML, so they are copied here,
        /// the styles' references by position.
        /// </summary>
        public UIStyleGroup DeepCopy()
        {
            UIStyleGroup copy = new UIStyleGroup();
            XmlSerializableUtils.Copy(this, XmlElementTag, copy);
            copy.Reference = Reference;
            copy.Changed = Changed;
            copy.CachedDef = CachedDef;
            for (int i = 0; i < UIStyles.Count && i < copy.UIStyles.Count; i++)
            {
                copy.UIStyles[i].Reference = UIStyles[i].Reference;
                copy.UIStyles[i].StyleGroup = UIStyles[i].StyleGroup;
            }
            return copy;
        }
    }
}
