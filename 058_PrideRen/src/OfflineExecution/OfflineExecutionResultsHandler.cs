/*
 * Turns an offline-execution event into the EventResultInfo shown to the user, loading the
 * matching record with OfflineDataRepository.GetResultRecordForEvent through the model source's
 * database. Report results get a navigation link to the stored result, and publication results get
 * a download path when asynchronous publication is enabled. Messages come from the stored
 * completion message or a translated fallback.
 */
using System;
using QuanoLix;
using QuanoLix.Utilities;
using AlfaCore;
using AlfaCore.Events;

namespace PrideRen.OfflineExecution
{
	/// <summary>
	/// Class OfflineExecutionResultsHandler
	/// </summary>
	public class OfflineExecutionResultsHandler : IEventResultHandler
    {
        /// <summary>
        /// Supplies both the database for the record lookup and the context for reading solution
        /// options.
        /// </summary>
        private readonly AlfaModelSource _ms;

		/// <summary>
		/// Constructor OfflineExecutionResultsHandler
		/// </summary>
		/// <param name="aMs">TorlafenModelSource a ms</param>
        public OfflineExecutionResultsHandler(AlfaModelSource aMs)
        {
            _ms = aMs;
        }

		/// <summary>
		/// Method GetLogFile
		/// </summary>
		/// <param name="ev">Event ev</param>
		/// <param name="info">EventResultInfo info</param>
		/// <returns>string string</returns>
		public string GetLogFile(Event ev, EventResultInfo info)
        {
            // An empty string for every event, whatever the result.
            return String.Empty;
        }

		/// <summary>
		/// Method GetResultInfo
		/// </summary>
		/// <param name="anEvent">Event anEvent</param>
		/// <returns>EventResultInfo EventResultInfo</returns>
		public EventResultInfo GetResultInfo(Event anEvent)
        {
            // When no record has this event reference, AlfaOfflineResultException propagates to
            // the caller.
            var record =  OfflineDataRepository.GetResultRecordForEvent(_ms.DB, anEvent.Reference);
            var message = record.Message;
            // The fallback is used only by the Report branch below; the publication branches read
            // record.Message directly.
            if (string.IsNullOrWhiteSpace(message))
            {
                var state = record.IsSuccessful ? Tr.Translate("Success") : Tr.Translate("Error");
                message = Tr.Translate($"Offline execution of '{record.Caption}' completed with status {state}.");
            }
           
            var eventState = anEvent.CallbackState;
            // A callback that finished while the record reports failure is shown as ERROR; every
            // other event state passes through unchanged.
            if (eventState == EventStates.FINISHED && !record.IsSuccessful)
            {
                eventState = EventStates.ERROR;
            }

            var ret = new EventResultInfo
            {
                EventState = eventState,
                EventType = EventTypes.Offline_Execution
            };
            // Any other type, such as ViewSnapshot, returns ret with only the state and type set.
            switch (record.ExecutionType)
            {
                case OfflineExecutionType.Report:
                    ret.Message = message;
                    if (eventState != EventStates.ERROR)
                    {
                        // Wraps a report view link built from the executable reference in a link
                        // to the stored result record.
                        ret.NavigationPath = OfflineExecutionStateManager.CreateViewLink(record.RecordRef, AlfaObjectDef.CreateViewLink(AlfaViewType.Report, record.ExecutableRef.ToString()));
                        ret.NavigationCaption = record.Caption;
                    }
                    else
                    {
                        ret.ErrorMessage =  record.ErrorMessage.HasContent() ? record.ErrorMessage : anEvent.GetErrorMessage();
                    }
                    break;
                case OfflineExecutionType.Publication:
                case OfflineExecutionType.ObjectPublication:
		            // Publication events produce no result info while asynchronous publication is
		            // switched off.
		            bool useAsynchPublication = SolutionOptionsManager.GetOptions(_ms.Context).AsynchronousPublication;
                    if (!useAsynchPublication)
                    {
                        return null; //this relates to synchronous publications in client-server architecture, 
                                     //which further use standard Get_Publication URL instead of Get_OfflineResult one.
                    }

                    if (eventState != EventStates.ERROR)
                    {
                        // A stored message "Q3 summary" becomes "Q3 summary has been generated."
                        // with the suffix translated; the download path is the record reference's
                        // string form.
                        ret.Message = string.Join(" ", record.Message, Tr.Translate("has been generated."));
                        ret.DownloadCaption = record.Caption;
                        ret.DownloadPath = record.RecordRef.ToString();

                    }
                    else
                    {
                        // The stored error message is used when it has content, otherwise the
                        // event's own error message.
                        var error = record.ErrorMessage.HasContent() ? record.ErrorMessage : anEvent.GetErrorMessage();
		                ret.Message = string.Join(" ", record.Message, Tr.Translate("has failed with message"), "\"" + error + "\".");
		                ret.ErrorMessage = error;
                    }
                    break;
            }
            return ret;
        }
    }
}
