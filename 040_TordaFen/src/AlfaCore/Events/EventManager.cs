using System;
using System.Collections.Generic;
using System.Threading;
using AlfaCore.DatabaseTableUsageModel;
using AlfaCore.Rest.v2;
using QuanoLix;

namespace AlfaCore.Events
{
    /// <summary>
    /// The event bus of a model source: holds the event templates of the meta-model (stored in
    /// ALFA_EVENT_TEMPLATE) and reads, registers and updates the events queued in ALFA_EVENT_BUS.
    /// </summary>
    public partial class EventManager
    {
        public const string CLASS_TEMPLATE_NAME = "ALFA_EVENT_TEMPLATE";
        public const string PROP_NAME = "NAME";
        public const string PROP_TYPE = "TYPE";
        public const string PROP_CONTENT = "CONTENT";

        private readonly object templatesLock = new object();

        public AlfaModelSource MS { get; protected set; }

        public AEMF_EventTemplateArray EventTemplates { get; private set; } = new AEMF_EventTemplateArray();

        /// <summary>
        /// References of removed templates; SaveIntoDatabase deletes their rows.
        /// </summary>
        public AlfaRefArray RemovedObjects = new AlfaRefArray();

        public EventManager(AlfaModelSource ms)
        {
            MS = ms;
        }

        public void Clear()
        {
            lock (templatesLock)
            {
                EventTemplates.Clear();
                RemovedObjects.Clear();
            }
        }

        /// <summary>
        /// Locked, because the meta-model reader adds templates from parallel threads.
        /// </summary>
        public void AddObject(AEMF_EventTemplate aTemplate)
        {
            if (aTemplate == null)
                return;
            lock (templatesLock)
            {
                EventTemplates.Add(aTemplate);
            }
        }

        /// <summary>
        /// The template with the given name, or null.
        /// </summary>
        public AEMF_Object ReadObject(string aName)
        {
            lock (templatesLock)
            {
                return EventTemplates.GetEventTemplate(aName);
            }
        }

        /// <summary>
        /// Creates an empty template of the kind the stored element tag names; null for an unknown tag.
        /// </summary>
        public static AEMF_EventTemplate CreateTemplate(string xmlTag)
        {
            switch (xmlTag)
            {
                case AEMF_AdifImportEventTemplate.XMLTAG:
                    return new AEMF_AdifImportEventTemplate();
                case AEMF_AdifExportEventTemplate.XMLTAG:
                    return new AEMF_AdifExportEventTemplate();
                case AEMF_RESTCallEventTemplate.XMLTAG:
                    return new AEMF_RESTCallEventTemplate();
                case AEMF_TaskEventTemplate.XMLTAG:
                    return new AEMF_TaskEventTemplate();
                case AEMF_WorkflowEventTemplate.XMLTAG:
                    return new AEMF_WorkflowEventTemplate();
                case AEMF_PublicationEventTemplate.XMLTAG:
                    return new AEMF_PublicationEventTemplate();
                case AEMF_OfflineExecutionEventTemplate.XMLTAG:
                    return new AEMF_OfflineExecutionEventTemplate();
            }
            return null;
        }

        /// <summary>
        /// Replaces the templates with those stored in the database, ordered by name. Rows of an
        /// unknown type are skipped.
        /// </summary>
        public void ReadFromDatabase()
        {
            if (MS.DB == null)
                return;

            Clear();
            if (!MS.Classes.Contains(CLASS_TEMPLATE_NAME))
                return;

            AlfaSql s = new AlfaSql(CLASS_TEMPLATE_NAME, PROP_NAME + "," + PROP_TYPE + "," + PROP_CONTENT, PROP_NAME);
            AlfaDataSet ds = MS.GetDataSet(s);
            for (int i = 0; i < ds.Count; i++)
            {
                AEMF_EventTemplate aTemplate = CreateTemplate(ds.GetString(i, PROP_TYPE));
                if (aTemplate == null)
                    continue;
                aTemplate.Reference = ds[i].Reference;
                XmlSerializableUtils.ReadXml(aTemplate, aTemplate.XmlElementTag, ds.GetString(i, PROP_CONTENT));
                AddObject(aTemplate);
            }
        }

        /// <summary>
        /// Deletes the removed templates and writes the new and changed ones, in one transaction.
        /// </summary>
        public void SaveIntoDatabase()
        {
            if (MS.DB == null)
                return;
            if (!MS.Classes.Contains(CLASS_TEMPLATE_NAME))
                return;

            MS.StartInMemoryTransaction(true);
            bool bCommit = false;
            try
            {
                for (int i = 0; i < RemovedObjects.Count; i++)
                {
                    MS.DeleteInstance(RemovedObjects[i]);
                }
                RemovedObjects.Clear();

                for (int i = 0; i < EventTemplates.Count; i++)
                {
                    SaveIntoDatabase(EventTemplates[i]);
                }
                bCommit = true;
            }
            finally
            {
                MS.EndInMemoryTransaction(bCommit, false);
            }
        }

