/*
 * Static helpers for the event notification views. They build the notification box view definition
 * bound to its handler, and find the notifications control in a view to read or replace its
 * dataset and parameters. They also look up an action of one type in an event row's ACTIONS JSON.
 * Finally, they build navigation links and query the notification items raised by a workflow's
 * steps.
 */
using QuanoLix;
using AlfaCore;
using AlfaCore.UserNotifications;
using System;
using System.Linq;
using System.Text;

namespace PrideRen.ViewHandlers
{
    internal class EventNotificationsViewHelper
    {
        /// <summary>
        /// The box handler's assembly and full name are written into the box view definition.
        /// </summary>
        private static readonly Type _notificationBoxHandlerType = typeof(EventNotificationsBoxViewHandler);
        private static readonly Type _notificationCenterViewHandlerType = typeof(EventNotificationCenterViewHandler);

        public EventNotificationsViewHelper()
        {
        }

        internal static AlfaViewDef CreateEventNotificationsBoxDef()
        {
            return BuildViewDefinition(_notificationBoxHandlerType, AlfaUiTokens.I_EVENTNOTIFICATIONSBOX,
                string.Empty);
        }

        internal static AlfaControl? GetNotificationsCollectionControl(AlfaView view)
        {
            // Matches either the notifications box or a control typed EventNotificationCenter,
            // taking the first one found in traversal order.
            return (AlfaControl?)view.TraverseControls()
                .FirstOrDefault(ctrl => ctrl.Type == AlfaUiTokens.I_EVENTNOTIFICATIONSBOX ||
                                        ctrl.Type == "EventNotificationCenter");
        }

        internal static AlfaDataSet GetNotificationsDataSet(AlfaView view)
        {
            // A view without the control yields a new empty dataset, never null.
            return GetNotificationsCollectionControl(view)?.DataSet ?? new AlfaDataSet();
        }

        internal static UserNotificationsParameters GetCurrentParameters(AlfaView view)
        {
            // Falls back to UserNotificationsParameters.Default when the control is missing or its
            // UserData holds another type.
            return GetNotificationsCollectionControl(view)?.UserData as UserNotificationsParameters ??
                   UserNotificationsParameters.Default;
        }

        internal static void SetCurrentParameters(AlfaView view, UserNotificationsParameters newVal)
        {
            AlfaControl? control = GetNotificationsCollectionControl(view);
            // Without the control, the new parameters are dropped.
            if (control != null)
                control.UserData = newVal;
        }

        internal static NotificationAction? GetActionOfType(NotificationAction.NotificationActionTypes actionType, AlfaDataSet eventsDs, AlfaReference eventRef)
        {
            // Returns null when there is no row for the reference, when the ACTIONS column is
            // empty, or when the JSON deserializes to null. Otherwise it returns the first action
            // of the requested type, or null if none matches.
            AlfaDataSetRow? eventRow = eventsDs.FindRowsByReference(eventRef).FirstOrDefault();
            if (eventRow == null) return null;
            string actionsStr = eventRow.GetString(eventsDs.GetColIndex("ACTIONS"));
            if (string.IsNullOrEmpty(actionsStr)) return null;
            NotificationAction[]? actions = JsonUtils.DeserializeObject<NotificationAction[]>(actionsStr);
            if (actions == null) return null;
            return actions.FirstOrDefault(act => act.ActionType == actionType);
        }

        internal static string CreateNotificationCenterViewLink(AlfaModelSource ms)
        {
            return AlfaHtmlOperation.CreateViewNavigationLink(ms, AlfaViewType.ContentArea,
                        "NotificationCenterView");
        }

