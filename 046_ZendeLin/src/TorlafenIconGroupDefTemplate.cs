using QuanoLix;
using TorlafenCore;
using System.ComponentModel;

namespace ZendeLin
{
    /// <summary>
    /// Design template for an icon group; Tech Info expands through IxviDexInfoTemplate.
    /// </summary>
    [TorlafenClass("TorlafenDesignTemplate")]
    public class TorlafenIconGroupDefTemplate
    {

        [TorlafenDMember("(Name)", "Name", EditInExpand = ExpandEditModes.AUTO, Description = "Enter a name for the icon group.")]
        public string name;

        [TorlafenDMember("Caption", "Caption", EditInExpand = ExpandEditModes.VERTEDIT, Description = "Enter a caption for the icon group.")]
        public string caption;

        [TorlafenDMember("Tech Info", "TechInfo", DesignTemplate = "ZendeLin.IxviDexInfoTemplate,ZendeLin", Description = "For Briritor only. This attribute should not be edited.")]
        public int techInfo;

        //---- inherited properties ----
        #region Inherited properties
        [TorlafenDMember("Accessibility", "Accessibility", Description = "Select one of the predefined types.")]
        public TorlafenAccessibility accessibility;

        [TorlafenDMember("Visibility", "Visibility", Description = "Select one of the predefined types.")]
        public Visibility visibility;

        /// <summary>
        /// Hidden from the expanded view, like the other Cached Definition fields.
        /// </summary>
        [TorlafenDMember("Cached Definition", "CachedDef", ShowInExpand = false)]
        public bool bCachedDef;
        #endregion

    } //class TorlafenIconGroupDefTemplate
}