        public void SaveIntoDatabase(AEMF_EventTemplate aTemplate)
        {
            if (!aTemplate.Changed && !aTemplate.Reference.IsEmpty)
                return;

            AlfaInstance inst;
            if (aTemplate.Reference.IsEmpty)
            {
                inst = MS.Context.CreateInstance(CLASS_TEMPLATE_NAME);
                aTemplate.Reference = inst.Reference;
            }
            else
            {
                inst = MS.GetInstanceForUpdate(aTemplate.Reference);
            }
            inst.PutValue(PROP_NAME, aTemplate.Name);
            inst.PutValue(PROP_TYPE, aTemplate.XmlElementTag);
            inst.PutValue(PROP_CONTENT, XmlSerializableUtils.WriteXml(aTemplate));
        }

        //****************************************************
        // Event bus
        //****************************************************

        private AlfaDataSet ReadEventRows(string aWhere)
        {
            AlfaSql s = new AlfaSql(EventCommon.EVCLASS_NAME, EventCommon.GetEvClassProps(MS), EventCommon.EVPROP_OCCURTIME);
            if (!string.IsNullOrEmpty(aWhere))
                s.Where = aWhere;
            return MS.GetDataSet(s);
        }

        private EventArray ReadEvents(string aWhere)
        {
            EventArray events = new EventArray();
            AlfaDataSet ds = ReadEventRows(aWhere);
            for (int i = 0; i < ds.Count; i++)
            {
                Event ev = new Event();
                ev.ReadFromDataSet(ds, i);
                events.Add(ev);
            }
            return events;
        }

        private static string StateCondition(EventStates[] states)
        {
            if (states.Length == 1)
                return EventCommon.EVPROP_STATE + " = '" + states[0].ToString() + "'";
            string where = "(OR";
            foreach (EventStates state in states)
                where += " " + EventCommon.EVPROP_STATE + " = '" + state.ToString() + "'";
            return where + ")";
        }

        /// <summary>
        /// The event stored under the reference, or null when there is none.
        /// </summary>
        public Event ReadEvent(AlfaReference aRef)
        {
            if (AlfaReference.IsNullOrEmpty(aRef))
                return null;
            AlfaDataSet ds = ReadEventRows("ALFA_INSTID = " + aRef.InstanceId);
            for (int i = 0; i < ds.Count; i++)
            {
                if (ds[i].Reference == aRef)
                {
                    Event ev = new Event();
                    ev.ReadFromDataSet(ds, i);
                    return ev;
                }
            }
            return null;
        }

        /// <summary>
        /// Reference of the first queued event with the name (in occurrence order), or an empty
        /// reference.
        /// </summary>
        public AlfaReference FindEventByName(string aName)
        {
            AlfaDataSet ds = ReadEventRows(EventCommon.EVPROP_NAME + " = '" + AlfaSql.GetSqlString(aName) + "'");
            if (ds.Count == 0)
                return AlfaReference.Empty;
            return ds[0].Reference;
        }

        public EventArray ReadPendingEvents()
        {
            return ReadEvents(StateCondition(new[] { EventStates.PENDING }));
        }

        /// <summary>
        /// Events in any of the given states, oldest first.
        /// </summary>
        public EventArray ReadFailedEvents(params EventStates[] states)
        {
            if (states == null || states.Length == 0)
                return new EventArray();
            // Events the solver has already dealt with are not offered again.
            EventArray events = new EventArray();
            AlfaDataSet ds = ReadEventRows(StateCondition(states));
            bool bHasSolved = ds.Columns.Contains(EVPROP_SOLVED);
            for (int i = 0; i < ds.Count; i++)
            {
                if (bHasSolved && ds.GetBool(i, EVPROP_SOLVED))
                    continue;
                Event ev = new Event();
                ev.ReadFromDataSet(ds, i);
                events.Add(ev);
            }
            return events;
        }

        /// <summary>
        /// Marks the event as failed and stores the message.
        /// </summary>
        public void WriteEventError(AlfaReference aRef, string aMessage)
        {
            MS.StartInMemoryTransaction(true);
            bool bCommit = false;
            try
            {
                AlfaInstance inst = MS.GetInstanceForUpdate(aRef);
                inst.PutValue(EventCommon.EVPROP_STATE, EventStates.ERROR.ToString());
                inst.PutValue(EventCommon.EVPROP_MESSAGE, aMessage ?? "");
                bCommit = true;
            }
            finally
            {
                MS.EndInMemoryTransaction(bCommit, false);
            }
        }

        public EventResultInfo GetResultInfo(Event anEvent)
        {
            return anEvent?.GetResultInfo(MS);
        }

