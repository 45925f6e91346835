using System;
using System.Drawing;
using System.IO;
using System.Threading.Tasks;
using QuanoLix;
using QuanoLix.Cryptography;
using QuanoLix.Utilities;
using AlfaCore;
using AlfaCore.Events;

namespace PrideRen.OfflineExecution
{
    /// <summary>
    /// Queues publications for offline generation, generates them from the offline execution
    /// event, and serves the results and presentation object images of the generation.
    /// </summary>
    public partial class OfflinePublicationManager
    {
        private AlfaModelSource _ms;
        private OfflineDataRepository _dataRepository;

        internal OfflinePublicationManager(AlfaModelSource aMs, OfflineDataRepository aDataRepository)
        {
            _ms = aMs;
            _dataRepository = aDataRepository;
        }

        /// <summary>
        /// Works on the offline record identified by its access token.
        /// </summary>
        public OfflinePublicationManager(AlfaModelSource aMs, string anAccessToken)
            : this(aMs, new OfflineDataRepository(aMs.DB, anAccessToken))
        {
        }

        /// <summary>
        /// The publication request as it is stored with the offline record; the write order is the
        /// wire format, so GetFromBuffer reads the fields in the same order.
        /// </summary>
        private class PublicationRequestState
        {
            public AlfaReference UserRef { get; set; } = AlfaReference.Empty;
            public int MMCulture { get; set; } = AlfaMultiCultureManager.Invariant;
            public int DataCulture { get; set; } = AlfaMultiCultureManager.Invariant;
            public string PublicationName { get; set; } = string.Empty;
            public AlfaRefArray PublishingObjects { get; set; } = new AlfaRefArray();
            public bool SingleDocument { get; set; }
            public string DocCategory { get; set; } = string.Empty;
            public bool IsSelectionBased { get; set; }

            internal byte[] Serialize()
            {
                using (var buffer = new AlfaBuffer())
                {
                    UserRef.PutIntoBuffer(buffer);
                    buffer.Put(MMCulture);
                    buffer.Put(DataCulture);
                    buffer.Put(PublicationName ?? string.Empty);
                    buffer.Put(PublishingObjects.Count);
                    for (int i = 0; i < PublishingObjects.Count; i++)
                        PublishingObjects[i].PutIntoBuffer(buffer);
                    buffer.Put(SingleDocument);
                    buffer.Put(DocCategory ?? string.Empty);
                    buffer.Put(IsSelectionBased);
                    return buffer.ToArray();
                }
            }

            internal static PublicationRequestState Deserialize(byte[] aContent)
            {
                var result = new PublicationRequestState();
                using (var buffer = new AlfaBuffer(aContent))
                {
                    result.UserRef = new AlfaReference();
                    result.UserRef.GetFromBuffer(buffer);
                    result.MMCulture = buffer.GetInt();
                    result.DataCulture = buffer.GetInt();
                    result.PublicationName = buffer.GetString();
                    int count = buffer.GetInt();
                    for (int i = 0; i < count; i++)
                    {
                        var objRef = new AlfaReference();
                        objRef.GetFromBuffer(buffer);
                        result.PublishingObjects.Add(objRef);
                    }
                    result.SingleDocument = buffer.GetBoolean();
                    result.DocCategory = buffer.GetString();
                    result.IsSelectionBased = buffer.GetBoolean();
                }
                return result;
            }
        }

        /// <summary>
        /// Registers an offline execution event for the publication and stores the request with
        /// it; the returned access token identifies the offline record for polling and deletion.
        /// </summary>
        public static string QueuePublicationGenerationRequest(string anEventText, AlfaModelSource aMs,
            AlfaPublicationDef aPubDef, AlfaRefArray aPubRefs, bool bSingleDocument, string aDocCategory, bool bSelectionBased)
        {
            var state = new PublicationRequestState
            {
                UserRef = aMs.User.Reference,
                MMCulture = aMs.MMCulture,
                DataCulture = aMs.DataCulture,
                PublicationName = aPubDef.Name,
                PublishingObjects = aPubRefs ?? new AlfaRefArray(),
                SingleDocument = bSingleDocument,
                DocCategory = aDocCategory,
                IsSelectionBased = bSelectionBased
            };
            var eventTemplate = new AEMF_OfflineExecutionEventTemplate();
            var token = Base36Utility.CreateBase36Guid();
            aMs.StartInMemoryTransaction(true);
            var isTransactionSucceeded = false;
            try
            {
                var eventManager = aMs.EventManager as EventManager;
                var eventObj = eventManager.RegisterEvent(eventTemplate, AlfaReference.Empty, AlfaReference.Empty, AlfaReference.Empty, null, "", default, 0, EventTriggerTypes.OFFLINE_EXECUTION);
                new OfflineDataRepository.OfflineRecordBuilder
                {
                    EventReference = eventObj.Reference,
                    ExecutableReference = aPubDef.Reference,
                    SerializedContext = new AlfaBufferValue(state.Serialize()),
                    ResultCaption = anEventText,
                    CompletionMessage = string.Format(Tr.Translate("{0} has been generated."), anEventText),
                    AccessToken = token,
                    ExecutionType = OfflineExecutionType.Publication
                }.Build(aMs);
                isTransactionSucceeded = true;
                LogHelper.WriteDebug(LogSubjects.Event, "Queued for offline generation publication '" + aPubDef.Name + "', Event ID='" + eventObj.Reference.ToString() + "'");
            }
            finally
            {
                aMs.EndInMemoryTransaction(isTransactionSucceeded, false);
            }
            return token;
        }

