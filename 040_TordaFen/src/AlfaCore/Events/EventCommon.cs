/*
 * EventCommon holds the class and property names under which event-bus records and their table
 * usages are stored. It also lists the global property names of the event class. EventCodeExecutor
 * runs a handler written in user code for one stage of an event: start, execution, end, solving a
 * termination or solving an error. Each Run* wrapper looks up the handler's method name for its
 * stage in the event's SystemArgs and passes it to RunMethod. RunMethod fills a fresh executor
 * with the assembly, class and method, calls Init so the code is loaded, then Execute. Execute
 * invokes the handler with an AEMF_TaskEventArg and returns its ErrorState.
 */
using System;
using QuanoLix;

namespace AlfaCore.Events
{
    public static class EventCommon
    {
        /// <summary>
        /// Built by a call to Tr.ScanConst, so this text is static readonly rather than a
        /// compile-time const like the names below.
        /// </summary>
        public static readonly string EVMSG_EVENT_TERMINATED = Tr.ScanConst(
            "The event has been terminated in the context of a server shutdown.");

        /// <summary>
        /// The model class of event records; the EVPROP_* constants are names of its properties,
        /// and GetEvClassProps finds this class by this name.
        /// </summary>
        public const string EVCLASS_NAME = "ALFA_EVENT_BUS";
        public const string EVPROP_NAME = "NAME";
        public const string EVPROP_COMMENT = "COMMENT";
        public const string EVPROP_EVENTTYPE = "EVENT_TYPE";
        public const string EVPROP_ARGS = "EVENT_ARGS";
        public const string EVPROP_STATE = "STATE";
        public const string EVPROP_BASEOBJ = "BASE_OBJECT";
        public const string EVPROP_CNTXOBJ = "CNTX_OBJECT";
        public const string EVPROP_MESSAGE = "MESSAGE";
        public const string EVPROP_CONNECTION = "CONNECTION";
        public const string EVPROP_CONNECTION_ARGS = "CONNECTION_ARGS";
        public const string EVPROP_SYSTEM_ARGS = "SYSTEM_ARGS";
        public const string EVPROP_SENDER = "SENDER";
        public const string EVPROP_TRIGGER_TYPE = "TRIGGER_TYPE";
        public const string EVPROP_USERID = "USER_ID";
        public const string EVPROP_USERINFO = "USER_INFO";
        public const string EVPROP_EXPECTED_EXECUTIONTIME = "EXPECTED_EXECUTION_TIME";
        public const string EVPROP_REREGISTERMIN = "REREGISTER_MIN";
        public const string EVPROP_OCCURTIME = "OCCURRENCE_TIME";
        public const string EVPROP_STARTTIME = "START_TIME";
        public const string EVPROP_EXECTIME = "EXECUTION_TIME";
        public const string EVPROP_COMPLETIONTIME = "COMPLETION_TIME";
        public const string EVPROP_COMPLETION_EVENT = "COMPLETION_EVENT";
        public const string EVPROP_CALLBACKSTATE = "CALLBACK_STATE";
        public const string EVPROP_CALLBACKMESSAGE = "CALLBACK_MESSAGE";
        public const string EVPROP_CALLBACKTIME = "CALLBACK_TIME";
        public const string EVPROP_RESULT_VISIBLERESPONSE = "RESULT_VISIBLE_RESPONSE";
        public const string EVPROP_EXECUTING_SERVER = "EXECUTING_SERVER";
        public const string EVPROP_PRIORITY = "PRIORITY";
        public const string EVPROP_EXCLUSIVE_DBACCESS = "EXCLUSIVE_DBACCESS";
        public const string EVPROP_ORIGINATED_USER_REF = "ORIGINATED_USER_REF";
        /// <summary>
        /// A second model class records which database tables an event uses; the TABPROP_*
        /// constants are its property names.
        /// </summary>
        public const string TABCLASS_NAME = "ALFA_EVENT_TABLE";
        public const string TABPROP_EVENT = "EVENT";
        public const string TABPROP_NAME = "TABLE_NAME";
        public const string TABPROP_USAGE = "USAGE_MODE";
        public const string TABPROP_INDEXREBUILD = "INDEX_REBUILD";