        /// <summary>
        /// Polls the stored event until it leaves the pending and executing states or the timeout
        /// (in seconds) runs out; the status then holds the last state read.
        /// </summary>
        public EventExecStatus CheckWaitEventResult(AlfaReference aRef, int timeoutSeconds)
        {
            EventExecStatus status = new EventExecStatus();
            DateTime deadline = DateTime.Now.AddSeconds(Math.Max(0, timeoutSeconds));
            while (true)
            {
                // the stored row, not this model source's copy of the event (the bus updates the row)
                MS.RemoveInstanceFromMemory(aRef);
                AlfaDataSet ds = ReadEventRows("ALFA_INSTID = " + aRef.InstanceId);
                int iRow = -1;
                for (int i = 0; i < ds.Count; i++)
                {
                    if (ds[i].Reference == aRef)
                    {
                        iRow = i;
                        break;
                    }
                }
                if (iRow < 0)
                {
                    status.State = EventStates.NONE;
                    return status;
                }
                Enum.TryParse(ds.GetString(iRow, EventCommon.EVPROP_STATE), out status.State);
                Enum.TryParse(ds.GetString(iRow, EventCommon.EVPROP_CALLBACKSTATE), out status.CallbackState);
                status.Message = ds.GetString(iRow, EventCommon.EVPROP_MESSAGE);
                status.CallbackMessage = ds.GetString(iRow, EventCommon.EVPROP_CALLBACKMESSAGE);
                if (status.State != EventStates.PENDING && status.State != EventStates.EXECUTING)
                    return status;
                if (DateTime.Now >= deadline)
                    return status;
                Thread.Sleep(500);
            }
        }

        /// <summary>
        /// Queues a pending event of the template with the given objects; the arguments are handed
        /// to the event's handlers.
        /// </summary>
        public Event RegisterEvent(AEMF_EventTemplate template, AlfaReference baseObject,
            AlfaReference cntxObject = null, AlfaReference connection = null,
            Dictionary<string, string> args = null)
        {
            EventRegisterInfo info = new EventRegisterInfo(template)
            {
                BaseObject = baseObject ?? AlfaReference.Empty,
                CntxObject = cntxObject ?? AlfaReference.Empty
            };
            return RegisterEvent(info, connection, args);
        }

        /// <summary>
        /// As RegisterEvent(AEMF_EventTemplate, ...), for the template with the given name.
        /// </summary>
        public Event RegisterEvent(string templateName, AlfaReference baseObject,
            AlfaReference cntxObject = null, AlfaReference connection = null,
            Dictionary<string, string> args = null)
        {
            EventRegisterInfo info = new EventRegisterInfo(templateName)
            {
                BaseObject = baseObject ?? AlfaReference.Empty,
                CntxObject = cntxObject ?? AlfaReference.Empty
            };
            return RegisterEvent(info, connection, args);
        }

        /// <summary>
        /// Queues an event of the template with its content (the event's Args), the time it may
        /// start at (default: at once), its expected execution time in minutes, the trigger and
        /// the user and profile it runs for. When the template executes immediately, the event is
        /// run at once: on a worker thread when useJobThread is set, otherwise before the call
        /// returns. digiSignUserNo names the user the event is signed for (its user id) when the
        /// user name is blank.
        /// </summary>
        public Event RegisterEvent(AEMF_EventTemplate template, AlfaReference baseObject,
            AlfaReference cntxObject, AlfaReference connection, Dictionary<string, string> args,
            string content, DateTime startTime = default, int expectedExecutionTime = 0,
            EventTriggerTypes triggerType = EventTriggerTypes.BRIRITOR, string userName = "",
            string userProfile = "", bool useJobThread = false, string digiSignUserNo = null)
        {
            EventRegisterInfo info = new EventRegisterInfo(template);
            FillInfo(info, baseObject, cntxObject, content, startTime, expectedExecutionTime, triggerType,
                string.IsNullOrEmpty(userName) ? digiSignUserNo : userName, userProfile);
            return RegisterEvent(info, connection, args, useJobThread);
        }

        /// <summary>
        /// As the form above, for the template with the given name.
        /// </summary>
        public Event RegisterEvent(string templateName, AlfaReference baseObject,
            AlfaReference cntxObject, AlfaReference connection, Dictionary<string, string> args,
            string content, DateTime startTime = default, int expectedExecutionTime = 0,
            EventTriggerTypes triggerType = EventTriggerTypes.BRIRITOR, string userName = "",
            string userProfile = "", bool useJobThread = false, string digiSignUserNo = null)
        {
            EventRegisterInfo info = new EventRegisterInfo(templateName);
            FillInfo(info, baseObject, cntxObject, content, startTime, expectedExecutionTime, triggerType,
                string.IsNullOrEmpty(userName) ? digiSignUserNo : userName, userProfile);
            return RegisterEvent(info, connection, args, useJobThread);
        }

        /// <summary>
        /// Queues an event of the template; with registerInstanceIntoDB the event row gets its
        /// instance id reserved in the database at once. The tables the event reads and writes
        /// (besides those of the template) are stored with it, so that the event bus does not run
        /// it while another event writes one of them. A call-back connection is kept for the
        /// event's result.
        /// </summary>
        public Event RegisterEvent(AEMF_EventTemplate template, AlfaReference baseObject,
            AlfaReference cntxObject, AlfaReference connection, Dictionary<string, string> args,
            string content, DateTime startTime, int expectedExecutionTime, bool registerInstanceIntoDB,
            EventTriggerTypes triggerType = EventTriggerTypes.BRIRITOR, string userName = "",
            string userProfile = "", DatabaseTablesUsage tablesUsage = null,
            AlfaRestConnectionInfo callBackConnection = null)
        {
            EventRegisterInfo info = new EventRegisterInfo(template);
            FillInfo(info, baseObject, cntxObject, content, startTime, expectedExecutionTime, triggerType, userName, userProfile);
            info.CreateInDbDirect = registerInstanceIntoDB;
            info.CallBackConnection = callBackConnection;
            if (tablesUsage != null)
                info.TablesUsage.Add(tablesUsage);
            return RegisterEvent(info, connection, args, false);
        }

