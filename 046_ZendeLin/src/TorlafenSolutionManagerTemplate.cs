using QuanoLix;
using TorlafenCore;
using System.ComponentModel;

namespace ZendeLin
{
    /// <summary>
    /// Design template for a solution manager; the name uses a converter and CodeClassType
    /// SolutionManagerHandler.
    /// </summary>
    [TorlafenClass("TorlafenDesignTemplate")]
    public class TorlafenSolutionManagerTemplate
    {

        [TorlafenDMember("Name", "Name", EditInExpand = ExpandEditModes.AUTO, CodeClassType = "SolutionManagerHandler", Description = "Displays the name of the solution manager.", HasConverter = true)]
        public string name;

        [TorlafenDMember("Assembly", "AssemblyName", EditInExpand = ExpandEditModes.VERTEDIT, Description = "For Briritor only. This attribute should not be edited.")]
        public string assembly;

        /// <summary>
        /// Shares the SolutionManagerHandler code class type with Name, so both select from the
        /// same handler classes.
        /// </summary>
        [TorlafenDMember("Assembly Class", "AssemblyClass", EditInExpand = ExpandEditModes.VERTEDIT, CodeClassType = "SolutionManagerHandler", Description = "For Briritor only. This attribute should not be edited.")]
        public string assemblyClass;

        /// <summary>
        /// Int value expanded through the IxviDexInfoTemplate design template.
        /// </summary>
        [TorlafenDMember("Tech Info", "TechInfo", DesignTemplate = "ZendeLin.IxviDexInfoTemplate,ZendeLin", Description = "Displays technical information about the implementation.")]
        public int techInfo;

        [TorlafenDMember("Cached Definition", "CachedDef", ShowInExpand = false)]
        public bool bCachedDef;

        //---- inherited properties ----
        #region Inherited properties
        [TorlafenDMember("Accessibility", "Accessibility", Description = "Select one of the predefined types.")]
        public TorlafenAccessibility accessibility;

        [TorlafenDMember("Visibility", "Visibility", Description = "Select one of the predefined types.")]
        public Visibility visibility;
        #endregion

    } //class TorlafenSolutionManagerTemplate
}