        private static AlfaViewDef BuildViewDefinition(Type handlerType, string controlType, string caption)
        {
            // The view is named after the control type plus "_view".
            AlfaViewDef viewDef = new AlfaViewDef()
            {
                Caption = caption,
                Name = controlType + "_view",
                Type = AlfaViewDef.Types.None,
                AssemblyName = handlerType.Assembly.GetName().Name,
                AssemblyClass = handlerType.FullName
            };

            // The single control registers the GetNotificationItems and OnExecuteAction methods,
            // submits and refreshes on submit, and fills the view.
            AlfaControlDef notificationBoxControlDef = new AlfaControlDef()
            {
                Type = controlType,
                Methods = new AlfaMethodArray
                {
                    new AlfaMethod("GetNotificationItems", "OnGetControlData"),
                    new AlfaMethod("OnExecuteAction", "OnExecuteAction")
                },
                Submit = true,
                RefreshOnSubmit = true,
                Dock = AlfaUiTokens.DOCKTYPE_FILL
            };

            viewDef.Controls.Add(notificationBoxControlDef);
            return viewDef;
        }

        internal static string? CreateNavigateToLink(AlfaModelSource ms, AlfaReference aUserNotifItemRef)
        {
            // The notification's NOTIFICATIONSOURCE reference decides the target; when it is null
            // or empty, null is returned.
            AlfaReference? stepRef = ms.Context.GetRefValue(aUserNotifItemRef, "NOTIFICATIONSOURCE");
            string viewName = "";
            AlfaViewType viewType = AlfaViewType.None;

            if(!AlfaReference.IsNullOrEmpty(stepRef))
            {
                AlfaClass stepClass = ms.FindClassByName(AlfaWorkflowStep.CLASS_NAME);
                // When the source is a workflow step whose visualization names a step template
                // known to the view manager, the link goes to the WFS_Performer content area.
                if (stepClass != null && stepClass.Id == stepRef.ClassId)
                {
                    AlfaReference? wfRef = ms.Context.GetRefValue(stepRef, "Workflow");
                    AlfaWorkflow? wf = AlfaWorkflow.ReadWorkflow(ms.Context, wfRef);
                    if (wf != null)
                    {
                        WorkflowVisualizationInfo wfVizInfo = wf.GetStepVisualization(stepRef);
                        if (!string.IsNullOrEmpty(wfVizInfo.StepTemplate) && ms.ViewManager.GetVisualizationItem(wfVizInfo.StepTemplate) != null)
                        {
                            viewName = "WFS_Performer"; //Try to find the WFS viz template by default.
                            viewType = AlfaViewType.ContentArea;
                        }
                    }
                }

                // Otherwise the source's class settings supply the navigation view type and name;
                // missing settings leave no link.
                if(viewType == AlfaViewType.None)
                {
                    AlfaClassSettings? classSettings = ms.Context.GetClassSettings(stepRef);
                    if (classSettings != null)
                    {
                        (viewType, viewName) = ms.Solution.GetClassNavigationView(classSettings);
                    }   
                }
            }

            // Returns null unless both a view name and a view type were found; the link carries
            // the source reference.
            if (string.IsNullOrEmpty(viewName) || viewType == AlfaViewType.None) return null;
            return AlfaHtmlOperation.CreateViewNavigationLink(ms, viewType, viewName, stepRef);
        }

        public static AlfaRefArray GetWorkflowNotifications(AlfaReference? aWfRef, AlfaModelSource ms)
        {
            // A null workflow reference gives an empty array without querying.
            if (aWfRef == null)
                return new AlfaRefArray();

            // Joins notification items to workflow steps through NOTIFICATIONSOURCE, and steps to
            // workflows, returning the REFSTR of each item raised by a step of this workflow.
            string sqlStr = "SELECT N.REFSTR " +
               $"FROM {"USER_NOTIFICATION_ITEM"} N, {AlfaWorkflowManager.WORKFLOW_DB_TABLE_NAME} W, {AlfaWorkflowManager.WORKFLOWSTEP_DB_TABLE_NAME} S " +
               "WHERE S.WORKFLOW = W.REFSTR " +
               $"AND N.NOTIFICATIONSOURCE = S.REFSTR " +
               "AND W.REFSTR = " + aWfRef.ToSqlString();

            return ms.GetDataSetSql(sqlStr).GetColumnRefArray("REFSTR");
        }
    }
}