        /// <summary>
        /// As the form above, for the template with the given name.
        /// </summary>
        public Event RegisterEvent(string templateName, AlfaReference baseObject,
            AlfaReference cntxObject, AlfaReference connection, Dictionary<string, string> args,
            string content, DateTime startTime, int expectedExecutionTime, bool registerInstanceIntoDB,
            EventTriggerTypes triggerType = EventTriggerTypes.BRIRITOR, string userName = "",
            string userProfile = "", DatabaseTablesUsage tablesUsage = null,
            AlfaRestConnectionInfo callBackConnection = null)
        {
            EventRegisterInfo info = new EventRegisterInfo(templateName);
            FillInfo(info, baseObject, cntxObject, content, startTime, expectedExecutionTime, triggerType, userName, userProfile);
            info.CreateInDbDirect = registerInstanceIntoDB;
            info.CallBackConnection = callBackConnection;
            if (tablesUsage != null)
                info.TablesUsage.Add(tablesUsage);
            return RegisterEvent(info, connection, args, false);
        }

        private static void FillInfo(EventRegisterInfo info, AlfaReference baseObject, AlfaReference cntxObject,
            string content, DateTime startTime, int expectedExecutionTime, EventTriggerTypes triggerType,
            string userName, string userProfile)
        {
            info.BaseObject = baseObject ?? AlfaReference.Empty;
            info.CntxObject = cntxObject ?? AlfaReference.Empty;
            info.Content = content ?? "";
            info.StartTime = startTime;
            info.ExpectedExecutionTime = expectedExecutionTime;
            info.TriggerType = triggerType;
            info.EventUserName = userName ?? "";
            info.EventUserProfile = userProfile ?? "";
        }

        private Event RegisterEvent(EventRegisterInfo info, AlfaReference connection,
            Dictionary<string, string> args, bool useJobThread = false)
        {
            if (args != null)
            {
                foreach (var arg in args)
                    info.InternalArgs[arg.Key] = arg.Value;
            }
            return RegisterEvent(info, connection, useJobThread);
        }

        /// <summary>
        /// Queues a new pending event made from the template the info names. Throws when no such
        /// template exists.
        /// </summary>
        public Event RegisterEvent(EventRegisterInfo anInfo)
        {
            return RegisterEvent(anInfo, (AlfaReference)null, false);
        }

        private Event RegisterEvent(EventRegisterInfo anInfo, AlfaReference connection, bool useJobThread)
        {
            AEMF_EventTemplate template = anInfo.Template ?? EventTemplates.GetEventTemplate(anInfo.TemplateName);
            if (template == null)
                throw new AlfaCoreException(string.Format(Tr.Translate("Event template '{0}' not found."), anInfo.TemplateName));

            // An event of a template that executes immediately is not left to the event bus: it is
            // stored as executing, so that no server picks it up, and run below.
            anInfo.ExecuteImmediately = template.ExecuteImmediately;

            Event ev = new Event
            {
                Name = template.Name,
                Comment = template.Comment,
                EventType = template.EventType,
                NotificationType = template.NotificationType,
                State = anInfo.ExecuteImmediately ? EventStates.EXECUTING : EventStates.PENDING,
                TriggerType = anInfo.TriggerType,
                Connection = connection ?? AlfaReference.Empty,
                BaseObject = anInfo.BaseObject ?? AlfaReference.Empty,
                CntxObject = anInfo.CntxObject ?? AlfaReference.Empty,
                Args = string.IsNullOrEmpty(anInfo.Content) && template is AEMF_AdifExportEventTemplate adif
                    ? JsonUtils.SerializeObject(new RestAdifExportRequest { Scheme = adif.Scheme, ExportFileName = adif.FileName, FolderPath = adif.FolderPath }, false, false)
                    : anInfo.Content ?? "",
                ExpectedExecutionTime = anInfo.ExpectedExecutionTime,
                ReregisterMin = template.ReregisterMin,
                ExclusiveDbAccess = template.ExclusiveDbAccess,
                Priority = template.Priority,
                Sender = MS.Name ?? "",
                UserID = anInfo.EventUserName ?? "",
                UserInfo = anInfo.EventUserProfile ?? "",
                OriginatedUserRef = string.IsNullOrEmpty(anInfo.OriginatingUserRef) ? AlfaReference.Empty : new AlfaReference(anInfo.OriginatingUserRef)
            };
            if (anInfo.CallBackConnection != null)
                ev.ConnectionArgs = JsonUtils.SerializeObject(anInfo.CallBackConnection, false, false);
            if (!string.IsNullOrEmpty(template.AssemblyName) || anInfo.InternalArgs.Count > 0)
            {
                ev.SystemArgs = new Event.SystemInfo
                {
                    AssemblyName = template.AssemblyName,
                    AssemblyClass = template.AssemblyClass
                };
                ev.SystemArgs.AddMethods(template.Methods);
                ev.SystemArgs.AddArguments(anInfo.InternalArgs);
            }

            DatabaseTablesUsage tablesUsage = new DatabaseTablesUsage();
            tablesUsage.Add(template.TablesUsage);
            tablesUsage.Add(anInfo.TablesUsage);

            DateTime startTime = anInfo.StartTime;
            if (anInfo.StartDelay > 0)
                startTime = (startTime == default ? DateTime.Now : startTime).AddSeconds(anInfo.StartDelay);

            MS.StartInMemoryTransaction(true);
            bool bCommit = false;
            try
            {
                AlfaInstance inst = anInfo.CreateInDbDirect
                    ? MS.Context.CreateInstanceDirect(EventCommon.EVCLASS_NAME)
                    : MS.Context.CreateInstance(EventCommon.EVCLASS_NAME);
                ev.PutIntoInstance(MS, inst);
                inst.PutValue(EventCommon.EVPROP_OCCURTIME, DateTime.Now);
                if (startTime != default)
                    inst.PutValue(EventCommon.EVPROP_STARTTIME, startTime);
                if (anInfo.ExecuteImmediately)
                {
                    inst.PutValue(EventCommon.EVPROP_EXECTIME, DateTime.Now);
                    inst.PutValue(EventCommon.EVPROP_EXECUTING_SERVER, GetServerID());
                }
                WriteTablesUsage(ev.Reference, tablesUsage);
                bCommit = true;
            }
            finally
            {
                MS.EndInMemoryTransaction(bCommit, false);
            }

            if (anInfo.ExecuteImmediately)
            {
                if (useJobThread)
                    System.Threading.Tasks.Task.Run(() => ExecuteEvent(ev));
                else
                    ExecuteEvent(ev);
            }
            return ev;
        }

