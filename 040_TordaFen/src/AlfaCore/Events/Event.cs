/*
 * Holds one event of the event bus in memory and converts it to and from its stored row.
 * PutIntoInstance writes the fields into an instance, encrypting Args and the JSON of SystemArgs.
 * ReadFromDataSet reads them back, decrypting the same two and skipping optional columns the row
 * lacks. EventManager builds events this way when it registers them, and reads them when it lists
 * pending, failed or single events. The rest turns an event's state, messages and template into
 * user-facing feedback: translated success or failure text, download and log captions, and, for
 * ADIF import and export events, an EventResultInfo with the produced file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AlfaCore.Rest.v2;
using QuanoLix;
using QuanoLix.Cryptography;

namespace AlfaCore.Events
{
    public class Event
    {
        /// <summary>
        /// Handler data stored as encrypted JSON with the event: the assembly and class holding the
        /// handlers, a map from handler type to method name, and the internal arguments
        /// (RunAdifEvent hands Args to the ADIF run as user arguments).
        /// </summary>
        public class SystemInfo
        {
            public string AssemblyName = "";
            public string AssemblyClass = "";
            public Dictionary<string, string> Methods = new Dictionary<string, string>();
            public Dictionary<string, string> Args = new Dictionary<string, string>();

            /// <summary>
            /// Keys by m.Type, so two methods of the same type, or a second call with types already
            /// present, make Dictionary.Add throw.
            /// </summary>
            public void AddMethods(AlfaMethodArray methods)
            {
                foreach (var m in methods)
                    Methods.Add(m.Type, m.Name);
            }

            /// <summary>
            /// Gives an empty string, not null, when no method is registered for the type; a null
            /// aType makes TryGetValue throw.
            /// </summary>
            public string FindMethod(string aType)
            {
                if (Methods.TryGetValue(aType, out string value))
                    return value;

                return "";
            }

            /// <summary>
            /// A null dictionary adds nothing; a key already in Args makes Add throw, so merging
            /// the same arguments twice fails.
            /// </summary>
            public void AddArguments(Dictionary<string, string> internalArgs)
            {
                if (internalArgs != null)
                {
                    internalArgs.ToList().ForEach(arg => Args.Add(arg.Key, arg.Value));
                }
            }
        }

        public EventTypes EventType;
        public NotificationType NotificationType;
        public EventStates State;
        public EventTriggerTypes TriggerType;
        public SystemInfo SystemArgs;
        /// <summary>
        /// Minutes. When it is 0, PutIntoInstance leaves the column unwritten, and
        /// EventManager.CheckUpdateExpectedExecutionTime skips values of 0 or less.
        /// </summary>
        public int ExpectedExecutionTime;
        /// <summary>
        /// Minutes before a finished event is queued again by EventManager.ExecuteEvent; 0 or less
        /// means no reregistration.
        /// </summary>
        public int ReregisterMin;
        public bool ResultVisibleResponse;
        public EventStates NextState_RT;
        internal bool ExclusiveDbAccess = false;
        //runtime attributes:
        public DateTime OccurrenceTime { get; private set; }
        /// <summary>
        /// Private setter, set only by ReadFromDataSet and only when the row has the start-time
        /// column; stays DateTime.MinValue otherwise.
        /// </summary>
        public DateTime StartTime { get; private set; }

        /// <summary>
        /// Empty until PutIntoInstance adopts the instance's reference or ReadFromDataSet reads the
        /// row.
        /// </summary>
        public AlfaReference Reference = AlfaReference.Empty;
        public AlfaReference Connection = AlfaReference.Empty;
        /// <summary>
        /// Name is the template name: GetResultInfo and EventManager.ExecuteEvent find the template
        /// by it, and RunAdifEvent runs the ADIF scheme of that name.
        /// </summary>
        public string Name = "", Comment = "", Sender = "", UserID = "", UserInfo = "";
        /// <summary>
        /// Plain text in memory, encrypted in the row. For ADIF export events it holds the JSON of
        /// a RestAdifExportRequest, which GetResultInfo and RunAdifEvent deserialize.
        /// </summary>
        public string Args = "";
        /// <summary>
        /// JSON of the call-back connection, set by EventManager.RegisterEvent only when one is
        /// given.
        /// </summary>
        public string ConnectionArgs = "";
        public string CompleteEvent = "";
        public AlfaReference BaseObject = AlfaReference.Empty, CntxObject = AlfaReference.Empty;
        /// <summary>
        /// Stored as its integer value; ReadFromDataSet casts it back.
        /// </summary>
        internal TaskPriorityLevel Priority = TaskPriorityLevel.NORMAL;

        public Event()
        {
        }

        public override string ToString()
        {
            return Name.ToString();
        }

        /// <summary>
        /// These have private setters and are set only by ReadFromDataSet from optional columns, so
        /// on a freshly built event they stay null or default.
        /// </summary>
        public string Message { get; private set; }
        public string CallbackMessage { get; private set; }
        public EventStates CallbackState { get; private set; }
        public DateTime CallbackTime { get; private set; }
        public DateTime CompletionTime { get; private set; }
        /// <summary>
        /// Stamped by EventManager when it executes or solves the event; neither written nor read
        /// here.
        /// </summary>
        public string ExecutingServer { get; internal set; }
        public AlfaReference OriginatedUserRef { get; internal set; }

        /// <summary>
        /// Writes the event's fields into inst through the model context and takes inst's reference
        /// as its own. Args is written only when not blank, ExpectedExecutionTime only when
        /// non-zero and SystemArgs only when set, so an existing row keeps its old values in those
        /// columns. Occurrence and start time are not written here; EventManager.RegisterEvent puts
        /// them after this call.
        /// </summary>
        public void PutIntoInstance(AlfaModelSource ms, AlfaInstance inst)
        {
            Reference = inst.Reference;
            ms.Context.PutValue(inst, EventCommon.EVPROP_NOTIFICATION, NotificationType.ToString());
            ms.Context.PutValue(inst, EventCommon.EVPROP_NAME, Name);
            ms.Context.PutValue(inst, EventCommon.EVPROP_COMMENT, Comment);
            ms.Context.PutValue(inst, EventCommon.EVPROP_EVENTTYPE,
                EventType.ToString());

            // Whitespace-only Args is not written, and ReadFromDataSet turns an empty column into
            // "", so Args "  " comes back as "".
            if (!string.IsNullOrWhiteSpace(Args))
            {
                var encryptedData = QuanoLix.Cryptography.AlfaSymmetricCryptographyManager.EncryptDataToString(Args, "", false);
                ms.Context.PutValue(inst, EventCommon.EVPROP_ARGS, encryptedData);
            }

            ms.Context.PutValue(inst, EventCommon.EVPROP_BASEOBJ, BaseObject);
            ms.Context.PutValue(inst, EventCommon.EVPROP_CNTXOBJ, CntxObject);
            ms.Context.PutValue(inst, EventCommon.EVPROP_STATE, State.ToString());
            ms.Context.PutValue(inst, EventCommon.EVPROP_SENDER, Sender);
            ms.Context.PutValue(inst, EventCommon.EVPROP_USERID, UserID);
            ms.Context.PutValue(inst, EventCommon.EVPROP_USERINFO, UserInfo);
            // Connection goes in as its ref string, while BaseObject, CntxObject and
            // OriginatedUserRef are put as references.
            ms.Context.PutValue(inst, EventCommon.EVPROP_CONNECTION, Connection.ToRefString());
            ms.Context.PutValue(inst, EventCommon.EVPROP_COMPLETION_EVENT, CompleteEvent);
            ms.Context.PutValue(inst, EventCommon.EVPROP_TRIGGER_TYPE, TriggerType.ToString());
            ms.Context.PutValue(inst, EventCommon.EVPROP_CONNECTION_ARGS, ConnectionArgs);
            if (ExpectedExecutionTime != 0)
            {
                ms.Context.PutValue(inst, EventCommon.EVPROP_EXPECTED_EXECUTIONTIME, ExpectedExecutionTime);
            }
            ms.Context.PutValue(inst, EventCommon.EVPROP_REREGISTERMIN, ReregisterMin);
            ms.Context.PutValue(inst, EventCommon.EVPROP_RESULT_VISIBLERESPONSE, ResultVisibleResponse);
            ms.Context.PutValue(inst, EventCommon.EVPROP_EXCLUSIVE_DBACCESS, ExclusiveDbAccess);
            ms.Context.PutValue(inst, EventCommon.EVPROP_PRIORITY, (int)Priority);

            if (SystemArgs != null)
            {
                // The JSON is encrypted the same way as Args and decrypted again in
                // ReadFromDataSet.
                string json = JsonUtils.SerializeObject(SystemArgs, false, false);
                json = QuanoLix.Cryptography.AlfaSymmetricCryptographyManager.EncryptDataToString(json, "", false);
                ms.Context.PutValue(inst, EventCommon.EVPROP_SYSTEM_ARGS, json);
            }

            ms.Context.PutValue(inst, EventCommon.EVPROP_ORIGINATED_USER_REF, OriginatedUserRef);
        }

        /// <summary>
        /// Fills the event from row iRow. Columns read without a Columns.Contains check (name,
        /// type, objects, args, state, sender, user fields, occurrence time, connection, completion
        /// event) must be in the query. The others are read only when present and otherwise leave
        /// the field as it was, so an Event reused for another row keeps its older values there.
        /// </summary>
        public void ReadFromDataSet(AlfaDataSet ds, int iRow)
        {
            Reference = ds[iRow].Reference;
            // A row without its own reference may still carry one in a REFSTR column; with
            // neither, the event cannot be identified and reading stops with an exception.
            if (AlfaReference.IsNullOrEmpty(Reference))
            {
                if (ds.Columns.Contains("REFSTR"))
                {
                    Reference = ds.GetReference(iRow, "REFSTR");
                }
                else
                {
                    throw new AlfaCoreException(Tr.Translate("Event reference cannot be empty."));
                }
            }

            Name = ds.GetString(iRow, EventCommon.EVPROP_NAME);
            // When the row has neither the plain nor the A_-prefixed comment column, Comment keeps
            // its previous value.
            if (ds.Columns.Contains(EventCommon.EVPROP_COMMENT))
            {
                Comment = ds.GetString(iRow, EventCommon.EVPROP_COMMENT);
            }
            else if (ds.Columns.Contains("A_" + EventCommon.EVPROP_COMMENT))
            {
                Comment = ds.GetString(iRow, "A_" + EventCommon.EVPROP_COMMENT);
            }
            // Enum.TryParse here is case-sensitive and also accepts numeric strings; an unknown or
            // empty name gives EventTypes.None.
            if (!Enum.TryParse(ds.GetString(iRow, EventCommon.EVPROP_EVENTTYPE), out EventType))
            {
                EventType = EventTypes.None;
            }
            BaseObject = ds.GetReference(iRow, EventCommon.EVPROP_BASEOBJ);
            CntxObject = ds.GetReference(iRow, EventCommon.EVPROP_CNTXOBJ);
            var encryptedData = ds.GetString(iRow, EventCommon.EVPROP_ARGS);
            // Read with no column check, unlike the optional fields, so the row must include
            // EVENT_ARGS. Empty arguments are not written (PutIntoInstance), so there is nothing
            // to decrypt.
            Args = string.IsNullOrEmpty(encryptedData) ? "" : QuanoLix.Cryptography.AlfaSymmetricCryptographyManager.DecryptDataFromString(encryptedData, "");
            if (!Enum.TryParse(ds.GetString(iRow, EventCommon.EVPROP_STATE), out State))
            {
                State = EventStates.NONE;
            }
            Sender = ds.GetString(iRow, EventCommon.EVPROP_SENDER);
            UserID = ds.GetString(iRow, EventCommon.EVPROP_USERID);
            UserInfo = ds.GetString(iRow, EventCommon.EVPROP_USERINFO);
            OccurrenceTime = ds.GetDate(iRow, EventCommon.EVPROP_OCCURTIME);
            Connection = ds.GetReference(iRow, EventCommon.EVPROP_CONNECTION);
            CompleteEvent = ds.GetString(iRow, EventCommon.EVPROP_COMPLETION_EVENT);
            if (ds.Columns.Contains(EventCommon.EVPROP_STARTTIME))
            {
                StartTime = ds.GetDate(iRow, EventCommon.EVPROP_STARTTIME);
            }
            if (ds.Columns.Contains(EventCommon.EVPROP_NOTIFICATION))
            {
                // An unparsable value gives All, which IsNotificationEnabled treats as enabled.
                if (!Enum.TryParse(ds.GetString(iRow, EventCommon.EVPROP_NOTIFICATION), out NotificationType))
                {
                    NotificationType = NotificationType.All;
                }
            }
            if (ds.Columns.Contains(EventCommon.EVPROP_EXPECTED_EXECUTIONTIME))
            {
                ExpectedExecutionTime = ds.GetInt(iRow, EventCommon.EVPROP_EXPECTED_EXECUTIONTIME);
            }
            if (ds.Columns.Contains(EventCommon.EVPROP_CONNECTION_ARGS))
            {
                ConnectionArgs = ds.GetString(iRow, EventCommon.EVPROP_CONNECTION_ARGS);
            }
            if (ds.Columns.Contains(EventCommon.EVPROP_REREGISTERMIN))
            {
                ReregisterMin = ds.GetInt(iRow, EventCommon.EVPROP_REREGISTERMIN);
            }
            if (ds.Columns.Contains(EventCommon.EVPROP_RESULT_VISIBLERESPONSE))
            {
                ResultVisibleResponse = ds.GetBool(iRow, EventCommon.EVPROP_RESULT_VISIBLERESPONSE);
            }
            // When the column is missing, TryParse is never called and TriggerType keeps its
            // previous value; only an unparsable value falls back to BRIRITOR.
            if (ds.Columns.Contains(EventCommon.EVPROP_TRIGGER_TYPE) && !Enum.TryParse(ds.GetString(iRow, EventCommon.EVPROP_TRIGGER_TYPE), out TriggerType))
            {
                TriggerType = EventTriggerTypes.BRIRITOR;
            }
            if (ds.Columns.Contains(EventCommon.EVPROP_MESSAGE))
            {
                Message = ds.GetString(iRow, EventCommon.EVPROP_MESSAGE);
            }
            if (ds.Columns.Contains(EventCommon.EVPROP_CALLBACKMESSAGE))
            {
                CallbackMessage = ds.GetString(iRow, EventCommon.EVPROP_CALLBACKMESSAGE);
            }
            if (ds.Columns.Contains(EventCommon.EVPROP_CALLBACKSTATE))
            {
                // A missing or unparsable callback state becomes NONE, which GetFeedbackMessage
                // counts as success when State is FINISHED.
                CallbackState = ds.GetEnum(iRow, EventCommon.EVPROP_CALLBACKSTATE, EventStates.NONE);
            }
            if (ds.Columns.Contains(EventCommon.EVPROP_CALLBACKTIME))
            {
                CallbackTime = ds.GetDate(iRow, EventCommon.EVPROP_CALLBACKTIME);
            }
            if (ds.Columns.Contains(EventCommon.EVPROP_COMPLETIONTIME))
            {
                CompletionTime = ds.GetDate(iRow, EventCommon.EVPROP_COMPLETIONTIME);
            }
            if (ds.Columns.Contains(EventCommon.EVPROP_PRIORITY))
            {
                // A bad priority value falls back to NORMAL. A number outside the enum is still
                // cast through without an error.
                try
                {
                    int p = ds.GetInt(iRow, EventCommon.EVPROP_PRIORITY);
                    Priority = (TaskPriorityLevel)p;
                }
                catch
                {
                    Priority = TaskPriorityLevel.NORMAL;
                }
            }
            if (ds.Columns.Contains(EventCommon.EVPROP_EXCLUSIVE_DBACCESS))
            {
                ExclusiveDbAccess = ds.GetBool(iRow, EventCommon.EVPROP_EXCLUSIVE_DBACCESS);
            }
            // Any failure in reading, decrypting or deserializing is caught, leaving SystemArgs as
            // it was (null on a new event).
            if (ds.Columns.Contains(EventCommon.EVPROP_SYSTEM_ARGS))
            {
                try
                {
                    var encryptedDataSa = ds.GetString(iRow, EventCommon.EVPROP_SYSTEM_ARGS);
                    encryptedDataSa = QuanoLix.Cryptography.AlfaSymmetricCryptographyManager.DecryptDataFromString(encryptedDataSa, "");
                    SystemArgs = JsonUtils.DeserializeObject<SystemInfo>(encryptedDataSa, false);
                }
                catch { }
            }
            if (ds.Columns.Contains(EventCommon.EVPROP_ORIGINATED_USER_REF))
            {
                OriginatedUserRef = ds.GetReference(iRow, EventCommon.EVPROP_ORIGINATED_USER_REF);
            }
        }

        /// <summary>
        /// Success only when State is FINISHED and the callback either finished too or never
        /// reported (NONE); e.g. FINISHED with CallbackState ERROR gives the failure text. A
        /// non-blank template text goes through TranslateMM, otherwise a fixed text through
        /// Translate; a null template is allowed.
        /// </summary>
        public string GetFeedbackMessage(AEMF_EventTemplate templ)
        {
            if (State == EventStates.FINISHED && (CallbackState == EventStates.FINISHED || CallbackState == EventStates.NONE))
            {
                if (templ != null && !string.IsNullOrWhiteSpace(templ.ResultFeedbackSuccessMessage))
                    return Tr.TranslateMM(templ.ResultFeedbackSuccessMessage);

                return Tr.Translate("Event successfully executed");
            }
            else
            {
                if (templ != null && !string.IsNullOrWhiteSpace(templ.ResultFeedbackFailureMessage))
                    return Tr.TranslateMM(templ.ResultFeedbackFailureMessage);

                return Tr.Translate("Event execution failed");
            }
        }

        /// <summary>
        /// Same fallback as GetFeedbackMessage: the template's caption when not blank, else a fixed
        /// translated caption.
        /// </summary>
        public string GetFeedbackDownloadCaption(AEMF_EventTemplate templ)
        {
            if (templ != null && !string.IsNullOrWhiteSpace(templ.ResultFeedbackDownloadCaption))
                return Tr.TranslateMM(templ.ResultFeedbackDownloadCaption);
            return Tr.Translate("Download Result");
        }

        public string GetFeedbackLogCaption(AEMF_EventTemplate templ)
        {
            if (templ != null && !string.IsNullOrWhiteSpace(templ.ResultFeedbackLogCaption))
                return Tr.TranslateMM(templ.ResultFeedbackLogCaption);
            return Tr.Translate("Download Log");
        }

        public string GetErrorMessage()
        {
            string retVal = "";
            //Try CallbackMessage, otherwise Message
            if (!string.IsNullOrWhiteSpace(CallbackMessage))
            {
                retVal = CallbackMessage;
            }
            else
            {
                retVal = Message;
            }

            // Whitespace-only text also yields an empty string.
            if (string.IsNullOrWhiteSpace(retVal))
                return "";

            // The stored text may be the JSON of a RestErrorResult, whose ErrorMessage is
            // returned; text that fails to deserialize comes back unchanged.
            try
            {
                return JsonUtils.DeserializeObject<RestErrorResult>(retVal, false).ErrorMessage;
            }
            catch
            {
                return retVal;
            }
        }

        public string GetNavigationPath(AlfaModelSource ms, AEMF_EventTemplate templ)
        {
            string retVal = "";
            switch (templ.ResultFeedbackNavigationType)
            {
                case AEMF_EventTemplate.ResultFeedbackNavigationTypes.ObjectView:
                    break;
                case AEMF_EventTemplate.ResultFeedbackNavigationTypes.GraphicView:
                    break;
                case AEMF_EventTemplate.ResultFeedbackNavigationTypes.Report:
                    break;
                case AEMF_EventTemplate.ResultFeedbackNavigationTypes.URL:
                    break;
                case AEMF_EventTemplate.ResultFeedbackNavigationTypes.Query:
                    break;
                case AEMF_EventTemplate.ResultFeedbackNavigationTypes.DynamicWebLink:
                    break;
            }

            return retVal;
        }

        /// <summary>
        /// Builds a result summary only for ADIF import and export events; any other type returns
        /// null, which EventManager.GetResultInfo passes on. Each branch fills state, feedback and
        /// error texts, adds a download only when a stored document is found, and adds navigation
        /// only when the template exists.
        /// </summary>
        public EventResultInfo GetResultInfo(AlfaModelSource ms)
        {
            switch (EventType)
            {
                case EventTypes.Briritor_StartAdifImport:
                    {
                        // The "as" cast gives null when no template has the name or it is not an
                        // ADIF template; the feedback methods then fall back to fixed texts.
                        var eTemplate = ms.EventManager.EventTemplates.Find(t => t.Name == Name) as AEMF_AdifEventTemplate;
                        var adifArgs = JsonUtils.DeserializeObject<RestAdifImportRequest>(Args, false);
                        EventResultInfo retVal = new EventResultInfo()
                        {
                            EventTemplate = eTemplate,
                            EventType = EventTypes.Briritor_StartAdifImport,
                            EventState = State,
                            Message = GetFeedbackMessage(eTemplate),
                            ErrorMessage = GetErrorMessage(),
                            LogCaption = GetFeedbackLogCaption(eTemplate)
                        };

                        // GetEventIDocAttachment looks through the ADIF sessions that name this
                        // event, newest first, for a file that exists in the document store.
                        var docRef = ms.EventManager.GetEventIDocAttachment(Reference);
                        if (!AlfaReference.IsNullOrEmpty(docRef))
                        {
                            var attachment = ms.DocManager.FindDocumentByReference(docRef);
                            if (attachment != null && !attachment.Reference.IsEmpty)
                            {
                                retVal.DownloadCaption = GetFeedbackDownloadCaption(eTemplate);
                                retVal.DownloadPath = attachment.Reference.ToRefString();
                            }
                        }
                        if (eTemplate != null)
                        {
                            retVal.NavigationCaption = eTemplate.ResultFeedbackNavigationCaption;
                            retVal.NavigationPath = GetNavigationPath(ms, eTemplate);
                        }
                        return retVal;
                    }
                case EventTypes.Briritor_StartAdifExport:
                    {
                        var eTemplate = ms.EventManager.EventTemplates.Find(t => t.Name == Name) as AEMF_AdifEventTemplate;
                        var adifArgs = JsonUtils.DeserializeObject<RestAdifExportRequest>(Args, false);
                        // The export branch sets EventType to Briritor_StartAdifExport.
                        EventResultInfo retVal = new EventResultInfo()
                        {
                            EventTemplate = eTemplate,
                            EventType = EventTypes.Briritor_StartAdifExport,
                            EventState = State,
                            Message = GetFeedbackMessage(eTemplate),
                            ErrorMessage = GetErrorMessage(),
                            LogCaption = GetFeedbackLogCaption(eTemplate)
                        };
                        // E.g. FolderPath IDOC:\OUT and ExportFileName a.csv look up
                        // IDOC:\OUT\a.csv; an empty FolderPath uses the ADIF_SYS folder, and a
                        // missing trailing backslash is added.
                        string folderPath = adifArgs.FolderPath;
                        if (string.IsNullOrEmpty(adifArgs.FolderPath))
                        {
                            folderPath = "IDOC:\\ADIF_SYS\\";
                        }
                        if (!folderPath.EndsWith("\\"))
                        {
                            folderPath += "\\";
                        }
                        var attachment = ms.DocManager.FindDocumentByPath(folderPath + adifArgs.ExportFileName);
                        // The second lookup runs only when the first found nothing and the
                        // arguments carry EventCallbackID; any error while resolving it leaves
                        // attachment null.
                        if (attachment == null && !string.IsNullOrEmpty(adifArgs.EventCallbackID))
                        {
                            //To handle XML exports the filename should include Export GUID.Xml instead of Export Expression Result
                            try
                            {
                                var exportSessionRef = new AlfaReference(adifArgs.EventCallbackID);
                                var xmlExportFileName = ADIF_Export.GetFileNameFromAdifSession(ms, exportSessionRef);
                                if (!string.IsNullOrEmpty(xmlExportFileName))
                                {
                                    attachment = ms.DocManager.FindDocumentByPath(folderPath + xmlExportFileName);
                                }
                            }
                            catch (Exception)
                            {
                            }
                        }
                        // A found document with an empty reference gives no download.
                        if (attachment != null && !attachment.Reference.IsEmpty)
                        {
                            retVal.DownloadCaption = GetFeedbackDownloadCaption(eTemplate);
                            retVal.DownloadPath = attachment.Reference.ToRefString();
                        }
                        if (eTemplate != null)
                        {
                            retVal.NavigationCaption = eTemplate.ResultFeedbackNavigationCaption;
                            retVal.NavigationPath = GetNavigationPath(ms, eTemplate);
                        }
                        return retVal;
                    }
            }

            return null;
        }

        /// <summary>
        /// All, and any value outside the three named cases, notify. Error notifies only in state
        /// ERROR, so an event in EXECUTION_ERROR does not notify; None never does.
        /// </summary>
        public bool IsNotificationEnabled()
        {
            switch (NotificationType)
            {
                case NotificationType.All:
                    {
                        return true;
                    }
                case NotificationType.Error:
                    {
                        if (State == EventStates.ERROR)
                            return true;
                        return false;
                    }
                case NotificationType.None:
                    {
                        return false;
                    }
                default:
                    {
                        return true;
                    }
            }
        }
    }

    /// <summary>
    /// A plain list of events, as returned by EventManager's read methods.
    /// </summary>
    public class EventArray : List<Event>
    {
        public EventArray()
        {
        }
    }

    /// <summary>
    /// Snapshot of a stored event's states and messages, filled by
    /// EventManager.CheckWaitEventResult and taken by FinishEvent to end an event.
    /// </summary>
    public class EventExecStatus
    {
        public EventStates State;
        public EventStates CallbackState;
        public string Message = "";
        public string CallbackMessage = "";
    }
}
