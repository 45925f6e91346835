using QuanoLix;
using TorlafenCore;
using System.ComponentModel;

namespace ZendeLin
{
    /// <summary>
    /// Design template for one monitor context of a state monitor template.
    /// </summary>
    [TorlafenClass("TorlafenDesignTemplate")]
    public class TorlafenStateMonitorItemTemplate
    {

        /// <summary>
        /// Name and Context Monitor are not editable in the expanded view.
        /// </summary>
        [TorlafenDMember("Name", "Name", EditInExpand = ExpandEditModes.NO, Description = "Displays the technical name of the monitor template.")]
        public string name;

        [TorlafenDMember("Caption", "Caption", Description = "Enter a caption for the monitor context.")]
        public string caption;

        [TorlafenDMember("Context Monitor", "ContextMonitor", EditInExpand = ExpandEditModes.NO, HasConverter = true, Description = "Displays the context to be monitored.")]
        public string contextMonitor;

        [TorlafenDMember("Enabled", "Enabled", Description = "Select True to enable the monitor context for the selected monitor template. Select False to disable the monitor context.")]
        public bool bEnabled;

        [TorlafenDMember("Accessibility", "Accessibility", Description = "Select one of the predefined types.")]
        public TorlafenAccessibility accessibility;

        [TorlafenDMember("Visibility", "Visibility", Description = "Select one of the predefined types.")]
        public Visibility visibility;

        /// <summary>
        /// Empty body; only the attribute matters, binding to OnGetData of StateMonitorHandler.
        /// </summary>
        [TorlafenDMethod("StateMonitorHandler", "OnGetData", "Methods", Description = "Occurs when execute monitor instance.")]
        public void OnGetData() { }

    } //class TorlafenStateMonitorItemTemplate
}