        /// <summary>
        /// One ALFA_EVENT_TABLE row per named table. The usage mode is stored as 1 for reading and
        /// 2 for writing: the pending-events query holds back an event while an executing event
        /// writes (mode 2) one of its tables.
        /// </summary>
        private void WriteTablesUsage(AlfaReference evRef, DatabaseTablesUsage tablesUsage)
        {
            if (tablesUsage == null || tablesUsage.IsEmpty || !MS.Classes.Contains(EventCommon.TABCLASS_NAME))
                return;
            foreach (DatabaseTableUsageEntry entry in tablesUsage.WriteOrReadEntries)
            {
                AlfaInstance tabInst = MS.Context.CreateInstance(EventCommon.TABCLASS_NAME);
                tabInst.PutValue(EventCommon.TABPROP_EVENT, evRef);
                tabInst.PutValue(EventCommon.TABPROP_NAME, entry.TableName);
                tabInst.PutValue(EventCommon.TABPROP_USAGE, entry.UsageMode == DatabaseTableUsageEntry.TableUsageMode.Write ? 2 : 1);
                tabInst.PutValue(EventCommon.TABPROP_INDEXREBUILD, entry.RebuildIndicesAfterUsage);
            }
        }

        //****************************************************
        // Execution and solving
        //****************************************************

        /// <summary>
        /// Column set when the solver has dealt with a failed event; such events are not offered
        /// to it again.
        /// </summary>
        public const string EVPROP_SOLVED = "SOLVED";

        /// <summary>
        /// The id of the server this model source runs in; events it executes are stamped with it.
        /// </summary>
        private string GetServerID()
        {
            return MS.Alias?.GetAlfaServerUniqueID() ?? "";
        }

        private bool EventClassHasProperty(string aPropName)
        {
            AlfaClass c = MS.FindClassByName(EventCommon.EVCLASS_NAME);
            return c != null && c.HasProperty(aPropName);
        }

        /// <summary>
        /// Changes the stored event in a transaction of its own.
        /// </summary>
        private void UpdateEventRow(AlfaReference aRef, Action<AlfaInstance> update)
        {
            MS.StartInMemoryTransaction(true);
            bool bCommit = false;
            try
            {
                AlfaInstance inst = MS.GetInstanceForUpdate(aRef);
                update(inst);
                bCommit = true;
            }
            finally
            {
                MS.EndInMemoryTransaction(bCommit, false);
            }
        }

        /// <summary>
        /// A handler failed when its state says so, or when it has no state but a message (as the
        /// executor returns for a handler method that cannot be found).
        /// </summary>
        private static bool HasFailed(ErrorState es)
        {
            if (es == null)
                return false;
            if (es.Error == AppError.None)
                return !string.IsNullOrEmpty(es.Message);
            return es.Error != AppError.Ok && es.Error != AppError.Warning;
        }

