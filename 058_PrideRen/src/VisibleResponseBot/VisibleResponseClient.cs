/*
 * Tracks visible-response events for the current user and keeps them in Hashtables keyed by event
 * reference string, each mapped to its event-bus reference string. Create builds a one-control
 * runtime view and links the client to its control; Init must run before polling, since it creates
 * the bot manager and decides PollingEnabled. CheckForNewEvents reads rows flagged ISNEW = "1" and
 * adds only unseen keys to EventsHash, while ChechForTodaysEvents rebuilds TodaysEventsHash from
 * all rows and can reuse the raw data set that CheckForNewEvents hands out. Both apply one filter:
 * in View mode outside debug mode, events whose template is read-only or hidden are dropped, as
 * are events without a MESSAGE.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.Text;

using QuanoLix;
using AlfaCore;
using AlfaCore.Events;


namespace PrideRen.VisibleResponseBot
{
    public class VisibleResponseClient : AlfaPresentationObject
    {
        /// <summary>
        /// The control id and the action button name share one value, and the constructor assigns
        /// it as this object's Id.
        /// </summary>
        public const string CtrlId = "_vr_bot_popup";
        public const string ActionButtonName = "_vr_bot_popup";

        protected AlfaWebAppMode webMode = AlfaWebAppMode.Edit;
        protected VisibleResponseBotManager bot = null;

        /// <summary>
        /// CheckForNewEvents replaces the objects and results tables with empty ones on every call,
        /// while eventsHash persists and grows until ResetBusHash clears it.
        /// </summary>
        protected Hashtable eventsHash = new Hashtable();
        protected Hashtable eventObjectsHash = new Hashtable();
        protected Hashtable eventResultsHash = new Hashtable();

        /// <summary>
        /// ChechForTodaysEvents replaces all three of these tables on every call, so they hold only
        /// the latest read.
        /// </summary>
        protected Hashtable todaysEventsHash = new Hashtable();
        protected Hashtable todaysEventObjectsHash = new Hashtable();
        protected Hashtable todaysEventResultsHash = new Hashtable();

        protected bool debugMode = false;
        private bool todayEventsChecked = false;

        /// <summary>
        /// Init sets this before anything can fail, so a failed Init is not retried; IsInitialized
        /// reports instead whether the bot manager exists.
        /// </summary>
        protected bool bHasBeenInitialized = false;

        /// <summary>
        /// The 5000 default survives only if Init fails before GetPollingInterval returns;
        /// otherwise Init overwrites it, possibly with 0.
        /// </summary>
        private int pollingInterval = 5000;
        bool bPollingEnabled = false;

        private bool bEventsButtonShown = false;
        private bool bEventsShown = false;
        private bool bTodaysEventsButtonShown = false;

        public VisibleResponseClient(AlfaView aView, AlfaControl aControl, AlfaWebAppMode mode, bool debugMode) : base(aView, aControl)
        {
            this.Id = CtrlId;
            this.webMode = mode;
            this.debugMode = debugMode;
        }

        public VisibleResponseBotManager Bot { get { return this.bot; } }

        public Hashtable EventsHash { get { return eventsHash; } set { eventsHash = value; } }
        public Hashtable EventObjectsHash { get { return eventObjectsHash; } set { eventObjectsHash = value; } }
        public Hashtable EventResultsHash { get { return eventResultsHash; } set { eventResultsHash = value; } }
        public Hashtable TodaysEventsHash { get { return todaysEventsHash; } set { todaysEventsHash = value; } }
        public Hashtable TodaysEventObjectsHash { get { return todaysEventObjectsHash; } set { todaysEventObjectsHash = value; } }
        public Hashtable TodaysEventResultsHash { get { return todaysEventResultsHash; } set { todaysEventResultsHash = value; } }

        public bool IsInitialized { get { return bot != null; } }

        public bool TodayEventsChecked { get { return todayEventsChecked; } }

        public int PollingInterval { get { return pollingInterval; } }
        public bool PollingEnabled { get { return bPollingEnabled; } }

        public bool EventsButtonShown
        {
            set { bEventsButtonShown = value; }
            get { return bEventsButtonShown; }
        }

        public bool TodaysEventsButtonShown
        {
            set { bTodaysEventsButtonShown = value; }
            get { return bTodaysEventsButtonShown; }
        }

        public bool EventsShown
        {
            set { bEventsShown = value; }
            get { return bEventsShown; }
        }

        /// <summary>
        /// After clearing, every event returned by the next CheckForNewEvents counts as new again.
        /// </summary>
        public void ResetBusHash()
        {
            eventsHash.Clear();
        }

        public bool HasEvents()
        {
            return eventsHash.Count > 0;
        }

        public bool HasTodayEvents()
        {
            return todaysEventsHash.Count > 0;
        }

        public virtual bool CheckForNewEvents(out AlfaDataSet dsEvData )
        {
            // Only eventsHash keeps entries between calls, which is what makes the count
            // comparison at the end meaningful.
            eventObjectsHash = new Hashtable();
            eventResultsHash = new Hashtable();

            int oldCount = eventsHash.Count;
            // dsEvData receives the raw row set, or null when the read failed; dsNewEvents is
            // never null and holds only ISNEW rows with a non-empty REFSTR.
            AlfaDataSet dsNewEvents = ReadVisibleResponseEvents(out dsEvData);

            if (dsNewEvents.Count > 0)
            {
                int iRefstrColIndex = dsNewEvents.GetColIndex("REFSTR");
                // Dereferenced without a check, so the model must define TORLAFEN_EVENT_BUS;
                // otherwise this method throws.
                AlfaClass eventBusClass = ms.FindClassByName("ALFA_EVENT_BUS");
                List<AlfaReference> eventsToDelete = new List<AlfaReference>();
                for (int i = 0; i < dsNewEvents.Count; i++)
                {
                    // Sets built by ReadVisibleResponseEventsFromDataSet always define REFSTR and
                    // copy the same reference into the row's Reference, so both branches yield the
                    // same value.
                    AlfaReference eventBusRef = (iRefstrColIndex >= 0) ? dsNewEvents[i].GetReference(iRefstrColIndex) : dsNewEvents[i].Reference;
                    // Rows with an empty reference skip all filtering and stay in the set.
                    if (!AlfaReference.IsNullOrEmpty(eventBusRef))
                    {
                        string eventName;
                        // Rows of other classes are skipped, not deleted, so they still reach
                        // eventsHash below; only event-bus rows have their NAME and MESSAGE
                        // inspected.
                        if (eventBusClass.Id == eventBusRef.ClassId)
                        {
                            eventName = ms.Context.GetStrValue(eventBusRef, "NAME");
                        }
                        else
                        {
                            continue;
                        }

                        // Templates are matched by NAME; with no matching template, or in debug
                        // mode, only the MESSAGE test below can drop the row.
                        AEMF_EventTemplate template = ms.EventManager.EventTemplates.Find(t => t.Name == eventName);
                        if (template != null && !debugMode)
                        {
                            if (webMode == AlfaWebAppMode.View)
                            {
                                // In View mode, read-only or hidden templates are suppressed; in
                                // Edit mode they pass.
                                if (template.Accessibility == AlfaAccessibility.Read || template.Visibility == Visibility.Hidden)
                                {
                                    eventsToDelete.Add(eventBusRef);
                                    continue;
                                }
                            }
                        }
                        // An event-bus row with an empty or missing MESSAGE is dropped in every
                        // mode.
                        if (string.IsNullOrEmpty(ms.Context.GetStrValue(eventBusRef, "MESSAGE")))
                        {
                            eventsToDelete.Add(eventBusRef);
                            continue;
                        }
                    }
                }

                // Removal waits until the scan ends, so the indexes stay valid while rows are
                // examined.
                for (int i = 0; i < eventsToDelete.Count; i++)
                {
                    dsNewEvents.RemoveRow(eventsToDelete[i]);
                }
                if (dsNewEvents.Count > 0)
                {
                    for (int i = 0; i < dsNewEvents.Count; i++)
                    {
                        AlfaDataSetRow dataSetRow = dsNewEvents[i];
                        string evRefStr = ((iRefstrColIndex >= 0) ? dataSetRow.GetReference(iRefstrColIndex) : dataSetRow.Reference).ToString();
                        // EVENT_BUS_REFSTR exists in every set built here; otherwise a reference
                        // string starting with the event-bus class id and a dash is taken as its
                        // own bus reference, and anything else gets the empty reference string.
                        int iEventBusRefstrColIndex = dsNewEvents.GetColIndex("EVENT_BUS_REFSTR");
                        string evBusRefStr = AlfaReference.Empty.ToString();
                        if (iEventBusRefstrColIndex >= 0)
                        {
                            evBusRefStr = dataSetRow.GetReference(iEventBusRefstrColIndex).ToString();
                        }
                        else
                        {
                            if (evRefStr.StartsWith(eventBusClass.Id.ToString() + "-"))
                            {
                                evBusRefStr = evRefStr;
                            }
                        }
                        // Existing keys keep their first value, so a repeated event neither
                        // overwrites nor counts as new.
                        if (!eventsHash.Contains(evRefStr))
                        {
                            this.eventsHash[evRefStr] = evBusRefStr;
                        }
                    }
                }
            }

            // True only if keys were added. Example: with 3 stored keys, a read of 2 rows of which
            // 1 is already stored brings the count to 4 > 3, so true; if both were stored, false.
            return (this.eventsHash.Count > oldCount);
        }

        private AlfaDataSet ReadVisibleResponseEvents(out AlfaDataSet dsResult, bool bOnlyNewEvents = true)
        {
            // On a read failure the error is logged and dsResult stays null; converting null
            // yields an empty two-column set, so callers get zero rows rather than an exception.
            dsResult = null;
            try
            {
                dsResult = ms.DB.RunSP_ReadVisibleResponseEvents(ms.User.Reference);
            }
            catch (Exception e)
            {
                QuanoLix.LogHelper.WriteError(QuanoLix.LogSubjects.None, "ReadVisibleResponseEvents " + e.Message, e);
            }


            return ReadVisibleResponseEventsFromDataSet(dsResult, bOnlyNewEvents);
        }
        private AlfaDataSet ReadVisibleResponseEventsFromDataSet(AlfaDataSet dsInput, bool bOnlyNewEvents = true)
        {
            // The output always has REFSTR and EVENT_BUS_REFSTR columns, even when the input is
            // null or every row is skipped.
            AlfaDataSet dsResult = new AlfaDataSet();
            dsResult.AddColumn("REFSTR", QuanoLix.AlfaValueType.Reference);
            dsResult.AddColumn("EVENT_BUS_REFSTR", QuanoLix.AlfaValueType.Reference);

            try
            {
                if (dsInput != null)
                {
                    for (int i = 0; i < dsInput.Count; i++)
                    {
                        // Only the exact string "1" in ISNEW counts as new; with bOnlyNewEvents
                        // false the flag is ignored.
                        string resultStr = dsInput.GetString(i, "ISNEW");

                        if (bOnlyNewEvents && resultStr != "1")
                        {
                            continue;
                        }

                        // A failure on one row is logged without the exception object and the loop
                        // moves on to the next row.
                        try
                        {
                            AlfaReference evtRef = dsInput.GetReference(i, "REFSTR");
                            if (AlfaReference.IsNullOrEmpty(evtRef))
                            {
                                continue;
                            }
                            dsResult.AddEmptyRow();
                            // The row's Reference mirrors REFSTR, so callers that fall back to
                            // Reference read the same value.
                            dsResult[dsResult.Count - 1].Reference = evtRef;
                            dsResult.PutValue(dsResult.Count - 1, "REFSTR", evtRef);
                            // The input's EVT_REFSTR becomes EVENT_BUS_REFSTR; when it is empty,
                            // that cell stays as AddEmptyRow created it.
                            AlfaReference evtBusRef = dsInput.GetReference(i, "EVT_REFSTR");
                            if (!AlfaReference.IsNullOrEmpty(evtBusRef))
                            {
                                dsResult.PutValue(dsResult.Count - 1, "EVENT_BUS_REFSTR", new AlfaReference(evtBusRef));
                            }
                        }
                        catch(Exception e)
                        {
                            QuanoLix.LogHelper.WriteError(QuanoLix.LogSubjects.None, "ReadVisibleResponseEventsFromDataSet " + e.Message);
                        }
                    }
                }
            }
            catch(Exception e)
            {
                QuanoLix.LogHelper.WriteError(QuanoLix.LogSubjects.None, "ReadVisibleResponseEventsFromDataSet " + e.Message);
            }
            return dsResult;
        }

        /// <summary>
        /// Passing bReuseData with the dsEvData from CheckForNewEvents avoids a second database
        /// read; bReuseData true with a null dsEvData gives an empty set and false.
        /// </summary>
        public virtual bool ChechForTodaysEvents(AlfaDataSet dsEvData = null, bool bReuseData = false)
        {
            bool bEventsExist = false;

            todaysEventsHash = new Hashtable();
            todaysEventObjectsHash = new Hashtable();
            todaysEventResultsHash = new Hashtable();
            // Marked before any work, so TodayEventsChecked is true even after the early return or
            // a logged failure.
            this.todayEventsChecked = true;

            if(this.ModelSource.Classes.Count == 0)
            {
                return bEventsExist;
            }

            try
            {
                AlfaDataSet dsTodayEvents = null;
                if (!bReuseData)
                {
                    // All rows are read, not only ISNEW ones, because bOnlyNewEvents is false.
                    dsTodayEvents = ReadVisibleResponseEvents(out dsEvData, false);
                }
                else
                {
                    dsTodayEvents = ReadVisibleResponseEventsFromDataSet(dsEvData, false);
                }

                if (dsTodayEvents.Count > 0)
                {
                    int iRefstrColIndex = dsTodayEvents.GetColIndex("REFSTR");
                    // If the model has no event-bus class, the first non-empty reference
                    // dereferences null and throws; the catch logs it and the method returns
                    // false.
                    AlfaClass eventBusClass = ms.FindClassByName("ALFA_EVENT_BUS");
                    List<AlfaReference> eventsToDelete = new List<AlfaReference>();

                    for (int i = 0; i < dsTodayEvents.Count; i++)
                    {
                        AlfaReference evtBusRef = (iRefstrColIndex >= 0) ? dsTodayEvents[i].GetReference(iRefstrColIndex) : dsTodayEvents[i].Reference;
                        if (!AlfaReference.IsNullOrEmpty(evtBusRef))
                        {
                            string eventName;
                            if (eventBusClass.Id == evtBusRef.ClassId)
                            {
                                eventName = ms.Context.GetStrValue(evtBusRef, "NAME");
                            }
                            else
                            {
                                continue;
                            }

                            AEMF_EventTemplate template = ms.EventManager.EventTemplates.Find(t => t.Name == eventName);
                            if (template != null && !debugMode)
                            {
                                if (webMode == AlfaWebAppMode.View)
                                {
                                    if (template.Accessibility == AlfaAccessibility.Read || template.Visibility == Visibility.Hidden)
                                    {
                                        eventsToDelete.Add(evtBusRef);
                                        continue;
                                    }
                                }
                            }
                            if (string.IsNullOrEmpty(ms.Context.GetStrValue(evtBusRef, "MESSAGE")))
                            {
                                eventsToDelete.Add(evtBusRef);
                                continue;
                            }
                        }
                    }

                    for (int i = 0; i < eventsToDelete.Count; i++)
                    {
                        dsTodayEvents.RemoveRow(eventsToDelete[i]);
                    }
                    if (dsTodayEvents.Count > 0)
                    {
                        // True once any row survives filtering, including rows of other classes
                        // that were skipped rather than removed.
                        bEventsExist = true;
                        for (int i = 0; i < dsTodayEvents.Count; i++)
                        {
                            AlfaDataSetRow dataSetRow = dsTodayEvents[i];
                            string evRefStr = ((iRefstrColIndex >= 0) ? dataSetRow.GetReference(iRefstrColIndex) : dataSetRow.Reference).ToString();
                            int iEventBusRefstrColIndex = dsTodayEvents.GetColIndex("EVENT_BUS_REFSTR");
                            string evBusRefStr = AlfaReference.Empty.ToString();
                            if(iEventBusRefstrColIndex >= 0)
                            {
                                evBusRefStr = dataSetRow.GetReference(iEventBusRefstrColIndex).ToString();
                            }
                            else
                            {
                                if (evRefStr.StartsWith(eventBusClass.Id.ToString() + "-"))
                                {
                                    evBusRefStr = evRefStr;
                                }
                            }
                            // Plain assignment: the table is new for this call, so a duplicate key
                            // keeps its last value.
                            this.todaysEventsHash[evRefStr] = evBusRefStr;
                        }
                    }
                }
            }
            catch(Exception e)
            {
                QuanoLix.LogHelper.WriteError(QuanoLix.LogSubjects.Exception, Tr.Translate("My Last User Events Feedback Error"), e);
            }

            return bEventsExist;
        }

        /// <summary>
        /// Builds a one-control view definition, a runtime view and a control with CtrlId, then
        /// links both ways: the client gets the view and control, and control.PresentationObject
        /// points back to the client. Init is not called here.
        /// </summary>
        public static VisibleResponseClient Create(AlfaModelSource ms, AlfaWebAppMode mode, bool debugMode)
        {
            AlfaViewDef viewDef = new AlfaViewDef();
            viewDef.Name = "VisibleResponseMechanismClient";
            AlfaControlDef aControlDef = new AlfaControlDef();
            aControlDef.Type = "Presentation";
            aControlDef.SubType = "VisibleResponseBot";
            viewDef.Controls.Add(aControlDef);
            AlfaView view = new AlfaView(ms, viewDef, "visibleResponseBotClientRuntimeView");
            AlfaControl control = new AlfaControl(view, aControlDef, CtrlId);
            view.Controls.Add(control);
            VisibleResponseClient client = new VisibleResponseClient(view, control, mode, debugMode);
            control.PresentationObject = client;
            return client;
        }

        public static int GetPollingInterval(AlfaModelSource ms)
        {
            int pollingInterval = 0;
            // The result is 0 (polling off) unless asynchronous publication is enabled; then
            // WebUIPollingInterval is returned as configured, including 0 or a negative value.
            SolutionOptions options = SolutionOptionsManager.GetOptions(ms.Context);
            if (options.AsynchronousPublication)
            {
                pollingInterval = options.WebUIPollingInterval;
            }
            return pollingInterval;
        }

        public static bool IsVisibleResponseBotEvent(PresentationEvent ev)
        {
            // Any non-empty event_feedback attribute marks the event; a null or empty value does
            // not.
            return !string.IsNullOrEmpty(ev.XmlAttributes["event_feedback"]);
        }

        public override void Init()
        {
            if (!bHasBeenInitialized)
            {
                this.bHasBeenInitialized = true;
                try
                {
                    bot = CreateVisibleResponseBotManager();
                    pollingInterval = GetPollingInterval(ms);
                    // Polling needs both a positive interval and the user's UseWebUIPolling
                    // setting.
                    bPollingEnabled = pollingInterval > 0 && ms.User.UserSettings.UseWebUIPolling;
                }
                catch (Exception e)
                {
                    // Failures are logged, not rethrown; bot may stay null, and then IsInitialized
                    // reports false.
                    QuanoLix.LogHelper.WriteError(QuanoLix.LogSubjects.Exception, "Unable to create event feedback bot object.", e);
                }
            }
        }

        public override void Dispose()
        {
            base.Dispose();
        }

        protected VisibleResponseBotManager CreateVisibleResponseBotManager()
        {
            return new VisibleResponseBotManager(ms);
        }
    }
}
