/*
 * Declares a design-time template for an icon group as public fields with AlfaDMember metadata and
 * no methods. The fields are a name, a caption, a techInfo int, the inherited accessibility and
 * visibility, and a bCachedDef flag with ShowInExpand = false.
 */
using QuanoLix;
using AlfaCore;
using System.ComponentModel;

namespace ZendeLin
{
    /// <summary>
    /// Design template for an icon group; Tech Info expands through IxviDexInfoTemplate.
    /// </summary>
    [AlfaClass("AlfaDesignTemplate")]
    public class AlfaIconGroupDefTemplate
    {

        [AlfaDMember("(Name)", "Name", EditInExpand = ExpandEditModes.ReadOnly, Description = "Enter a name for the icon group.")]
        public string name;

        [AlfaDMember("Caption", "Caption", EditInExpand = ExpandEditModes.All, Description = "Enter a caption for the icon group.")]
        public string caption;

        /// <summary>
        /// The DesignTemplate value follows the TypeName,AssemblyName form, so it must keep
        /// matching the full name and assembly of IxviDexInfoTemplate. The same string appears on
        /// the techInfo fields of the other templates.
        /// </summary>
        [AlfaDMember("Tech Info", "TechInfo", DesignTemplate = "ZendeLin.IxviDexInfoTemplate,ZendeLin", Description = "For Briritor only. This attribute should not be edited.")]
        public int techInfo;

        //---- inherited properties ----
        #region Inherited properties
        [AlfaDMember("Accessibility", "Accessibility", Description = "Select one of the predefined types.")]
        public AlfaAccessibility accessibility;

        [AlfaDMember("Visibility", "Visibility", Description = "Select one of the predefined types.")]
        public Visibility visibility;

        [AlfaDMember("Cached Definition", "CachedDef", ShowInExpand = false)]
        public bool bCachedDef;
        #endregion

    } //class TorlafenIconGroupDefTemplate
}