        public const string EVPROP_NOTIFICATION = "NOTIFICATION";

        /// <summary>
        /// Comma-separated global property names of the event class. Throws if the event class is
        /// not in the model.
        /// </summary>
        public static string GetEvClassProps(AlfaModelSource ms)
        {
            // The result of FindClassByName is used without a null check, so a model without
            // ALFA_EVENT_BUS makes this call throw.
            return ms.FindClassByName(EVCLASS_NAME).GetGlobalPropertiesNames().ToCommaString();
        }
    }

    public class EventCodeExecutor : AlfaCodeHandler
    {
        public const string CODECLASSTYPE = "EvenCodeHandler";

        /// <summary>
        /// The stage keys serve twice: SystemArgs.FindMethod looks a handler's method name up by
        /// them, and RunMethod's AlfaMethod carries them as its second argument.
        /// </summary>
        public const string ONEXECUTE = "OnExecute";
        public const string ONBEGIN = "OnBegin";
        public const string ONEND = "OnEnd";

        public const string ONSOLVETERMINATION = "OnSolveTermination";
        public const string ONSOLVEERROR = "OnSolveError";
        /// <summary>
        /// Both are set once, by the constructor, from the EventManager passed to RunMethod. ms
        /// supplies the assembly manager in Init and the context in Execute.
        /// </summary>
        AlfaModelSource ms;
        EventManager manager;

        /// <summary>
        /// Each Run* wrapper returns an empty ErrorState when there is no SystemArgs or no handler
        /// for its stage, so a missing handler is a no-op rather than an error.
        /// </summary>
        public static ErrorState RunOnSolveError(EventManager eventManager, Event ev)
        {
            if (ev.SystemArgs == null)
                return new ErrorState();
            // FindMethod maps the stage key to the handler's method name. A null, empty or
            // whitespace-only name counts as no handler for this stage.
            string methodName = ev.SystemArgs.FindMethod(ONSOLVEERROR);
            if (string.IsNullOrWhiteSpace(methodName))
                return new ErrorState();
            return RunMethod(eventManager, ev.SystemArgs.AssemblyName, ev.SystemArgs.AssemblyClass,
                ev.SystemArgs.Args, new AlfaMethod(methodName, EventCodeExecutor.ONSOLVEERROR), ev);
        }
        public static ErrorState RunOnSolveTermination(EventManager eventManager, Event ev)
        {
            if (ev.SystemArgs == null)
                return new ErrorState();
            string methodName = ev.SystemArgs.FindMethod(ONSOLVETERMINATION);
            if (string.IsNullOrWhiteSpace(methodName))
                return new ErrorState();
            return RunMethod(eventManager, ev.SystemArgs.AssemblyName, ev.SystemArgs.AssemblyClass,
                ev.SystemArgs.Args, new AlfaMethod(methodName, EventCodeExecutor.ONSOLVETERMINATION), ev);
        }
        public static ErrorState RunOnExecuteMethod(EventManager eventManager, Event ev)
        {
            if (ev.SystemArgs == null)
                return new ErrorState();
            string methodName = ev.SystemArgs.FindMethod(ONEXECUTE);
            if (string.IsNullOrWhiteSpace(methodName))
                return new ErrorState();
            return RunMethod(eventManager, ev.SystemArgs.AssemblyName, ev.SystemArgs.AssemblyClass, ev.SystemArgs.Args, new AlfaMethod(methodName, EventCodeExecutor.ONEXECUTE), ev);
        }
        public static ErrorState RunOnBeginMethod(EventManager eventManager, Event ev)
        {
            if (ev.SystemArgs == null)
                return new ErrorState();
            string methodName = ev.SystemArgs.FindMethod(ONBEGIN);
            if (string.IsNullOrWhiteSpace(methodName))
                return new ErrorState();
            return RunMethod(eventManager, ev.SystemArgs.AssemblyName, ev.SystemArgs.AssemblyClass, ev.SystemArgs.Args, new AlfaMethod(methodName, EventCodeExecutor.ONBEGIN), ev);
        }
        public static ErrorState RunOnEndMethod(EventManager eventManager, Event ev)
        {
            if (ev.SystemArgs == null)
                return new ErrorState();
            string methodName = ev.SystemArgs.FindMethod(ONEND);
            if (string.IsNullOrWhiteSpace(methodName))
                return new ErrorState();
            return RunMethod(eventManager, ev.SystemArgs.AssemblyName, ev.SystemArgs.AssemblyClass, ev.SystemArgs.Args, new AlfaMethod(methodName, EventCodeExecutor.ONEND), ev);
        }
        /// <summary>
        /// Builds a new executor for every call, loads the handler, and invokes it with an
        /// AEMF_TaskEventArg carrying the event and SystemArgs.Args. Failures come back in the
        /// ErrorState instead of being thrown.
        /// </summary>
        public static ErrorState RunMethod(EventManager eventManager, string asmName, string clsName,
            System.Collections.Generic.Dictionary<string, string> args,
            AlfaMethod method, Event ev = null)
        {
            // The object initializer sets the assembly, the class and the method before Init runs,
            // because Init checks exactly these three and skips loading when any one is missing.
            EventCodeExecutor executor = new EventCodeExecutor(eventManager)
            {
                AssemblyName = asmName,
                AssemblyClass = clsName,
                _method = method
            };
            executor.Init();
            LogHelper.WriteDebug(LogSubjects.Jobs,
                $"EventBus: StartTask '{asmName}.{clsName}.{method.Name}'");

            // Parameters gets the same dictionary instance as SystemArgs.Args, so a handler that
            // changes it changes the event's arguments. Event is null when RunMethod is called
            // without an event.
            AEMF_TaskEventArg eventArg = new AEMF_TaskEventArg()
            {
                Event = ev,
                Parameters = args
            };
            ErrorState es = executor.Execute(eventArg);
            return es;
        }
        /// <summary>
        /// Private, so executors come only from RunMethod, which sets their members before Init.
        /// </summary>
        EventCodeExecutor(EventManager eventManager)
        {
            ms = eventManager.MS;
            manager = eventManager;
        }

