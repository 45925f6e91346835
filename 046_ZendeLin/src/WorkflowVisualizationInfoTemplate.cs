using System;
using QuanoLix;
using AlfaCore;

namespace ZendeLin
{
    /// <summary>
    /// Designer metadata only: the fields carry no logic, and each one's editor, grouping and
    /// description come from its attribute, so a field added without a TorlafenDMember attribute is
    /// not offered for editing.
    /// </summary>
    [AlfaClass("AlfaDesignTemplate")]
    public class WorkflowVisualizationInfoTemplate
    {
        /// <summary>
        /// Only this member sets HasConverter; the buttons share Group "Buttons" and it has none.
        /// </summary>
        [AlfaDMember("HTML Template for Step", "StepTemplate", EditInExpand = ExpandEditModes.All, HasConverter = true, Description = "Specifies the HTML template to be used for the workflow in general or for the specific workflow step.")]
        public String stepTempl;
        /// <summary>
        /// DesignTemplate is an assembly-qualified type name given as a string, so renaming
        /// WorkflowButtonInfoTemplate or moving it out of the ZendeLin assembly is not caught at
        /// compile time; all five buttons share this string.
        /// </summary>
        [AlfaDMember("Perform Button", "PerformButton", EditInExpand = ExpandEditModes.All, Description = "Specifies the Perform button for the workflow in general or for the specific workflow step.", Group = "Buttons", DesignTemplate = "ZendeLin.WorkflowButtonInfoTemplate,ZendeLin")]
        public WorkflowButtonInfo perform;
        [AlfaDMember("Confirm Button", "ConfirmButton", EditInExpand = ExpandEditModes.All, Description = "Specifies the Confirm button for the workflow in general or for the specific workflow step.", Group = "Buttons", DesignTemplate = "ZendeLin.WorkflowButtonInfoTemplate,ZendeLin")]
        public WorkflowButtonInfo confirm;
        [AlfaDMember("Complete Button", "CompleteButton", EditInExpand = ExpandEditModes.All, Description = "Specifies the Complete button for the workflow in general or for the specific workflow step.", Group = "Buttons", DesignTemplate = "ZendeLin.WorkflowButtonInfoTemplate,ZendeLin")]
        public WorkflowButtonInfo complete;
        [AlfaDMember("Delegate Button", "DelegateButton", EditInExpand = ExpandEditModes.All, Description = "Specifies the Delegate button for the workflow in general or for the specific workflow step.", Group = "Buttons", DesignTemplate = "ZendeLin.WorkflowButtonInfoTemplate,ZendeLin")]
        public WorkflowButtonInfo deleg;
        [AlfaDMember("Refuse Button", "RefuseButton", EditInExpand = ExpandEditModes.All, Description = "Specifies the Refuse button for the workflow in general or for the specific workflow step.", Group = "Buttons", DesignTemplate = "ZendeLin.WorkflowButtonInfoTemplate,ZendeLin")]
        public WorkflowButtonInfo refuse;
    }
}
