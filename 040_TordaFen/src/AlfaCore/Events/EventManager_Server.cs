/*
 * Runs the server-side event queue for the event manager. BeforeExecute records this server's
 * unique ID, starts the event listener and checks for terminated events, and AfterExecute repeats
 * that check unless a system task is waiting. Each ExecuteSemanticWork pass runs pending events,
 * or, when none are pending, tries to resolve events that were forcefully terminated or failed.
 * Each event is stamped with the server ID and run through its own temporary model source. That
 * model source logs in as the user named in the event's JSON arguments, or as system admin, with
 * checks turned off. One event that fails is logged and does not stop the rest of the batch.
 */
using System;
using QuanoLix;

namespace AlfaCore.Events
{
    public class EventManager_Server : AlfaServer_ManagerBase
    {
        /// <summary>
        /// Holds the unique ID stamped on every event as its executing server; it stays empty until
        /// BeforeExecute fills it.
        /// </summary>
        private string _execServerName = "";


        public EventManager_Server(AlfaServer aServer, AlfaModelSource aMainMS)
            : base(aServer, aMainMS)
        { }

        protected override LogSubjects LogSubject => LogSubjects.Event;

        protected override string Name => "Briritor Event Server";

        /// <summary>
        /// Sets a floor of 500 ms on the configured sleep time: 300 gives 500, 500 gives 500, and
        /// 2000 gives 2000.
        /// </summary>
        protected override int DueTimeInMilliseconds
        {
            get
            {
                if (_alias.ServerOptions.EventQueueManagerSleepTime <= 500)
                    return 500; // 0.5[s] At least 0.5[s]

                return _alias.ServerOptions.EventQueueManagerSleepTime;
            }
        }

        protected override void BeforeExecute()
        {
            _execServerName = _ms.Alias.GetAlfaServerUniqueID();

            // Each start-up step has its own try, so a failing listener start still lets the
            // terminated-event check run.
            try
            {
                _ms.EventManager.OnStartEventListener();
            }
            catch (Exception ex)
            {
                LogHelper.WriteError(LogSubject, ex.Message, ex);
            }

            try
            {
                LogHelper.WriteDebug(LogSubject, "EventBus.Start.CheckForTerminatedEvents");
                _ms.EventManager.CheckTerminatedEvents();
            }
            catch (Exception ex2)
            {
                LogHelper.WriteError(LogSubject, ex2.Message, ex2);
            }
        }

        /// <summary>
        /// Pending events take priority: the three failed-event recoveries run only in a pass that
        /// finds no pending events. Each recovery reads the pair of states (plain and "solving")
        /// for its kind of failure.
        /// </summary>
        protected override void ExecuteSemanticWork()
        {
            _ms.EventManager.CheckUpdateExpectedExecutionTime();

            EventArray events = _ms.EventManager.ReadPendingEvents();
            if (events.Count > 0)
            {
                ExecuteEvents(events);
            }
            //Check errors
            else
            {
                events = _ms.EventManager.ReadFailedEvents(EventStates.EXECUTION_FORCEFULLY_TERMINATED, EventStates.SOLVING_FORCEFULLY_TERMINATED);
                if (events.Count > 0)
                {
                    SolveEventTerminations(events);
                }

                events = _ms.EventManager.ReadFailedEvents(EventStates.ERROR, EventStates.SOLVING_ERROR);
                if (events.Count > 0)
                {
                    SolveEventErrors(events);
                }

                events = _ms.EventManager.ReadFailedEvents(EventStates.EXECUTION_ERROR, EventStates.SOLVING_EXECUTION_ERROR);
                if (events.Count > 0)
                {
                    SolveEventExecutionErrors(events);
                }
            }
        }

        private void ExecuteEvents(EventArray events)
        {
            for (int i = 0; i < events.Count; i++)
            {
                Event ev = events[i];
                // Set before the try, so events routed to the exclusive path also carry this
                // server's ID.
                ev.ExecutingServer = _execServerName;
                try
                {
                    LogHelper.WriteDebug(LogSubject, "AEMF.ExecuteEvent " + ev.Reference);

                    // Events that need exclusive database access are not run here. They are stored
                    // as the server's SystemTask, which AfterExecute checks, and the loop moves
                    // on.
                    if (ev.ExclusiveDbAccess)
                    {
                        AlfaServerSystemTask t = new AlfaServerSystemTask { Event = ev, Message = ev.Name };
                        _server.SystemTask = t;

                        continue; // for,  Continue with other events
                    }

                    AlfaModelSource eventMs = OpenEventTaskModelSource(ev);

                    RunActionAsynchronously(eventMs, "Executing Event", $"Event:{ev.Reference}", () =>
                    {
                        eventMs.EventManager.ExecuteEvent(ev);
                    });
                }
                catch (Exception ex)
                {
                    // mark event as error
                    try
                    {
                        // The error is written through the main model source. A failure of that
                        // write is logged on its own, so the original error is still logged and
                        // the loop continues.
                        _ms.EventManager.WriteEventError(ev.Reference, ex.Message);
                    }
                    catch (Exception ex2)
                    {
                        LogHelper.WriteError(LogSubject, "AEMF_EventListener.ExecuteEvents " + ex2.Message, ex2);
                    }
                    LogHelper.WriteError(LogSubject, "AEMF_EventListener.ExecuteEvents " + ex.Message, ex);
                }
            }
        }

