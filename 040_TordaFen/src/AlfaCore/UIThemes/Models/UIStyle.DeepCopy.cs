using QuanoLix;

namespace AlfaCore.UIThemes.Models
{
    public partial class UIStyle
    {
        /// <summary>
        /// A copy through the XML form; the references are left out of XML, so they are copied here.
        /// </summary>
        public UIStyle DeepCopy()
        {
            UIStyle copy = new UIStyle();
            XmlSerializableUtils.Copy(this, XmlElementTag, copy);
            copy.Reference = Reference;
            copy.StyleGroup = StyleGroup;
            copy.Changed = Changed;
            copy.CachedDef = CachedDef;
            return copy;
        }
    }
}
