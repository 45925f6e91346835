/*
 * Declares a design-time template for a state monitor as public fields with AlfaDMember metadata
 * plus one empty method. name, classname and guid set IsReadOnly = true, and assembly,
 * assemblyClass, group and guid set ShowInExpand = false. assemblyClass's CodeClassType matches
 * the "StateMonitorHandler" string on the method attribute at the end.
 */
using QuanoLix;
using AlfaCore;
using System;
using System.ComponentModel;

namespace ZendeLin
{
    [AlfaClass("AlfaDesignTemplate")]
    public class AlfaStateMonitorTemplate
    {

        [AlfaDMember("Caption", "Caption", EditInExpand = ExpandEditModes.All, Description = "Enter a caption for the monitor template.")]
        public string caption;

        [AlfaDMember("Name", "Name", IsReadOnly = true, Description = "Displays the technical name of the monitor template.")]
        public string name;

        [AlfaDMember("Class Name", "ClassName", IsReadOnly = true, Description = "Displays the object class for which the monitor is defined.")]
        public string classname;

        /// <summary>
        /// assembly and assemblyClass set IsEditable = false like the button template's pair. Here
        /// they also set ShowInExpand = false.
        /// </summary>
        [AlfaDMember("Assembly", "AssemblyName", IsEditable = false, ShowInExpand = false)]
        public string assembly;

        [AlfaDMember("Assembly Class", "AssemblyClass", IsEditable = false, ShowInExpand = false, CodeClassType = "StateMonitorHandler")]
        public string assemblyClass;

        [AlfaDMember("Group", "Group", Description = "Create a new monitor group by entering a name in the field. The new monitor group will be created and the selected monitor will be automatically located below the new group. Or select an existing monitor group in the selector. The selected object view will be automatically located below the existing group.", HasConverter = true, ShowInExpand = false)]
        public string group;

        [AlfaDMember("GUID", "Guid", IsReadOnly = true, Description = "For Briritor only. This information should not be edited.", ShowInExpand = false)]
        public string guid;

        /// <summary>
        /// props and imageProps are string fields that name the AlfaStrArray editor type and allow
        /// editing in all expand modes.
        /// </summary>
        [AlfaDMember("Properties", "Properties", EditInExpand = ExpandEditModes.All, DesignEditorType = AlfaPropGridEditorTypes.AlfaStrArray, Description = "Specify the standard or custom properties that may be monitored for the object class in the context of activity monitors and date monitors.")]
        public string props;

        [AlfaDMember("Image Properties", "ImageProperties", EditInExpand = ExpandEditModes.All, DesignEditorType = AlfaPropGridEditorTypes.AlfaStrArray, Description = "Displays the object class properties that will be displayed in the header of the monitor.")]
        public string imageProps;

        /// <summary>
        /// Stored as an int but expanded through the IxviDexInfoTemplate design template named
        /// in the attribute.
        /// </summary>
        [AlfaDMember("Tech Info", "TechInfo", DesignTemplate = "ZendeLin.IxviDexInfoTemplate,ZendeLin", Description = "For Briritor only. This information should not be edited.")]
        public int techInfo;

        /// <summary>
        /// caption, props, imageProps and bEnabled are the four fields in this template that set
        /// EditInExpand = All.
        /// </summary>
        [AlfaDMember("Enabled", "Enabled", EditInExpand = ExpandEditModes.All, Description = "Select True to allow monitors to be created for the associated object class or select False to disable the creation of monitors for the selected object class.")]
        public bool bEnabled;

        [AlfaDMember("Cached Definition", "CachedDef", ShowInExpand = false)]
        public bool bCachedDef;

        //---- inherited properties ----
        #region Inherited properties
        [AlfaDMember("Accessibility", "Accessibility", Description = "For Briritor only. This information should not be edited.")]
        public AlfaAccessibility accessibility;

        /// <summary>
        /// accessibility and visibility set only a description, with no EditInExpand, ShowInExpand
        /// or editor options.
        /// </summary>
        [AlfaDMember("Visibility", "Visibility", Description = "For Briritor only. This information should not be edited.")]
        public Visibility visibility;
        #endregion

        /// <summary>
        /// The attribute passes "StateMonitorHandler" and the key "OnGetData", which stays as
        /// written regardless of the method's own name, OnExecute. The body is empty.
        /// </summary>
        [AlfaDMethod("StateMonitorHandler", "OnGetData", "Methods", Description="Occurs when execute monitor instance.")]
        public void OnExecute() { }

    } //class TorlafenStateMonitorTemplate
}
