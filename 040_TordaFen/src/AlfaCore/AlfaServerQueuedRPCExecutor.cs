/*
 * Runs remote procedure calls one at a time in the background, in the order they were added. Add
 * puts a call on a shared queue and starts a BackgroundWorker only when the queue was empty. When
 * a call finishes, its completion handler dequeues it and starts the next queued call on that same
 * worker. Each call runs by reflection: the named class is loaded through the model source's
 * assembly manager and instantiated, then given the model source context through SetContext, and
 * finally the named method is invoked with the call object.
 */
using System;
using System.Reflection;
using System.Collections.Generic;
using System.ComponentModel;
using QuanoLix;

namespace AlfaCore
{
  public class AlfaServerQueuedRPCExecutor
  {
    public class DoWorkArgument<T>
    {
      public DoWorkArgument(T argument)
      {
        this.Argument = argument;
      }
      public T Argument
      {
        get; private set;
      }
    }
    public class WorkerResult<T>
    {
      public WorkerResult(T result)
      {
        this.State = result;
      }
      public T State
      {
        get; private set;
      }
    }

    // fields
    AlfaModelSource ms = null;
    AlfaServer server = null;


    /// <summary>
    /// Holds the pending calls; the head is the call that is running, and it is removed only after
    /// it completes. Every access happens under a lock on the queue itself.
    /// </summary>
    readonly Queue<RemoteProcedureCall> _queue = new Queue<RemoteProcedureCall>();



    public AlfaServerQueuedRPCExecutor(AlfaModelSource ms, AlfaServer server)
    {
      this.ms = ms;
      this.server = server;
    }

    public void Add(RemoteProcedureCall rpc)
    {
      this.Add(rpc,
               (a) => this.DoExecute(a),
               (result) => this.WorkCompleted(result)
              );
    }

    /// <summary>
    /// A worker starts only when the count becomes 1, so just one call runs at a time, and later
    /// calls wait for the running call's completion handler to start them. A worker created for a
    /// later call is never started itself, because the next call runs on the worker that just
    /// finished.
    /// </summary>
    void Add(RemoteProcedureCall rpc, Func<DoWorkArgument<RemoteProcedureCall>, ErrorState> doWork, Action<WorkerResult<ErrorState>> workerCompleted)
    {
      BackgroundWorker bw = new BackgroundWorker()
      {
        WorkerReportsProgress = false,
        WorkerSupportsCancellation = false
      };

      bw.DoWork += new DoWorkEventHandler(
        (object sender, DoWorkEventArgs args) =>
        {
          args.Result = doWork(new DoWorkArgument<RemoteProcedureCall>((RemoteProcedureCall) args.Argument));
        });

      bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(
        (object sender, RunWorkerCompletedEventArgs args) =>
        {
          workerCompleted(new WorkerResult<ErrorState>((ErrorState) args.Result));

          // remove completed job, go to the next job in the queue
          
          lock (_queue)
          {
            // Removes the call that just finished, which is still at the head of the queue.
            _queue.Dequeue();
            if (_queue.Count > 0)
            {
              RemoteProcedureCall nextItem = _queue.Peek();
              bw.RunWorkerAsync(nextItem);
            }
          }

        });

      lock (_queue)
      {
        _queue.Enqueue(rpc);
        if (_queue.Count == 1)
        {
          RemoteProcedureCall item = _queue.Peek();
          bw.RunWorkerAsync(item);
        }
      }
    }

    /// <summary>
    /// Returns a new ErrorState in every case. A missing class, method or SetContext ends the call
    /// early, and any exception from loading, construction or the invoked methods is logged and
    /// swallowed.
    /// </summary>
    ErrorState DoExecute(DoWorkArgument<RemoteProcedureCall> arg)
    {
      RemoteProcedureCall rpc = arg.Argument;

      ErrorState result = new ErrorState();

      try
      {
        try
        {
          LogHelper.WriteDebug(LogSubjects.Core, "RPCJob.Execute: " + rpc.Assembly + "." + rpc.Class + "." + rpc.Method, (Exception)null, false);

          Type rpcClass = this.ms.AssemblyManager.GetClass(rpc.Assembly, rpc.Class);
          if (rpcClass == null) return result;

          MethodInfo rpcMethod = rpcClass.GetMethod(rpc.Method);
          if (rpcMethod == null) return result;
      
          // Creates the instance through its parameterless constructor, which may be non-public.
          object rpcClassInstance = rpcClass.InvokeMember("", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.CreateInstance, null, null, null);

          MethodInfo contextMethod = rpcClassInstance.GetType().GetMethod("SetContext", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
          if (contextMethod == null) return result;

          // SetContext runs before the target method so that the new instance already holds the
          // model source context.
          object[] parameters = new object[1] { this.ms.Context };
          contextMethod.Invoke(rpcClassInstance, parameters);

          parameters = new object[1] { rpc };
          rpcMethod.Invoke(rpcClassInstance, parameters);
        }
        catch (Exception ex)
        {
          LogHelper.WriteDebug(LogSubjects.Core, ex.Message, ex, false);
        }
      }
      finally
      {
      }

      return result;
    }

    void WorkCompleted(WorkerResult<ErrorState> result)
    {
      
    }

  }
}
