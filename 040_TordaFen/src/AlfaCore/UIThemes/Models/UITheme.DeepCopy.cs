using QuanoLix;

namespace AlfaCore.UIThemes.Models
{
    public partial class UITheme
    {
        public bool IsPublic()
        {
            return Accessibility == AlfaAccessibility.Public;
        }

        /// <summary>
        /// A copy through the XML form; the references are left out of XML, so they are copied here,
        /// those of the style groups and their styles by position.
        /// </summary>
        public UITheme DeepCopy()
        {
            UITheme copy = new UITheme();
            XmlSerializableUtils.Copy(this, XmlElementTag, copy);
            copy.Reference = Reference;
            copy.Changed = Changed;
            copy.CachedDef = CachedDef;
            for (int g = 0; g < UIThemeStyleGroups.Count && g < copy.UIThemeStyleGroups.Count; g++)
            {
                UIStyleGroup src = UIThemeStyleGroups[g];
                UIStyleGroup trg = copy.UIThemeStyleGroups[g];
                trg.Reference = src.Reference;
                for (int i = 0; i < src.UIStyles.Count && i < trg.UIStyles.Count; i++)
                {
                    trg.UIStyles[i].Reference = src.UIStyles[i].Reference;
                    trg.UIStyles[i].StyleGroup = src.UIStyles[i].StyleGroup;
                }
            }
            return copy;
        }
    }
}