        /// <summary>
        /// Runs the event's OnBegin, OnExecute (for an ADIF import or export event: its run) and
        /// OnEnd handlers in turn, stopping at the first that fails. A failure leaves the event in
        /// EXECUTION_ERROR with the handler's message. Otherwise an event whose template finishes
        /// after the callback (or externally) stays EXECUTING until that finishes it; any other
        /// one is FINISHED. A finished event whose template asks for reregistration is queued
        /// again.
        /// </summary>
        public void ExecuteEvent(Event ev)
        {
            if (ev == null)
                return;
            if (string.IsNullOrEmpty(ev.ExecutingServer))
                ev.ExecutingServer = GetServerID();

            ev.State = EventStates.EXECUTING;
            UpdateEventRow(ev.Reference, inst =>
            {
                inst.PutValue(EventCommon.EVPROP_STATE, EventStates.EXECUTING.ToString());
                inst.PutValue(EventCommon.EVPROP_EXECTIME, DateTime.Now);
                inst.PutValue(EventCommon.EVPROP_EXECUTING_SERVER, ev.ExecutingServer ?? "");
            });

            ErrorState es;
            try
            {
                es = EventCodeExecutor.RunOnBeginMethod(this, ev);
                if (!HasFailed(es))
                    es = ev.EventType == EventTypes.Briritor_StartAdifImport || ev.EventType == EventTypes.Briritor_StartAdifExport ? RunAdifEvent(ev) : EventCodeExecutor.RunOnExecuteMethod(this, ev);
                if (!HasFailed(es))
                    es = EventCodeExecutor.RunOnEndMethod(this, ev);
            }
            catch (Exception ex)
            {
                es = new ErrorState(ex, AppError.Error);
            }

            if (HasFailed(es))
            {
                LogHelper.WriteError(LogSubjects.Event, "AEMF.ExecuteEvent " + ev.Reference + ": " + es.Message);
                ev.State = EventStates.EXECUTION_ERROR;
                UpdateEventRow(ev.Reference, inst =>
                {
                    inst.PutValue(EventCommon.EVPROP_STATE, EventStates.EXECUTION_ERROR.ToString());
                    inst.PutValue(EventCommon.EVPROP_MESSAGE, es.Message ?? "");
                    inst.PutValue(EventCommon.EVPROP_COMPLETIONTIME, DateTime.Now);
                });
                return;
            }

            AEMF_EventTemplate template = EventTemplates.GetEventTemplate(ev.Name);
            if (template != null && template.FinishingMode != AEMF_EventTemplate.FinishingModes.FinishAfterDispatch)
                return; // the callback (or whoever runs it outside) finishes the event

            ev.State = EventStates.FINISHED;
            UpdateEventRow(ev.Reference, inst =>
            {
                inst.PutValue(EventCommon.EVPROP_STATE, EventStates.FINISHED.ToString());
                if (!string.IsNullOrEmpty(es?.Message))
                    inst.PutValue(EventCommon.EVPROP_MESSAGE, es.Message);
                inst.PutValue(EventCommon.EVPROP_COMPLETIONTIME, DateTime.Now);
            });

            if (ev.ReregisterMin > 0)
                ReregisterEvent(ev, null, "");
        }

        /// <summary>
        /// The run of an ADIF import or export event: the scheme the event is named after, with the
        /// user arguments queued with it, run as ADIF_SchemeManager runs it without the event bus;
        /// an export writes the file its Args name (Event.GetResultInfo reads them), and its
        /// session names the event (where 003 looks the file up).
        /// </summary>
        private ErrorState RunAdifEvent(Event ev)
        {
            ADIF_Arguments args = new ADIF_Arguments { Scheme = ev.Name, EventCallbackID = ev.Reference.ToString() };
            if (ev.SystemArgs != null)
                args.SetUserArgs(ev.SystemArgs.Args);
            if (ev.EventType == EventTypes.Briritor_StartAdifExport)
            {
                RestAdifExportRequest request = JsonUtils.DeserializeObject<RestAdifExportRequest>(ev.Args, false);
                args.IDocFile = request?.ExportFileName ?? "";
                args.IDocFolder = request?.FolderPath ?? "";
                ADIF_Export export = new ADIF_Export { Arguments = args };
                export.SetContext(MS.Context);
                export.DoExport(new RemoteProcedureCall("AlfaCore", "AlfaCore.ADIF_Export", "DoExport", args.GetXml(), true, "Event", ev.OriginatedUserRef));
                return new ErrorState();
            }
            RemoteProcedureCall rpc = new RemoteProcedureCall("AlfaCore", "AlfaCore.ADIF_Import", "DoImport", args.GetXml(), true, "Event", ev.OriginatedUserRef);
            ADIF_Import import = new ADIF_Import { Arguments = args };
            import.SetContext(MS.Context);
            import.DoImport(rpc);
            return new ErrorState();
        }

        /// <summary>
        /// Runs the OnSolveTermination handler of a forcefully terminated event. While it runs the
        /// event is SOLVING_FORCEFULLY_TERMINATED; afterwards it is back in
        /// EXECUTION_FORCEFULLY_TERMINATED, marked solved, with the handler's message.
        /// </summary>
        public void SolveTerminatedEvent(Event ev)
        {
            if (ev == null)
                return;
            SolveEvent(ev, EventStates.SOLVING_FORCEFULLY_TERMINATED, EventStates.EXECUTION_FORCEFULLY_TERMINATED,
                () => EventCodeExecutor.RunOnSolveTermination(this, ev));
        }

        /// <summary>
        /// Runs the OnSolveError handler of a failed event: an execution error is solved in
        /// SOLVING_EXECUTION_ERROR and goes back to EXECUTION_ERROR, any other error in
        /// SOLVING_ERROR and back to ERROR.
        /// </summary>
        public void SolveErrorEvent(Event ev)
        {
            if (ev == null)
                return;
            bool bExecutionError = ev.State == EventStates.EXECUTION_ERROR || ev.State == EventStates.SOLVING_EXECUTION_ERROR;
            SolveEvent(ev,
                bExecutionError ? EventStates.SOLVING_EXECUTION_ERROR : EventStates.SOLVING_ERROR,
                bExecutionError ? EventStates.EXECUTION_ERROR : EventStates.ERROR,
                () => EventCodeExecutor.RunOnSolveError(this, ev));
        }