        /// <summary>
        /// Generates the queued publication, uploads it and saves the uploaded document's
        /// reference and name (an AlfaRefImage) as the result; a failure is saved as an
        /// unsuccessful result and rethrown.
        /// </summary>
        public void ExecutePublicationOffline(AlfaReference anExecutionInstanceRef, byte[] aSerializedState)
        {
            var state = PublicationRequestState.Deserialize(aSerializedState);
            var result = new OfflineExecutionResult
            {
                Completion = OfflineExecutionResult.CompletionStatus.Ready,
                OfflineResultType = OfflineExecutionType.Publication
            };
            try
            {
                LogHelper.WriteDebug(LogSubjects.Event, "Executing offline the publication '" + state.PublicationName + "', instance Ref '" + anExecutionInstanceRef.ToString() + "'");
                _ms.SetMMCulture(state.MMCulture);
                _ms.SetDataCulture(state.DataCulture);
                var pubDef = _ms.PublicationManager.GetPublicationDef(_ms, state.PublicationName);
                if (pubDef == null)
                    throw new PrideRenException(string.Format(Tr.Translate("Publication definition {0} has not been found."), state.PublicationName));
                var refs = state.PublishingObjects;
                using (var generator = new AlfaPublicationGenerator(_ms, this, false))
                {
                    string zipFileName = generator.GeneratePublication(pubDef, refs, state.SingleDocument).PhysicalFilePath;
                    string showDocName = refs.Count == 1 ? generator.GetPublicationZipFileName(pubDef, refs[0]) : generator.GetPublicationZipFileName(pubDef, refs);
                    var docRef = generator.UploadPublication(zipFileName, showDocName, showDocName, state.DocCategory, state.UserRef, null);
                    File.Delete(zipFileName);
                    var buffer = new AlfaBuffer();
                    new AlfaRefImage(docRef, showDocName).PutIntoBuffer(buffer);
                    buffer.Position = 0;
                    result.Result = buffer;
                    result.IsSuccessful = true;
                }
            }
            catch (Exception ex)
            {
                result.IsSuccessful = false;
                result.ErrorMessage = ex.Message;
                _dataRepository.SaveResult(result, null);
                throw;
            }
            _dataRepository.SaveResult(result, null);
        }

        /// <summary>
        /// Generates, in this manager's session, the publication queued under the access token the
        /// manager was created with (the application server's publication generation request).
        /// </summary>
        public void HandleApplicationServerPublicationRequest(AlfaModelSource aMainMs)
        {
            var environmentData = _dataRepository.GetExecutionEnvironmentData();
            if (environmentData.ExecutionType != OfflineExecutionType.Publication)
                throw new AlfaSolutionException(Tr.Translate("Invalid Request"));
            ExecutePublicationOffline(environmentData.ExecutionEnvirontmentInstanceRef, environmentData.SerializedState);
        }

        public Task HandleApplicationServerPublicationRequestAsync(AlfaModelSource aMainMs)
        {
            return Task.Run(() => HandleApplicationServerPublicationRequest(aMainMs));
        }

        /// <summary>
        /// Object publications are produced by the solution's object publisher, which the core
        /// does not contain; the event is marked failed with that reason.
        /// </summary>
        public void PublishObjectOffline(AlfaReference anExecutionInstanceRef, string anAccessToken, EventExecStatus aResult)
        {
            var message = Tr.Translate("Offline object publication requires the solution's object publisher, which is not available.");
            LogHelper.WriteError(LogSubjects.Event, message + " Instance Ref '" + anExecutionInstanceRef.ToString() + "'");
            _dataRepository.SaveResult(new OfflineExecutionResult
            {
                Completion = OfflineExecutionResult.CompletionStatus.Ready,
                OfflineResultType = OfflineExecutionType.ObjectPublication,
                IsSuccessful = false,
                ErrorMessage = message
            }, null);
            aResult.State = EventStates.ERROR;
            aResult.Message = message;
        }

        /// <summary>
        /// A manager for a publication requested by an event or by ADIF: it has no offline record
        /// and renders the images in the requesting session.
        /// </summary>
        public static OfflinePublicationManager CreateOfflinePublicationManagerForADIFPubRequest(AlfaModelSource aMs,
            AlfaReference aParentBaseRef, AlfaReference aRequestingEventRef, AlfaPublicationDef aPubDef)
        {
            return new OfflinePublicationManager(aMs, (OfflineDataRepository)null);
        }

        /// <summary>
        /// Renders the image of the first presentation object of the view described by the
        /// publication data.
        /// </summary>
        public Image GetImage(OfflinePublicationData aData)
        {
            using (var generator = new AlfaPublicationGenerator(_ms))
            {
                var view = generator.GetView(aData.ParentBaseRef, aData.SourceType, aData.SourceValue);
                if (view == null)
                    throw new AlfaSolutionException(Tr.Translate("The view of the presentation object was not found."));
                view.CompleteInit();
                var po = view.GetFirstPresentationObject();
                if (po == null)
                    throw new AlfaSolutionException(Tr.Translate("The view has no presentation object."));
                return AlfaPublicationGenerator.EssentialObjects.GetPresentationObjectImage(po, aData.ParentBaseRef, null);
            }
        }

        /// <summary>
        /// Releases the model source and the offline record held by the manager.
        /// </summary>
        public void TryClearingOfflineMamager()
        {
            _dataRepository = null;
            _ms = null;
        }

        public static OfflineExecutionResult TryGettingOfflineResult(string anAccessToken, AlfaModelSource aMs)
        {
            return OfflineExecutionStateManager.TryGettingOfflineResultImpl(anAccessToken, aMs, true);
        }

        public static void DeleteOfflineEventRecord(string anAccessToken, AlfaModelSource aMs)
        {
            OfflineDataRepository.DeleteExecutionRecord(anAccessToken, aMs.DB);
        }
    }
}
