/*
 * Notification item extended with task data: due date, task name, step description, image,
 * messages and due-date color.
 */
using System;

namespace MibeNor.Model.Response.EventNotifications
{
    public class WorkflowNotificationItemModel : EventNotificationItemModel
    {
        public WorkflowNotificationItemModel()
        {
            // The base constructor runs first and already sets this same tag, so workflow items
            // share the plain item's type tag.
            controlModelType = "EventNotificationItem"; //Inherits the same formatting
        }
        
        // Task related data
        public DateTime? DueDate { set; get; }
        public string TaskName { set; get; }
        public string StepDescription { set; get; }
        public string WF_Image { set; get; }
        public string TaskMessage { set; get; }
        public string DueDateMessage { set; get; }
        public string DueDateColor { set; get; }
    }
}