        private void SolveEvent(Event ev, EventStates solvingState, EventStates failedState, Func<ErrorState> solve)
        {
            if (string.IsNullOrEmpty(ev.ExecutingServer))
                ev.ExecutingServer = GetServerID();
            ev.State = solvingState;
            UpdateEventRow(ev.Reference, inst =>
            {
                inst.PutValue(EventCommon.EVPROP_STATE, solvingState.ToString());
                inst.PutValue(EventCommon.EVPROP_EXECUTING_SERVER, ev.ExecutingServer ?? "");
            });

            ErrorState es;
            try
            {
                es = solve();
            }
            catch (Exception ex)
            {
                es = new ErrorState(ex, AppError.Error);
            }

            ev.State = failedState;
            UpdateSolvedState(ev, es?.Message ?? "", !HasFailed(es));
        }

        /// <summary>
        /// Ends an event whose task reported back (the REST event callback): its state, callback
        /// state and messages as the status says, and its completion time.
        /// </summary>
        public void FinishEvent(Event ev, EventExecStatus status)
        {
            if (ev == null || status == null)
                return;
            ev.State = status.State;
            UpdateEventRow(ev.Reference, inst =>
            {
                inst.PutValue(EventCommon.EVPROP_STATE, status.State.ToString());
                inst.PutValue(EventCommon.EVPROP_CALLBACKSTATE, status.CallbackState.ToString());
                inst.PutValue(EventCommon.EVPROP_CALLBACKMESSAGE, status.CallbackMessage ?? "");
                if (!string.IsNullOrEmpty(status.Message))
                    inst.PutValue(EventCommon.EVPROP_MESSAGE, status.Message);
                inst.PutValue(EventCommon.EVPROP_COMPLETIONTIME, DateTime.Now);
            });
        }

        /// <summary>
        /// Writes the event's state after solving and marks it as dealt with, so that it is not
        /// offered to the solver again. A non-empty message replaces the stored one; a solved event
        /// gets its completion time.
        /// </summary>
        public void UpdateSolvedState(Event ev, string message, bool bSolved)
        {
            if (ev == null)
                return;
            bool bHasSolved = EventClassHasProperty(EVPROP_SOLVED);
            UpdateEventRow(ev.Reference, inst =>
            {
                inst.PutValue(EventCommon.EVPROP_STATE, ev.State.ToString());
                if (!string.IsNullOrEmpty(message))
                    inst.PutValue(EventCommon.EVPROP_MESSAGE, message);
                if (bHasSolved)
                    inst.PutValue(EVPROP_SOLVED, true);
                if (bSolved)
                    inst.PutValue(EventCommon.EVPROP_COMPLETIONTIME, DateTime.Now);
            });
        }

        /// <summary>
        /// Events this server was executing when it went down (or is going down) can no longer
        /// finish: they are set to EXECUTION_FORCEFULLY_TERMINATED with the termination message.
        /// </summary>
        public void CheckTerminatedEvents()
        {
            string serverID = GetServerID();
            AlfaDataSet ds = ReadEventRows(StateCondition(new[] { EventStates.EXECUTING }));
            bool bHasServer = ds.Columns.Contains(EventCommon.EVPROP_EXECUTING_SERVER);
            for (int i = 0; i < ds.Count; i++)
            {
                if (bHasServer && !string.Equals(ds.GetString(i, EventCommon.EVPROP_EXECUTING_SERVER).Trim(), serverID, StringComparison.OrdinalIgnoreCase))
                    continue;
                AlfaReference aRef = ds[i].Reference;
                LogHelper.WriteDebug(LogSubjects.Event, "EventBus.TerminatedEvent " + aRef);
                UpdateEventRow(aRef, inst =>
                {
                    inst.PutValue(EventCommon.EVPROP_STATE, EventStates.EXECUTION_FORCEFULLY_TERMINATED.ToString());
                    inst.PutValue(EventCommon.EVPROP_MESSAGE, EventCommon.EVMSG_EVENT_TERMINATED);
                    inst.PutValue(EventCommon.EVPROP_COMPLETIONTIME, DateTime.Now);
                });
            }
        }