        public void Init()
        {
            AlfaAssemblyManager assMgr = ms.AssemblyManager;
            // Incomplete setup skips loading. Execute then returns a "Method not found" state, or
            // throws if _method is null.
            if (assemblyName == "" || assemblyClass == "" || _method == null)
                return;
            // Loading goes through the model source's assembly manager, so the handler comes from
            // the assemblies that manager knows.
            base.InitCodeExecutor(assMgr);
        }

        public override void DisposeCodeExecutor()
        {
            base.DisposeCodeExecutor();
            // Clears the names so a disposed executor is not initialized again with stale values.
            assemblyName = "";
            assemblyClass = "";
        }

        /// <summary>
        /// The one handler this executor calls. RunMethod sets it, GetExecutableMethods exposes it,
        /// and Execute reads its MethodInfo.
        /// </summary>
        AlfaMethod _method;

        /// <summary>
        /// Exposes only the one method this executor was built for, so code loading resolves just
        /// that handler.
        /// </summary>
        public override AlfaMethodArray GetExecutableMethods()
        {
            AlfaMethodArray retVal = new AlfaMethodArray();
            retVal.Add(_method);
            return retVal;
        }

        ErrorState Execute(AEMF_TaskEventArg evArg)
        {
            ErrorState retVal = new ErrorState();
            try
            {
                if (_method.MethodInfo == null)
                {
                    // For a handler named OnStart this gives the translated prefix followed by
                    // "OnStart". Only Message is set on the returned state.
                    string message = Tr.Translate("Method not found: ") + _method?.Name;
                    retVal.Message = message;
                    return retVal;
                }
                // The handler's return value is cast to ErrorState, so a handler must return that
                // type.
                retVal = (ErrorState)codeExecutor.Execute(ms.Context, _method.MethodInfo,
                    new object[] { evArg }, typeof(ErrorState));
            }
            catch (Exception ex)
            {
                // Exceptions from the handler are turned into an error state so callers see one
                // result type.
                retVal.Set(ex, AppError.Error);
            }

            // Either the handler's own ErrorState, the not-found state, or the state holding the
            // caught exception.
            return retVal;
        }
    }
}
