/*
 * Runs a background unit of work over and over, with a fixed delay between runs, against a private
 * secondary model source derived from a main one. StartAsync builds the context, then opens the
 * model source and holds a database only while BeforeExecute runs. It then hands RunLoop to a
 * task. Each pass waits DueTimeInMilliseconds, takes a database, runs ExecuteSemanticWork,
 * releases it and restores culture and user. Stop cancels the shared token, then waits for the
 * loop and any queued asynchronous actions before AfterExecute and closing the source. Temporary
 * per-login model sources can be created and passed to RunActionAsynchronously, which closes them
 * when the action ends.
 */
using QuanoLix;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace AlfaCore
{
    public abstract class AlfaServer_ManagerBase : IDisposable
    {
        protected readonly AlfaServer _server;
        protected readonly AlfaModelSource _mainMS;
        protected AlfaMSAlias _alias;
        protected AlfaUser _user;

        protected AlfaModelSource _ms;
        private Task _executingTask;

        /// <summary>
        /// Keyed by a fresh ID per action; the continuation in RunActionAsynchronously removes its
        /// entry, and EnsureAllAsyncTasksCompleted polls until the dictionary is empty.
        /// </summary>
        protected readonly ConcurrentDictionary<string, AlfaServerAsyncTask> _executingAsynchronousTasks = new();
        protected string ID = "";

        /// <summary>
        /// One token shared by the loop delay, the per-run checks, temporary model sources and
        /// asynchronous actions; Stop cancels it.
        /// </summary>
        private readonly CancellationTokenSource _cancellationTokenSource = new();

        protected abstract LogSubjects LogSubject { get; }
        protected abstract string Name { get; }
        protected abstract int DueTimeInMilliseconds { get; }

        protected abstract void BeforeExecute();
        protected abstract void ExecuteSemanticWork();
        protected abstract void AfterExecute();
        protected abstract int GetActiveServerCount(string sCurrentEnv);

        /// <summary>
        /// Checked before each delay and again before each run; unlike the token it does not cut a
        /// running delay short, so the loop exits after that delay ends.
        /// </summary>
        public bool StopRequested
        {
            get;
            set;
        }

        protected AlfaServer_ManagerBase(AlfaServer aServer, AlfaModelSource aMainMS)
        {
            _server = aServer;
            _mainMS = aMainMS;
        }

        /// <summary>
        /// The database is released whether setup succeeds or fails, but the model source is closed
        /// only on failure, because on success RunLoop keeps using _ms until
        /// EnsureAllTasksCompleted closes it; the rethrow leaves _executingTask unassigned.
        /// </summary>
        private Task BuildContextAndRun()
        {
            _alias = _mainMS.Alias.Clone();
            // With an empty user reference on the main source, a system administrator user is
            // created instead of being read.
            if (!_mainMS.User.Reference.IsEmpty)
            {
                _user = _mainMS.UserManager.ReadUser(_mainMS.User.Reference);
            }
            else
            {
                _user = AlfaUser.CreateSysAdmin();
            }

            ID = AlfaGuid.New();
            LogHelper.WriteDebug(LogSubject, Name);
            bool started = false;
            try
            {
                OpenMS();
                GetDb();
                BeforeExecute();
                started = true;
            }
            catch (Exception e)
            {
                LogHelper.WriteError(LogSubject, e.Message, e);
                throw;
            }
            finally
            {
                try
                {
                    ReleaseDb();
                }
                catch (Exception e2)
                {
                    LogHelper.WriteError(LogSubject, e2.Message, e2);
                }

                if (!started)
                {
                    try
                    {
                        CloseMS();
                    }
                    catch (Exception e3)
                    {
                        LogHelper.WriteError(LogSubject, e3.Message, e3);
                    }
                }
            }

            // If RunLoop rethrows, this task is faulted, and the Wait calls in
            // EnsureAllTasksCompleted surface that fault.
            return Task.Factory.StartNew(RunLoop);
        }

        public void StartAsync()
        {
            _executingTask = BuildContextAndRun();
        }

        /// <summary>
        /// The loop is awaited first so no further GetDb or ExecuteSemanticWork overlaps
        /// AfterExecute and CloseMS; called without a prior cancel, it blocks until StopRequested
        /// ends the loop.
        /// </summary>
        public void EnsureAllTasksCompleted()
        {
            if (_executingTask is null)
                return;

            try
            {
                _executingTask.Wait();
            }
            catch (Exception e)
            {
                LogHelper.WriteError(LogSubject, e.Message, e);
            }

            try
            {
                EnsureAllAsyncTasksCompleted();
            }
            catch (Exception e)
            {
                LogHelper.WriteError(LogSubjects.Server, "Event Server Stop Asynchronous Tasks", e);
            }

            try
            {
                AfterExecute();
            }
            catch (Exception e)
            {
                LogHelper.WriteError(LogSubject, e.Message, e);
            }
            finally
            {
                try
                {
                    CloseMS();
                }
                catch (Exception e2)
                {
                    LogHelper.WriteError(LogSubject, e2.Message, e2);
                }
                finally
                {
                    // The loop is waited for again last, inside a finally, so its outcome is
                    // observed even if AfterExecute or CloseMS throws.
                    _executingTask.Wait();
                }
            }
        }

        /// <summary>
        /// Polls every 300 ms with no timeout, returning only once every continuation has removed
        /// its entry.
        /// </summary>
        private void EnsureAllAsyncTasksCompleted()
        {
            while (!_executingAsynchronousTasks.IsEmpty)
                Task.Delay(300).Wait();
        }

        private void RunLoop()
        {
            CancellationToken token = _cancellationTokenSource.Token;
            try
            {
                while (!token.IsCancellationRequested && !StopRequested)
                {
                    // The next delay starts only after the previous unit of work has finished, so
                    // the interval runs from the end of one run to the start of the next. The work
                    // runs only if the delay completed without cancellation, and the wait returns
                    // only after any started work has finished, so Stop ends the loop at the next check.
                    Task.Delay(DueTimeInMilliseconds, token).ContinueWith(task =>
                    {
                        if (task.IsCompletedSuccessfully)
                            RunSemanticUnitOfWork();
                    }).Wait();
                }
            }
            catch (OperationCanceledException)
            {
                LogHelper.WriteDebug(LogSubject, "Cancellation token activated.");
            }
            catch (Exception e)
            {
                LogHelper.WriteError(LogSubject, e.Message, e);
                // Rethrowing faults the loop task so the error reaches EnsureAllTasksCompleted.
                throw;
            }
        }

        /// <summary>
        /// Readiness, token and StopRequested are checked again because they may change during the
        /// delay. Both cultures are saved first and restored, along with the user, in the finally.
        /// Any change ExecuteSemanticWork makes to them therefore does not carry into the next run.
        /// Work errors are logged and swallowed so the loop continues.
        /// </summary>
        private void RunSemanticUnitOfWork()
        {
            CancellationToken token = _cancellationTokenSource.Token;
            if (AlfaServer.IsServerReady && !token.IsCancellationRequested && !StopRequested)
            {
                int mmc = _ms.MMCulture;
                int dc = _ms.DataCulture;

                try
                {
                    if (AlfaServer.IsServerReady)
                    {
                        GetDb();
                        ExecuteSemanticWork();
                    }
                }
                catch (Exception e)
                {
                    LogHelper.WriteError(LogSubject, "Execute", e);
                }
                finally
                {
                    try
                    {
                        // Also runs when GetDb was skipped or failed; ReleaseDb frees only when
                        // _ms.DB is set.
                        ReleaseDb();
                    }
                    catch (Exception e)
                    {
                        LogHelper.WriteError(LogSubject, e.Message, e);
                    }

                    _ms.SetMMCulture(mmc);
                    _ms.SetDataCulture(dc);
                    _ms.User = _user;
                }
            }
        }

        protected void OpenMS()
        {
            // Creates the source once; CloseMS sets _ms to null, so a later OpenMS builds a new
            // one.
            if (_ms is null)
            {
                _ms = new AlfaSecondaryModelSource(_mainMS)
                {
                    Name = this.Name,
                    CheckDbCompatibility = false,
                    CheckProductVersion = false,
                    User = _user
                };

                _ms.Start();
            }
        }

        protected void CloseMS()
        {
            if (_ms is not null)
                _ms.Clear();
            _ms = null;
        }

        protected void GetDb()
        {
            // Needs _ms and _user, both set up by BuildContextAndRun before the first call.
            _server.GetDatabase(_ms, _user.Name);
        }

        protected void ReleaseDb()
        {
            if (_ms.DB is not null)
                _server.FreeDatabase(_ms);
        }

        public void Start()
        {
            StartAsync();
        }

        /// <summary>
        /// Builds a source on the login's cloned alias, tied to the shared token, and takes a
        /// database under _user.Name. Event templates are read only when the list exists and is
        /// empty, and a failure there is only logged. The caller owns the result and must close it
        /// with CloseTmpModelSource or hand it to RunActionAsynchronously.
        /// </summary>
        protected AlfaModelSource CreateTmpModelSource(AlfaLoginInfo info, string aName)
        {
            var ms = new AlfaSecondaryModelSource(_mainMS)
            {
                Name = aName,
                CheckDbCompatibility = false,
                CheckProductVersion = false,
                CancelToken = _cancellationTokenSource.Token
            };

            var alias = info.Alias.Clone();
            ms.Alias = alias;
            ms.Start();

            ms.DocManager?.Init();

            _server.GetDatabase(ms, _user.Name);
            try
            {
                if (ms.EventManager is not null && ms.EventManager.EventTemplates?.Count == 0)
                    ms.EventManager.ReadFromDatabase();
            }
            catch (Exception e)
            {
                LogHelper.WriteDebug(LogSubjects.Server, "Could not read Event Templates: " + e.Message, e);
            }

            try
            {
                // A login whose user name matches _user, ignoring case, reuses _user and its
                // profile instead of logging in again; otherwise the named user logs in and a
                // non-blank mandate is made current.
                if (_user is not null && _user.Name.Equals(info.Username, StringComparison.InvariantCultureIgnoreCase))
                {
                    ms.User = _user;
                    ms.UserManager.SetUserCurrentProfile(_user);
                }
                else
                {
                    ms.LoginNamedUser(info);
                    if (!string.IsNullOrWhiteSpace(info.Mandate))
                    {
                        ms.MandateManager.SetCurrentMandate(ms.User, info.Mandate);
                    }
                }
            }
            catch
            {
                // On a failed login the database is freed and the source cleared before the
                // exception propagates.
                CloseTmpModelSource(ms);
                throw;
            }

            return ms;
        }

        protected void CloseTmpModelSource(AlfaModelSource tmpMS)
        {
            tmpMS.CancelToken = CancellationToken.None;
            _server.FreeDatabase(tmpMS);
            tmpMS.Clear();
        }

        public void Stop()
        {
            // Cancelling interrupts the current delay at once, so the loop ends without running
            // the work for that pass.
            _cancellationTokenSource.Cancel(false);
            EnsureAllTasksCompleted();
        }

        /// <summary>
        /// Takes ownership of ms. The continuation runs whether the action finishes, faults or is
        /// cancelled. It removes the entry and closes ms. The entry is added before Start so that
        /// EnsureAllAsyncTasksCompleted sees the action.
        /// </summary>
        protected void RunActionAsynchronously(AlfaModelSource ms, string aType, string aMsg, Action action)
        {
            CancellationToken token = _cancellationTokenSource.Token;
            string taskID = AlfaGuid.New();
            var executingTask = new Task(action, token);
            var task = executingTask.ContinueWith(tsk =>
            {
                _executingAsynchronousTasks.TryRemove(taskID, out _);
                CloseTmpModelSource(ms);
                tsk.Dispose();
            });

            var svrTask = new AlfaServerAsyncTask
            {
                MS = ms,
                Type = aType,
                Message = aMsg,
                ExecutingTask = task
            };

            _executingAsynchronousTasks.TryAdd(taskID, svrTask);
            executingTask.Start();
        }

        internal List<AlfaServerAsyncTask> GetAsyncTasks()
        {
            // Returns a snapshot; later additions or removals do not change the list.
            return new List<AlfaServerAsyncTask>(_executingAsynchronousTasks.Select(kvp => kvp.Value));
        }

        #region Dispose
        private bool disposedValue;

        /// <summary>
        /// Only the cancellation source is disposed here; ending the loop and closing the model
        /// source are done by Stop.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    _cancellationTokenSource.Dispose();
                }

                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }
        #endregion

        public int GetActiveServers(string sAliasName)
        {
            // The count comes from the subclass's GetActiveServerCount for the given alias name.
            return GetActiveServerCount(sAliasName);
        }
    }
}