        /// <summary>
        /// Executing events that have run longer than their expected execution time (in minutes,
        /// counted from the start of their execution) are canceled.
        /// </summary>
        public void CheckUpdateExpectedExecutionTime()
        {
            if (!EventClassHasProperty(EventCommon.EVPROP_EXPECTED_EXECUTIONTIME))
                return;
            AlfaDataSet ds = ReadEventRows(StateCondition(new[] { EventStates.EXECUTING }));
            bool bHasExecTime = ds.Columns.Contains(EventCommon.EVPROP_EXECTIME);
            DateTime now = DateTime.Now;
            for (int i = 0; i < ds.Count; i++)
            {
                int expectedMinutes = ds.GetInt(i, EventCommon.EVPROP_EXPECTED_EXECUTIONTIME);
                if (expectedMinutes <= 0)
                    continue;
                DateTime started = bHasExecTime ? ds.GetDate(i, EventCommon.EVPROP_EXECTIME) : DateTime.MinValue;
                if (started == DateTime.MinValue)
                    started = ds.GetDate(i, EventCommon.EVPROP_OCCURTIME);
                if (started == DateTime.MinValue || started.AddMinutes(expectedMinutes) > now)
                    continue;
                string message = string.Format(Tr.Translate("The event has exceeded its expected execution time of {0} minutes."), expectedMinutes);
                UpdateEventRow(ds[i].Reference, inst =>
                {
                    inst.PutValue(EventCommon.EVPROP_STATE, EventStates.CANCELED.ToString());
                    inst.PutValue(EventCommon.EVPROP_MESSAGE, message);
                    inst.PutValue(EventCommon.EVPROP_COMPLETIONTIME, now);
                });
            }
        }

        /// <summary>
        /// Start-up work of the event listener: the task execution service registers (or
        /// reregisters) its cleaner of offline execution results.
        /// </summary>
        public void OnStartEventListener()
        {
            PrideRen.OfflineExecutionStateManager.OnStartTaskExecutionService(this);
        }

        /// <summary>
        /// Queues the stored event again: pending, starting after its reregistration interval
        /// (in minutes; at once when there is none), with new arguments when args is not null and
        /// the given message.
        /// </summary>
        public void ReregisterEvent(Event ev, string args = null, string message = null)
        {
            if (ev == null || AlfaReference.IsNullOrEmpty(ev.Reference))
                return;
            if (args != null)
                ev.Args = args;
            ev.State = EventStates.PENDING;
            DateTime startTime = ev.ReregisterMin > 0 ? DateTime.Now.AddMinutes(ev.ReregisterMin) : DateTime.Now;
            bool bHasSolved = EventClassHasProperty(EVPROP_SOLVED);
            UpdateEventRow(ev.Reference, inst =>
            {
                inst.PutValue(EventCommon.EVPROP_STATE, EventStates.PENDING.ToString());
                inst.PutValue(EventCommon.EVPROP_STARTTIME, startTime);
                inst.PutValue(EventCommon.EVPROP_MESSAGE, message ?? "");
                inst.PutValue(EventCommon.EVPROP_EXECUTING_SERVER, "");
                if (args != null)
                    inst.PutValue(EventCommon.EVPROP_ARGS, string.IsNullOrEmpty(args) ? ""
                        : QuanoLix.Cryptography.AlfaSymmetricCryptographyManager.EncryptDataToString(args, "", false));
                if (bHasSolved)
                    inst.PutValue(EVPROP_SOLVED, false);
            });
        }

        /// <summary>
        /// Reports the end of an ADIF run started by an event of another server: posts the event id,
        /// whether the run failed and its log to that server's event callback.
        /// </summary>
        public void SendEventCallback(string eventCallbackID, string restService, string restUserName,
            string restPassword, bool bHasErrors, string sessionLog)
        {
            AlfaRestConnectionInfo conn = new AlfaRestConnectionInfo
            {
                Service = restService,
                UserName = restUserName ?? "",
                UserPassword = restPassword ?? "",
                Name = "Event Callback",
                IsActive = true
            };
            RestEventCallbackRequest req = new RestEventCallbackRequest
            {
                EventID = eventCallbackID ?? "",
                Error = bHasErrors,
                Message = sessionLog ?? ""
            };
            new AlfaRestClient(MS).CallEventCallback(conn, req, false);
        }

        /// <summary>
        /// The IDoc document an ADIF run of the event produced: the file recorded in the ADIF
        /// session the event started. An empty reference when there is none.
        /// </summary>
        public AlfaReference GetEventIDocAttachment(AlfaReference eventRef)
        {
            if (AlfaReference.IsNullOrEmpty(eventRef) || !MS.Classes.Contains(ADIF_Process.SESSION_CLASS))
                return AlfaReference.Empty;

            AlfaSql s = new AlfaSql(ADIF_Process.SESSION_CLASS,
                ADIF_Process.SESSION_CLASS_PROPNAME_IDOC_FOLDER + "," + ADIF_Process.SESSION_CLASS_PROPNAME_IDOC_FILE, "START_TIME");
            s.Where = "EVENT = '" + AlfaSql.GetSqlString(eventRef.ToRefString()) + "'";
            AlfaDataSet ds = MS.GetDataSet(s);
            for (int i = ds.Count - 1; i >= 0; i--)
            {
                string folder = ds.GetString(i, ADIF_Process.SESSION_CLASS_PROPNAME_IDOC_FOLDER);
                string file = ds.GetString(i, ADIF_Process.SESSION_CLASS_PROPNAME_IDOC_FILE);
                if (string.IsNullOrWhiteSpace(folder) || string.IsNullOrWhiteSpace(file))
                    continue;
                if (!folder.EndsWith("\\"))
                    folder += "\\";
                DocNodeInfo doc = MS.DocManager.FindDocumentByPath(folder + file);
                if (doc != null)
                    return doc.Reference;
            }
            return AlfaReference.Empty;
        }
    }
}
