/*
 * Describes how a UI theme is shown in the property grid. The template sets each member's label,
 * read-only flag and Expand edit mode. The descriptor only passes the grid, the theme and the
 * template's assembly-qualified name to the AlfaObjDescriptor base and changes no members itself.
 */
#pragma warning disable IDE1006 // Naming Styles
using System;
using QuanoLix;
using AlfaCore;
using AlfaCore.UIThemes;
using PrideRen;
using PrideRen.UIThemes;

namespace ZendeLin.PropGridDescriptors.UIThemes
{
    [AlfaClass("AlfaDesignTemplate")]
    public class UIThemeGridDesignDescriptor
    {
        [AlfaDMember ("Name", "Name", EditInExpand = ExpandEditModes.ReadOnly, Description = "Specifies a unique name for the user profile. The name may not have more than 64 characters, begin with an empty space, or include the following characters: < > / \\ ? = * |")]
        public string name;
        [AlfaDMember ("Caption", "Caption", EditInExpand = ExpandEditModes.ReadOnly, Description = "Enter a caption for the selected style group.")]
        public string caption;
        /// <summary>
        /// Default is read-only in every mode. Name, Caption, CustomerConfigurable, Type and
        /// TechInfo are read-only only in Expand, and IsActive, Accessibility and Visibility carry
        /// neither restriction.
        /// </summary>
        [AlfaDMember ("Default", "Default", IsReadOnly = true, Description = "")]
        public string Default = null ;
        /// <summary>
        /// The grid shows the label "Active", while the member is found as "IsActive".
        /// </summary>
        [AlfaDMember ("Active", "IsActive", Description = "")]
        public string IsActive = null;
        [AlfaDMember ("Customer Configurable", "CustomerConfigurable", Description = "", EditInExpand = ExpandEditModes.ReadOnly)]
        public string CustomerConfigurable = null;
        [AlfaDMember ("Type", "Type", Description = "", EditInExpand = ExpandEditModes.ReadOnly)]
        public string Type = null;
        [AlfaDMember ("Accessibility", "Accessibility", Group="Protection Info", Accessibilities = Accessibilities.All , Description = "Select one of the predefined types")]
        public AlfaAccessibility accessibility;
        [AlfaDMember ("Visibility", "Visibility", Group="Protection Info", Description = "Specifies whether the configuration object is visible in Expand.")]
        public Visibility visibility;
        [AlfaDMember ("Tech Info", "TechInfo", EditInExpand = ExpandEditModes.ReadOnly, DesignTemplate = "PrideRen.IxviDexInfoTemplate,PrideRen", Description = "Contains technical information about the implementation.")]
        public int techInfo;
    }
    
    public class UIThemes_DesignDescriptor: AlfaObjDescriptor 
    {
        /// <summary>
        /// Accepts any IUIGrid rather than one concrete theme grid type, and leaves all member
        /// setup to the base constructor.
        /// </summary>
        public UIThemes_DesignDescriptor (IAlfaPropertyGrid aGrid, IUIGrid uiThemeGrid): 
            base (aGrid, uiThemeGrid, "UI Theme base", "ZendeLin.PropGridDescriptors.UIThemes.UIThemeGridDesignDescriptor,ZendeLin.PropGridDescriptors.UIThemes")
        {
        }
    }
}
