using System;
using System.Threading;
using QuanoLix;

namespace AlfaCore.Events
{
    /// <summary>
    /// The event bus of a model source: holds the event templates of the meta-model (stored in
    /// ALFA_EVENT_TEMPLATE) and reads, registers and updates the events queued in ALFA_EVENT_BUS.
    /// </summary>
    public class EventManager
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
            return ReadEvents(StateCondition(states));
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
            System.Collections.Generic.Dictionary<string, string> args = null)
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
            System.Collections.Generic.Dictionary<string, string> args = null)
        {
            EventRegisterInfo info = new EventRegisterInfo(templateName)
            {
                BaseObject = baseObject ?? AlfaReference.Empty,
                CntxObject = cntxObject ?? AlfaReference.Empty
            };
            return RegisterEvent(info, connection, args);
        }

        private Event RegisterEvent(EventRegisterInfo info, AlfaReference connection,
            System.Collections.Generic.Dictionary<string, string> args)
        {
            if (args != null)
            {
                foreach (var arg in args)
                    info.InternalArgs[arg.Key] = arg.Value;
            }
            return RegisterEvent(info, connection);
        }

        /// <summary>
        /// Queues a new pending event made from the template the info names. Throws when no such
        /// template exists.
        /// </summary>
        public Event RegisterEvent(EventRegisterInfo anInfo)
        {
            return RegisterEvent(anInfo, (AlfaReference)null);
        }

        private Event RegisterEvent(EventRegisterInfo anInfo, AlfaReference connection)
        {
            AEMF_EventTemplate template = anInfo.Template ?? EventTemplates.GetEventTemplate(anInfo.TemplateName);
            if (template == null)
                throw new AlfaCoreException(string.Format(Tr.Translate("Event template '{0}' not found."), anInfo.TemplateName));

            Event ev = new Event
            {
                Name = template.Name,
                Comment = template.Comment,
                EventType = template.EventType,
                NotificationType = template.NotificationType,
                State = EventStates.PENDING,
                TriggerType = anInfo.TriggerType,
                Connection = connection ?? AlfaReference.Empty,
                BaseObject = anInfo.BaseObject ?? AlfaReference.Empty,
                CntxObject = anInfo.CntxObject ?? AlfaReference.Empty,
                Args = anInfo.Content ?? "",
                ExpectedExecutionTime = anInfo.ExpectedExecutionTime,
                ReregisterMin = template.ReregisterMin,
                ExclusiveDbAccess = template.ExclusiveDbAccess,
                Sender = MS.Name ?? "",
                UserID = anInfo.EventUserName ?? "",
                UserInfo = anInfo.EventUserProfile ?? "",
                OriginatedUserRef = string.IsNullOrEmpty(anInfo.OriginatingUserRef) ? AlfaReference.Empty : new AlfaReference(anInfo.OriginatingUserRef)
            };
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

            MS.StartInMemoryTransaction(true);
            bool bCommit = false;
            try
            {
                AlfaInstance inst = MS.Context.CreateInstance(EventCommon.EVCLASS_NAME);
                ev.PutIntoInstance(MS, inst);
                bCommit = true;
            }
            finally
            {
                MS.EndInMemoryTransaction(bCommit, false);
            }
            return ev;
        }
    }
}
