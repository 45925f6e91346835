/*
 * Builds and stores per-user notification records for bus events, workflow step assignments and
 * new content repository items. Each public entry point assembles an EventResultInfo and passes it
 * to StoreEventResultNotification, together with a category, a completion status, the recipients
 * and a source reference. That method turns the result's download, log and navigation flags into
 * serialized actions and creates one USER_NOTIFICATION_ITEM instance per recipient. For bus events
 * the recipient is the event's originating user, falling back to its user ID, and nothing is
 * stored when neither is set. Items are written inside the model source's active transaction, or
 * inside an in-memory one opened and ended for the call.
 */
using System;
using System.Collections.Generic;
using QuanoLix;
using QuanoLix.Utilities;
using AlfaCore;
using static QuanoLix.LogHelper;
using QuanoLix.TextFormatting;

namespace AlfaCore.UserNotifications
{
    public class DefaultUserEventsStorageManager : IUserEventsStorageManager
    {
        /// <summary>
        /// Returns false when a template is given and is either NEVER accessible or hidden, or when
        /// the event has no resolvable user; otherwise it defers to the event's own notification
        /// flag. A null template skips the template checks entirely.
        /// </summary>
        public bool IsUserNotificationRequiredForEvent(Events.Event ev, Events.AEMF_EventTemplate template)
        {
            if (template != null)
            {
                if (template.Accessibility == AlfaAccessibility.NEVER || template.Visibility == QuanoLix.Visibility.Hidden) return false;
            }

            AlfaReference userRef = ev.OriginatedUserRef;
            // An empty originating reference is replaced by one built from the user ID; if that is
            // empty too, there is nobody to notify.
            if (AlfaReference.IsNullOrEmpty(userRef)) userRef = new AlfaReference(ev.UserID);
            if (AlfaReference.IsNullOrEmpty(userRef)) return false;
            return ev.IsNotificationEnabled();
        }

        public void StoreUserEventNotificationForBusEvent(Events.Event ev, Events.EventResultInfo resultInfo, AlfaModelSource ms)
        {
            AlfaReference userRef = ev.OriginatedUserRef;
            if (AlfaReference.IsNullOrEmpty(userRef)) userRef = new AlfaReference(ev.UserID);
            if (AlfaReference.IsNullOrEmpty(userRef)) return;

            Events.EventNotificationCategory cat = DeriveEventNotificationCategory(ev);
            // Only the FINISHED state counts as success; every other state is recorded as FAILURE.
            Events.EventCompletionStatusType completionStatusType = ev.State == Events.EventStates.FINISHED
                ? Events.EventCompletionStatusType.SUCCESS
                : Events.EventCompletionStatusType.FAILURE;

            // With no result info there is nothing to store; the steps above only read the event,
            // so returning after them has no effect.
            if (resultInfo == null) return;
            // A message already supplied with the result is kept; a default one is built only when
            // none exists.
            resultInfo.FormattedMessage ??= GetFormattedMessage(resultInfo.EventTemplate, ev);

            StoreEventResultNotification(resultInfo, cat, completionStatusType, new AlfaRefArray(userRef), ev.Reference, ms);
        }

        /// <summary>
        /// Success text is chosen only when the event is FINISHED and its callback is FINISHED or
        /// NONE; every other combination gets the failure text. A non-blank template message is
        /// used, otherwise a generic translated sentence. Placeholder {0} is filled in bold with
        /// the template name, or the event name when there is no template or its name is null.
        /// </summary>
        private FormattedText GetFormattedMessage(Events.AEMF_EventTemplate? templ, Events.Event ev)
        {
            string formatMessage;
            if (ev.State == Events.EventStates.FINISHED && (ev.CallbackState == Events.EventStates.FINISHED || ev.CallbackState == Events.EventStates.NONE))
            {
                formatMessage = !String.IsNullOrWhiteSpace(templ?.ResultFeedbackSuccessMessage)
                    ? Tr.TranslateMM(templ.ResultFeedbackSuccessMessage)
                    : Tr.Translate("Event {0} successfully executed.");
            }
            else
            {
                formatMessage = !String.IsNullOrWhiteSpace(templ?.ResultFeedbackFailureMessage)
                    ? Tr.TranslateMM(templ.ResultFeedbackFailureMessage)
                    : Tr.Translate("Event {0} execution failed.");
            }
            String evName = templ?.Name ?? ev.Name;
            return FormattedTextHelper.ApplyBoldFormat(formatMessage, new String[] { evName });
        }

        /// <summary>
        /// Trigger type is checked before event type: DATA_CAPTURE gives DataCapture and
        /// JOB_SCHEDULER gives JobSchedule. After that, the ADIF export and import types give ADIF,
        /// and anything else falls back to JobSchedule.
        /// </summary>
        private Events.EventNotificationCategory DeriveEventNotificationCategory(Events.Event ev)
        {
            // We could base this on eventType, maybe, but the types do not map 1:1 to UI and theoretically in future allow user to configure custom event with any event type.
            if (ev.TriggerType == Events.EventTriggerTypes.DATA_CAPTURE) return Events.EventNotificationCategory.DataCapture;
            if (ev.TriggerType == Events.EventTriggerTypes.JOB_SCHEDULER) return Events.EventNotificationCategory.JobSchedule;
            if (ev.EventType == Events.EventTypes.Briritor_StartAdifExport || ev.EventType == Events.EventTypes.Briritor_StartAdifImport)
                return Events.EventNotificationCategory.ADIF;
            return Events.EventNotificationCategory.JobSchedule;
        }

