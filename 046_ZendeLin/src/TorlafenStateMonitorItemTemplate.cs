/*
 * Declares a design-time template for one state monitor item with fields for name, caption,
 * monitored context, enabled flag, accessibility and visibility. It adds an empty OnGetData method
 * whose AlfaDMethod attribute ties it to "StateMonitorHandler" under the "Methods" group.
 */
using QuanoLix;
using AlfaCore;
using System.ComponentModel;

namespace ZendeLin
{
    [AlfaClass("AlfaDesignTemplate")]
    public class AlfaStateMonitorItemTemplate
    {

        [AlfaDMember("Name", "Name", EditInExpand = ExpandEditModes.ReadOnly, Description = "Displays the technical name of the monitor template.")]
        public string name;

        [AlfaDMember("Caption", "Caption", Description = "Enter a caption for the monitor context.")]
        public string caption;

        [AlfaDMember("Context Monitor", "ContextMonitor", EditInExpand = ExpandEditModes.ReadOnly, HasConverter = true, Description = "Displays the context to be monitored.")]
        public string contextMonitor;

        [AlfaDMember("Enabled", "Enabled", Description = "Select True to enable the monitor context for the selected monitor template. Select False to disable the monitor context.")]
        public bool bEnabled;

        [AlfaDMember("Accessibility", "Accessibility", Description = "Select one of the predefined types.")]
        public AlfaAccessibility accessibility;

        [AlfaDMember("Visibility", "Visibility", Description = "Select one of the predefined types.")]
        public Visibility visibility;

        /// <summary>
        /// The body is empty. The attribute names the "StateMonitorHandler" string and the
        /// "OnGetData" key, the same pair the state monitor template puts on its method.
        /// </summary>
        [AlfaDMethod("StateMonitorHandler", "OnGetData", "Methods", Description = "Occurs when execute monitor instance.")]
        public void OnGetData() { }

    } //class TorlafenStateMonitorItemTemplate
}
