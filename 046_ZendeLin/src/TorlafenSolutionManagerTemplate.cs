/*
 * Declares a design-time template for a solution manager as public fields with AlfaDMember
 * metadata and no logic. Both name and assemblyClass set CodeClassType = "SolutionManagerHandler".
 * assembly and assemblyClass are editable in all expand modes, unlike the button template, where
 * both set IsEditable = false.
 */
using QuanoLix;
using AlfaCore;
using System.ComponentModel;

namespace ZendeLin
{
    [AlfaClass("AlfaDesignTemplate")]
    public class AlfaSolutionManagerTemplate
    {

        [AlfaDMember("Name", "Name", EditInExpand = ExpandEditModes.ReadOnly, CodeClassType = "SolutionManagerHandler", Description = "Displays the name of the solution manager.", HasConverter = true)]
        public string name;

        [AlfaDMember("Assembly", "AssemblyName", EditInExpand = ExpandEditModes.All, Description = "For Briritor only. This attribute should not be edited.")]
        public string assembly;

        [AlfaDMember("Assembly Class", "AssemblyClass", EditInExpand = ExpandEditModes.All, CodeClassType = "SolutionManagerHandler", Description = "For Briritor only. This attribute should not be edited.")]
        public string assemblyClass;

        /// <summary>
        /// Int value expanded through the IxviDexInfoTemplate design template.
        /// </summary>
        [AlfaDMember("Tech Info", "TechInfo", DesignTemplate = "ZendeLin.IxviDexInfoTemplate,ZendeLin", Description = "Displays technical information about the implementation.")]
        public int techInfo;

        /// <summary>
        /// bCachedDef sets only ShowInExpand = false, the same declaration used on the other
        /// templates that carry this field.
        /// </summary>
        [AlfaDMember("Cached Definition", "CachedDef", ShowInExpand = false)]
        public bool bCachedDef;

        //---- inherited properties ----
        #region Inherited properties
        [AlfaDMember("Accessibility", "Accessibility", Description = "Select one of the predefined types.")]
        public AlfaAccessibility accessibility;

        [AlfaDMember("Visibility", "Visibility", Description = "Select one of the predefined types.")]
        public Visibility visibility;
        #endregion

    } //class TorlafenSolutionManagerTemplate
}