        /// <summary>
        /// The message is the translated WF_Step_Assigned pattern with the step's ID property in
        /// {0}, plus the comment after a space when one is given. Navigation opens the step in the
        /// editor.
        /// </summary>
        public void GenerateWorkflowAssignemntNotification(AlfaModelSource ms, AlfaRefArray userRefs, AlfaWorkflowStep wfStep, String aComment)
        {
            Events.EventResultInfo resultInfo = new Events.EventResultInfo();

            String stepID = ms.Context.GetStrValue(wfStep.Reference, "ID");
            resultInfo.Message = String.Format(Tr.Translate(AlfaNotificationText.WF_Step_Assigned), stepID);
            if (!String.IsNullOrEmpty(aComment))
                resultInfo.Message += " " + aComment;
            var classSettings = ms.Context.GetClassSettings(wfStep.Reference);
            if (classSettings?.ObjectView != null && !String.IsNullOrEmpty(classSettings.ObjectView))
            {
                resultInfo.NavigationCaption = Tr.Translate(AlfaNotificationText.OPEN_OBJECT);
                // With a configured object view, the link is built by CreateViewLink from
                // "reference,view".
                resultInfo.NavigationPath = AlfaObjectDef.CreateViewLink(AlfaViewType.Editor, wfStep.Reference + "," + classSettings.ObjectView);
            }
            else
            {
                resultInfo.NavigationCaption = Tr.Translate(AlfaNotificationText.OPEN_OBJECT);
                // Without an object view, the path is assembled by hand as "Editor:" plus the
                // reference and a trailing comma, leaving the view part empty.
                resultInfo.NavigationPath = AlfaViewType.Editor.ToString() + ":" + wfStep.Reference + ",";
            }

            // Assignment notifications are always recorded as SUCCESS, with the step as their
            // source.
            StoreEventResultNotification(resultInfo, Events.EventNotificationCategory.Workflow, Events.EventCompletionStatusType.SUCCESS, userRefs, wfStep.Reference, ms);
        }

        public void NotifyUsersOnNewRepoItems(AlfaModelSource ms, AlfaRefArray userRefs, String aNotificationText)
        {
            Events.EventResultInfo resultInfo = new Events.EventResultInfo();
            resultInfo.Message = aNotificationText;
            // No source object exists for repository notifications, so the empty reference is
            // stored as the source, and the text is passed through untranslated.
            StoreEventResultNotification(resultInfo, Events.EventNotificationCategory.ContenRepo, Events.EventCompletionStatusType.SUCCESS, userRefs, AlfaReference.Empty, ms);
        }

        /// <summary>
        /// Each set flag adds one action, always in the order download result, download log,
        /// navigate. The caption is the formatted message, or else the plain message wrapped as
        /// unformatted text, and it is serialized once and shared by all recipients.
        /// </summary>
        private void StoreEventResultNotification(Events.EventResultInfo resultInfo, Events.EventNotificationCategory cat, Events.EventCompletionStatusType completionStatusType, AlfaRefArray userRefs, AlfaReference sourceRef, AlfaModelSource ms)
        {
            List<NotificationAction> actions = new List<NotificationAction>();

            if (resultInfo.CanDownloadFile)
            {
                actions.Add(new NotificationAction()
                {
                    ActionType = NotificationAction.NotificationActionTypes.DownloadResult,
                    Caption = resultInfo.DownloadCaption, // controlled by events code, not needing translation
                    ID = resultInfo.DownloadPath
                });
            }

            if (resultInfo.HasLog)
            {
                actions.Add(new NotificationAction()
                {
                    ActionType = NotificationAction.NotificationActionTypes.DownloadLog,
                    Caption = resultInfo.LogCaption // controlled by events code, not needing translation
                });
            }

            if (resultInfo.CanNavigate)
            {
                actions.Add(new NotificationAction()
                {
                    ActionType = NotificationAction.NotificationActionTypes.NavigateToResult,
                    Caption = resultInfo.NavigationCaption, // controlled by events code, not needing translation
                    Prompt = resultInfo.NavigationPath // just a state info
                });
            }

            bool tranStarted = false;
            // When the caller already holds a transaction, the new instances join it and ending it
            // is left to the caller; otherwise an in-memory transaction is opened here and ended
            // after the loop.
            if (ms.GetActiveTransaction() == null)
            {
                ms.StartInMemoryTransaction(true);
                tranStarted = true;
            }

            String serializedNotificationCaption = JsonUtils.SerializeObject(resultInfo.FormattedMessage ?? FormattedText.FromUnformattedString(resultInfo.Message), false, false);

            // One item is created per reference, so duplicates in userRefs give duplicate
            // notifications, and an empty array creates none.
            foreach (AlfaReference val in userRefs)
            {
                AlfaInstance notificationItem = ms.Context.CreateInstance("USER_NOTIFICATION_ITEM");
                notificationItem.PutValue("USER", val);
                notificationItem.PutValue("CAPTION", serializedNotificationCaption);
                notificationItem.PutValue("COMMENT", String.Empty);
                // Local server time, read separately for each item.
                notificationItem.PutValue("CREATION_TIME", DateTime.Now);
                notificationItem.PutValue("READ", false);
                // Extended metadata props
                notificationItem.PutValue("NOTIFICATIONSOURCE", sourceRef);
                notificationItem.PutValue("NOTIFICATIONCATEGORY", cat.ToString());
                notificationItem.PutValue("COMPLETIONSTATUSTYPE", completionStatusType.ToString());

                if (actions.Count > 0)
                {
                    String serializedActions = JsonUtils.SerializeObject(actions, false, false);
                    notificationItem.PutValue("ACTIONS", serializedActions);
                }
                else
                {
                    // When there are no actions, the ACTIONS value is cleared rather than set to
                    // an empty list.
                    notificationItem.ClearValue("ACTIONS", false);
                }
            }

            if (tranStarted)
            {
                ms.EndInMemoryTransaction(true, false);
            }
        }
    }

}
