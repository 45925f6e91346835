using QuanoLix;
using QuanoLix.Cryptography;
using AlfaCore;
using AlfaCore.DatabaseTableUsageModel;
using AlfaCore.Events;

namespace PrideRen.OfflineExecution
{
    public partial class OfflinePublicationManager
    {
        /// <summary>
        /// Registers an offline execution event for the publication of the profile's object and
        /// stores the request (the serialized publication settings) with it, together with the
        /// database tables the publication reads; returns the access token that identifies the
        /// offline record (the message guid shown to the user).
        /// </summary>
        public static string QueueObjectPublication(AlfaPresentationProfile aProfile, string aSerializedPublicationSettings, DatabaseTablesUsage aTablesUsage)
        {
            AlfaModelSource aMs = aProfile.ModelSource;
            var eventTemplate = new AEMF_OfflineExecutionEventTemplate();
            var token = Base36Utility.CreateBase36Guid();
            string caption = aMs.GetRefImage(aProfile.BaseReference).Image;
            aMs.StartInMemoryTransaction(true);
            var isTransactionSucceeded = false;
            try
            {
                var eventManager = aMs.EventManager as EventManager;
                var eventObj = eventManager.RegisterEvent(eventTemplate, aProfile.BaseReference, AlfaReference.Empty, AlfaReference.Empty, null, "", default, 0, false,
                    EventTriggerTypes.OFFLINE_EXECUTION, "", "", aTablesUsage);
                new OfflineDataRepository.OfflineRecordBuilder
                {
                    EventReference = eventObj.Reference,
                    ExecutableReference = aProfile.BaseReference,
                    SerializedContext = new AlfaBufferValue(System.Text.Encoding.UTF8.GetBytes(aSerializedPublicationSettings ?? "")),
                    ResultCaption = caption,
                    CompletionMessage = string.Format(Tr.Translate("{0} has been generated."), caption),
                    AccessToken = token,
                    ExecutionType = OfflineExecutionType.ObjectPublication
                }.Build(aMs);
                isTransactionSucceeded = true;
                LogHelper.WriteDebug(LogSubjects.Event, "Queued for offline generation the publication of object '" + aProfile.BaseReference.ToString() + "', Event ID='" + eventObj.Reference.ToString() + "'");
            }
            finally
            {
                aMs.EndInMemoryTransaction(isTransactionSucceeded, false);
            }
            return token;
        }
    }
}