        private void SolveEventTerminations(EventArray events)
        {
            for (int i = 0; i < events.Count; i++)
            {
                Event ev = events[i];
                ev.ExecutingServer = _execServerName;
                try
                {
                    LogHelper.WriteDebug(LogSubject, "AEMF.SolveEventTerminations " + ev.Reference);

                    // if event does not support solving terminations then set in EXECUTION_FORCEFULLY_TERMINATED state
                    if (string.IsNullOrWhiteSpace(ev.SystemArgs?.FindMethod("OnSolveTermination")))
                    {
                        ev.State = EventStates.EXECUTION_FORCEFULLY_TERMINATED;
                        _ms.EventManager.UpdateSolvedState(ev, "", false);
                        continue;
                    }

                    AlfaModelSource eventMs = OpenEventTaskModelSource(ev);

                    RunActionAsynchronously(eventMs, "Solving Event Termination", $"Event:{ev.Reference}", () =>
                    {
                        eventMs.EventManager.SolveTerminatedEvent(ev);
                    });
                }
                catch (Exception ex)
                {
                    LogHelper.WriteError(LogSubject, ex.Message, ex);
                }
            }
        }

        private void SolveEventErrors(EventArray events)
        {
            for (int i = 0; i < events.Count; i++)
            {
                Event ev = events[i];
                ev.ExecutingServer = _execServerName;
                try
                {
                    LogHelper.WriteDebug(LogSubject, "AEMF.SolveEventErrors " + ev.Reference);

                    // if event does not support osol then set in ERROR state
                    if (string.IsNullOrWhiteSpace(ev.SystemArgs?.FindMethod("OnSolveError")))
                    {
                        ev.State = EventStates.ERROR;
                        _ms.EventManager.UpdateSolvedState(ev, "", false);
                        continue;
                    }

                    AlfaModelSource eventMs = OpenEventTaskModelSource(ev);

                    RunActionAsynchronously(eventMs, "Solving Event Error", $"Event:{ev.Reference}", () =>
                    {
                        eventMs.EventManager.SolveErrorEvent(ev);
                    });
                }
                catch (Exception ex)
                {
                    LogHelper.WriteError(LogSubject, ex.Message, ex);
                }
            }
        }

        private void SolveEventExecutionErrors(EventArray events)
        {
            for (int i = 0; i < events.Count; i++)
            {
                Event ev = events[i];
                ev.ExecutingServer = _execServerName;
                try
                {
                    LogHelper.WriteDebug(LogSubject, "AEMF.SolveEventExecutionErrors " + ev.Reference);

                    // if event does not support osol then set in EXECUTION_ERROR state
                    if (string.IsNullOrWhiteSpace(ev.SystemArgs?.FindMethod("OnSolveError")))
                    {
                        ev.State = EventStates.EXECUTION_ERROR;
                        _ms.EventManager.UpdateSolvedState(ev, "", false);
                        continue;
                    }

                    AlfaModelSource eventMs = OpenEventTaskModelSource(ev);

                    RunActionAsynchronously(eventMs, "Solving Event Execution Error", $"Event:{ev.Reference}", () =>
                    {
                        eventMs.EventManager.SolveErrorEvent(ev);
                    });
                }
                catch (Exception ex)
                {
                    LogHelper.WriteError(LogSubject, ex.Message, ex);
                }
            }
        }

        /// <summary>
        /// Builds a sub-session model source from the event's Args JSON, taking the user, profile,
        /// mandate and culture from it.
        /// </summary>
        private AlfaModelSource OpenEventTaskModelSource(Event ev)
        {
            AlfaLoginInfo loginInfo = null;
            int currentCulture = 127;

            Rest.v2.RestRequestBase res = null;
            try
            {
                // Malformed Args are ignored: if deserialization throws or yields null, the
                // finally block substitutes an empty request, which leads to the system-admin
                // login below.
                res = JsonUtils.DeserializeObject<Rest.v2.RestRequestBase>(ev.Args, false);
            }
            catch { }
            finally
            {
                res ??= new Rest.v2.RestRequestBase();
            }

            if (!string.IsNullOrWhiteSpace(res.CurrentUser))
            {
                loginInfo = new AlfaLoginInfo
                {
                    Username = res.CurrentUser,
                };
            }
            else
            {
                loginInfo = AlfaLoginInfo.CreateSysAdminLoginInfo(_mainMS.Alias);
            }

            // No password, profile check or login-detail update for this internal sub-session.
            loginInfo.IsCheckPassword = false;
            loginInfo.CheckProfiles = false;
            loginInfo.UpdateUserLoginDetail = false;

            loginInfo.Profile = res.CurrentProfile;
            loginInfo.Mandate = res.CurrentMandate;

            // Authentication is switched off on a clone of _alias, not on _alias itself.
            loginInfo.Alias = _alias.Clone();
            loginInfo.Alias.AuthConfiguration.AuthenticationMode = MibeNor.Model.Configuration.AuthenticationModes.NoAuthentication;

            loginInfo.IsSubSession = true;

            currentCulture = res.CurrentCulture;

            AlfaModelSource eventMs = CreateTmpModelSource(loginInfo, Name + ":Event Connection");

            // The culture is applied only when the request carries a value other than 127.
            if (currentCulture != 127)
                eventMs.SetMMCulture(currentCulture);

            return eventMs;
        }

        protected override void AfterExecute()
        {
            try
            {
                LogHelper.WriteDebug(LogSubject, "EventBus.Stop.CheckForTerminatedEvents");
                // A pending system task means an exclusive event is queued, so the
                // terminated-event check is skipped.
                var execution = _server.SystemTask;
                if (execution != null)
                    return; // if system task is exclusive so do not run it

                _mainMS.EventManager.CheckTerminatedEvents();
            }
            catch (Exception ex)
            {
                LogHelper.WriteError(LogSubject, ex.Message, ex);
            }
        }


        /// <summary>
        /// Always returns -1, whatever alias name is passed.
        /// </summary>
        protected override int GetActiveServerCount(string sAliasName)
        {
            return -1; // because event HOST configuration does not save server type anymore
        }
    }
}
