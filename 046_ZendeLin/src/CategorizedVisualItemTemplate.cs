/*
 * Declares a design template: a class tagged AlfaClass("AlfaDesignTemplate") whose public fields
 * hold no logic and only carry AlfaDMember attributes for a property grid. Each attribute pairs a
 * label with a member name and sets editing options such as expand mode, description, editor type
 * or converter. Descriptor classes elsewhere in this document address members by that second
 * string, not by the C# field name, so a field such as drillDownType is known to them as
 * "DrillDownType_Design".
 */
using QuanoLix;
using AlfaCore;
using PrideRen;
using System;
using System.ComponentModel;

namespace ZendeLin
{
    //Torlafen Design Template
    #region Template
    [AlfaClass("AlfaDesignTemplate")]
    public class CategorizedVisualItemTemplate
    {
        /// <summary>
        /// The description text asks for a name without special characters, but nothing in this
        /// template enforces that rule.
        /// </summary>
        [AlfaDMember("(Name)", "Name", EditInExpand = ExpandEditModes.All,
            Description = "Enter a technical name for the categorized visual item. Special characters are not allowed.")]
        public string name;

        [AlfaDMember("Caption", "Caption", EditInExpand = ExpandEditModes.All)]
        public string caption;

        [AlfaDMember("Description", "Comment", EditInExpand = ExpandEditModes.All,
            Description = "Enter text in order to provide information about the categorized visual item.")]
        public string comment;

        [AlfaDMember("Image", "Image", EditInExpand = ExpandEditModes.All,
            Description = "The image for the Categorized Visual Item.", DesignEditorType = AlfaPropGridEditorTypes.IconSelector)]
        public string image;

        /// <summary>
        /// HasConverter is set on this and on the drill-down and repository fields, so their values
        /// come through a converter rather than free text alone.
        /// </summary>
        [AlfaDMember("Category", "CategorizedVisualItemCategory", EditInExpand = ExpandEditModes.All, 
            Description = "Select the Categorized Visual Item Category.", HasConverter = true)]
        public string categorizedVisualItemCategory;

        [AlfaDMember("Drill Down Type", "DrillDownType_Design", EditInExpand = ExpandEditModes.All, 
            Description = "Select the drill down type.", HasConverter = true)]
        public string drillDownType;

        [AlfaDMember("Drill Down Target", "DrillDownTarget", EditInExpand = ExpandEditModes.All, 
            Description = "Select the drill down target.", HasConverter = true)]
        public string drillDownTarget;

        [AlfaDMember("Secondary Placeholder", "SecondaryPlaceholder", EditInExpand = ExpandEditModes.All,
            Description = "Enter secondary placeholder value.")]
        public string secondaryPlaceholder;

        [AlfaDMember("Content Repository Section", "ContentRepoSection", EditInExpand = ExpandEditModes.All, 
            Description = "Enter the content repository section name to which this categorized visual item should belong to.", HasConverter = true)]
        public string contentRepoSection;

        /// <summary>
        /// Shown in expand mode but marked read-only, so the layout template is displayed and
        /// cannot be edited here.
        /// </summary>
        [AlfaDMember("Layout Template", "LayoutTemplate", EditInExpand = ExpandEditModes.ReadOnly, IsReadOnly = true)]
        public string layoutTemplate;

        /// <summary>
        /// ShowInExpand is false, so the raw XML definition stays out of expand editing and opens
        /// only in a text editor.
        /// </summary>
        [AlfaDMember("XML Definition", "XmlDef", ShowInExpand = false, DesignEditorType = AlfaPropGridEditorTypes.TextEditor)]
        public string xmlDef;

        [AlfaDMember("Visibility", "Visibility",
            Description = "Select one of the predefined types.")]
        public Visibility visibility;

        /// <summary>
        /// Nested tech info editor, resolved by name through IxviDexInfoTemplate.
        /// </summary>
        [AlfaDMember("Tech Info", "TechInfo", DesignTemplate = "ZendeLin.IxviDexInfoTemplate,ZendeLin",
            Description = "For Briritor only. This information should not be edited.")]
        public int techInfo;

        [AlfaDMember("Accessibility", "Accessibility",
            Description = "Select one of the predefined types.")]
        public AlfaAccessibility accessibility;
    }
    #endregion
}
