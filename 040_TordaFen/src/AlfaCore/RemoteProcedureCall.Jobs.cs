/*
 * Runs one remote procedure call by reflection. The class is looked up through the model source's
 * assembly manager and instantiated, its SetContext method gets the model source's context, and
 * then the named method is invoked with the call object as its only argument. Execute runs this
 * inline for a synchronous call, or otherwise on a background thread whose cancellation token is
 * handed to the model source. Stop cancels and waits for that thread. After every run, the model
 * source is either returned to the server or cleared. RPCJobArray is a typed indexer over a list
 * of jobs.
 */
using System;
using System.Threading;
using System.Reflection;
using System.Diagnostics;
using QuanoLix;

namespace AlfaCore
{
    public class RemoteProcedureCallJob
    {
        private AlfaServer server;
        private AlfaModelSource ms;
        private RemoteProcedureCall rpc;
        private Thread thread;
        private CancellationTokenSource? _cancellationTokenSource;

        /// <summary>
        /// When true, the finally block in DoExecute hands the model source back with
        /// server.FreeDatabase; when false, it only clears it.
        /// </summary>
        public bool FreeDatabase = true;

        public RemoteProcedureCallJob(AlfaServer aServer, AlfaModelSource aMS, RemoteProcedureCall aRPC)
        {
            server = aServer;
            ms = aMS;
            rpc = aRPC;
        }

        public void Execute()
        {
            if (rpc.Synchron)
            {
                DoExecute();
                return;
            }
            // The token reaches the model source before the thread starts, so the invoked code can
            // see Stop's cancellation. Synchronous calls create no token source and no thread, so
            // Stop does nothing for them.
            _cancellationTokenSource = new CancellationTokenSource();
            ms.CancelToken = _cancellationTokenSource.Token;

            // Thread version
            thread = new Thread(DoExecute);
            thread.Name = "RemoteProcedureCall_briritor";
            thread.IsBackground = true;
            thread.Priority = ThreadPriority.Normal;
            // The caller's culture is copied so that formatting and parsing inside the job match
            // the thread that started it.
            thread.CurrentCulture = Thread.CurrentThread.CurrentCulture;
            thread.Start();
        }

        private void DoExecute()
        {
            try
            {
                //Debug trace
                LogHelper.WriteDebug(LogSubjects.General, $"RPCJob.Execute: {rpc.Assembly}.{rpc.Class}.{rpc.Method}");

                Type rpcClass = ms.AssemblyManager.GetClass(rpc.Assembly, rpc.Class);
                // An unknown class or method ends the run without an error, but the finally block
                // still releases the model source.
                if (rpcClass == null)
                    return;
                MethodInfo method = rpcClass.GetMethod(rpc.Method);
                if (method == null)
                    return;

                // An empty member name with CreateInstance calls the parameterless constructor,
                // and NonPublic lets a non-public constructor be used.
                object classInstance = rpcClass.InvokeMember("",
                    BindingFlags.CreateInstance
                    | BindingFlags.NonPublic
                    | BindingFlags.Instance
                    | BindingFlags.Public,
                    null, null, null);

                MethodInfo setContext = classInstance.GetType().GetMethod("SetContext", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
                // A class without a SetContext method is never run.
                if (setContext == null)
                    return;

                object[] parameters = new object[1];
                parameters[0] = ms.Context;
                setContext.Invoke(classInstance, parameters);

                parameters = new object[1];
                parameters[0] = rpc;
                // MethodInfo.Invoke wraps any exception from the target in
                // TargetInvocationException, so the catch below logs the wrapper's message.
                method.Invoke(classInstance, parameters);
            }
            catch (Exception e)
            {
                LogHelper.WriteDebug(LogSubjects.General, e.Message, e);
            }
            finally
            {
                if (FreeDatabase)
                    server.FreeDatabase(ms);
                else
                    ms.Clear();
                // Because the model source is dropped here, the same job object cannot be run
                // again.
                ms = null;
                _cancellationTokenSource?.Dispose();
                _cancellationTokenSource = null;
            }
        }

        public void Stop()
        {
            try
            {
                if (thread != null && thread.IsAlive)
                {
                    _cancellationTokenSource?.Cancel();
                    // The thread gets up to 5000 ms to stop on its own. Interrupt only takes
                    // effect when the thread blocks in a wait, sleep or join, and Join(0) just
                    // checks once without waiting.
                    if (!thread.Join(5000))
                    {
                        thread.Interrupt();
                        thread.Join(0);
                    }
                }
            }
            catch (Exception e)
            {
                LogHelper.WriteDebug(LogSubjects.General, e.Message, e);
            }
            finally
            {
                _cancellationTokenSource?.Dispose();
                _cancellationTokenSource = null;
            }
        }
    }

    public class RPCJobArray : AlfaObjectArray
    {
        public RPCJobArray() : base(4) { }
        public RPCJobArray(int aSize) : base(aSize) { }
        public new RemoteProcedureCallJob this[int index]
        {
            // The value is cast on read, so a non-job element stored through the base list throws
            // InvalidCastException here.
            get { return (RemoteProcedureCallJob)(this as System.Collections.ArrayList)[index]; }
            set { (this as System.Collections.ArrayList)[index] = value; }
        }
    }
}
