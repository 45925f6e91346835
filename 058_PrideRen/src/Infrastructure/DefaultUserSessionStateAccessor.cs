/*
 * Serializes access to a single user session state behind a one-slot async semaphore, so only one
 * request at a time holds it between an acquire call and ReleaseUserSessionStateAsync. Normal
 * acquisition waits on the lock, then PrepareSessionStateForAcquisition refreshes expiry, culture
 * and the database session request. The reset path cancels whoever holds the current token, swaps
 * in a fresh token source and clears app and presentation state, while a shared counter drops
 * surplus or superseded resets. A session marked for disposal is removed from the cache and
 * disposed during acquire or release, and later waits on the disposed semaphore surface as
 * AlfaError.Alfa_90000010.
 */
using QuanoLix;
using QuanoLix.Cryptography;
using AlfaCore;
using AlfaCore.Infrastructure;
using MibeNor.Factories;
using MibeNor.Model.Configuration;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System;
using System.IO.Compression;
using System.Threading;
using System.Threading.Tasks;

namespace PrideRen.Infrastructure
{
    // DefaultUserSessionStateAccessor is a special pattern wrapper around the IUserSessionState.
    // It manages a session acquisition and release lifecycle using a lock per user session
    internal class DefaultUserSessionStateAccessor : IUserSessionStateAccessor, IDisposable
    {
        private readonly IUserSessionState _userSessionState;
        private readonly ISharedModelSourceAccessor _sharedModelSourceAccessor;
        private readonly IUserSessionStateFactory _userSessionStateFactory;
        private readonly ISessionsCache _sessionCache;
        private readonly IOptions<BriritorRuntimeOptions> _runtimeOptions;

        private readonly ILogger<DefaultUserSessionStateAccessor> _logger;
        private bool disposedValue;

        // Trace logging switch 
        private readonly bool _traceEnabled;          // enable disable trace logging lines
        private readonly LogLevel _traceLogLevel;     // Trace category level

        // NavigationQueueHandling
        private long _queuedRequestCounter = 0;
        /// <summary>
        /// Largest number of resets that may be in flight at once, counted by
        /// _queuedRequestCounter; the sixth concurrent call is refused at entry.
        /// </summary>
        private const long QUEUE_MAX_SIZE = 5;

        // User session state locking
        private readonly SemaphoreSlim _sessionStateLock = new SemaphoreSlim(initialCount: 1, maxCount: 1);

        /// <summary>
        /// EnterSessionRequest runs on every acquisition, but the matching ExitSessionRequest runs
        /// on release only when this alias flag is true.
        /// </summary>
        private bool _needEnterAndExitDatabaseSession => _userSessionState.UserModelSource.Alias.UseRequestBasedConnection;

        internal DefaultUserSessionStateAccessor(IBriritorLoggerFactory loggerFactory, IUserSessionState userSessionState, ISharedModelSourceAccessor sharedModelSourceAccessor, 
            IUserSessionStateFactory userSessionStateFactory, ISessionsCache sessionCache, IOptions<BriritorRuntimeOptions> runtimeOptions)
        {
            _userSessionState = userSessionState;
            _sharedModelSourceAccessor = sharedModelSourceAccessor;
            _logger = loggerFactory.CreateLogger<DefaultUserSessionStateAccessor>();
            _traceLogLevel = LogLevel.Debug;
            // Checked once here, so a later change to the logger's minimum level does not switch
            // these trace lines on or off.
            _traceEnabled = _logger.IsEnabled(_traceLogLevel);
            _userSessionStateFactory = userSessionStateFactory;
            _sessionCache = sessionCache;
            _runtimeOptions = runtimeOptions;
        }


        // Resetting the session expiration timeout must set to false in case of session navigation events
        private bool _resetInactivityTimeout = true;


        public async Task<IUserSessionState> AcquireUserSessionStateAsync(bool resetInactivityTimeout)
        {
            if (_traceEnabled)
                _logger.Log(_traceLogLevel, $"{nameof(AcquireUserSessionStateAsync)} entering session lock for session {_userSessionState.SessionID} with residual navigation queue size of {_queuedRequestCounter}.");

            try
            {
                // Waiting with the model source's token means a concurrent reset, which cancels
                // that token, makes pending normal acquisitions end with
                // OperationCanceledException without ever holding the lock.
                await _sessionStateLock.WaitAsync(_userSessionState.UserModelSource.CancelToken);
            }
            catch (ObjectDisposedException)
            {
                if (_traceEnabled)
                    _logger.Log(_traceLogLevel, "AcquireUserSessionStateAsync lock object was disposed, assuming that the session is expired.");

                throw new AlfaException(AlfaError.Alfa_90000010);
            }

            try
            {
                // From here on the lock is held, so any failure must give it back before
                // rethrowing or every later request would wait forever.
                return await PrepareSessionStateForAcquisition(resetInactivityTimeout);
            }
            catch
            {
                ReleaseLockUnlessDisposed();
                throw;
            }
        }

        // ResetAndAcquireSessionStateAsync is a special method that allows (at the price of waiting on the lock)
        // refreshing an acquired session state making it consistent again (e.g. after browser maliciously closes the connection)
        // The method is concurrency protected by request queue depth limiter
        public async Task<IUserSessionState> ResetAndAcquireSessionStateAsync()
        {
            long lCurrentQueueLength;

            // The increment result is this call's position among resets in flight, e.g. with four
            // already waiting it gets 5 and is allowed through.
            lCurrentQueueLength = Interlocked.Increment(ref _queuedRequestCounter);

            if (lCurrentQueueLength > QUEUE_MAX_SIZE)
            {
                // Undo the increment so refused calls do not keep inflating the counter.
                Interlocked.Decrement(ref _queuedRequestCounter);

                if (_traceEnabled)
                    _logger.Log(_traceLogLevel, $"Cancelling the request at entry because the queue length exceeds the threshold ({lCurrentQueueLength}).");

                throw new OperationCanceledException($"{nameof(ResetAndAcquireSessionStateAsync)} cancelled at the entry.");
            }

            try
            {
                // Cancelling the current source signals the request now holding the lock, and any
                // normal acquirers waiting on its token, to give way to this reset.
                await _userSessionState.CancelTokenSource.CancelAsync();
            }
            catch (ObjectDisposedException)
            {
                Interlocked.Decrement(ref _queuedRequestCounter);

                if (_traceEnabled)
                    _logger.Log(_traceLogLevel, "CancellationTokenSource has been already disposed.");

                throw;
            }

            if (_traceEnabled)
                _logger.Log(_traceLogLevel, $"{nameof(ResetAndAcquireSessionStateAsync)} entering session lock for session {_userSessionState.SessionID} with residual navigation queue size of {_queuedRequestCounter}.");

            try
            {
                // Waits without a token, because the old token was just cancelled and would abort
                // this wait immediately.
                await _sessionStateLock.WaitAsync();
            }
            catch (ObjectDisposedException)
            {
                if (_traceEnabled)
                    _logger.Log(_traceLogLevel, "ResetAndAcquireSessionStateAsync lock object was disposed, assuming that the session is expired.");

                throw new AlfaException(AlfaError.Alfa_90000010);
            }
            finally
            {
                // The decrement runs whether or not the wait succeeded, so the counter stays
                // balanced; its result tells how many resets still queue behind this one.
                lCurrentQueueLength = Interlocked.Decrement(ref _queuedRequestCounter);
            }

            try
            {
                // Check if the cancellation request was not cancelled because of a subsequent navigation event
                if (lCurrentQueueLength > 0)
                {
                    if (_traceEnabled)
                        _logger.Log(_traceLogLevel, $"Cancelling the request after aquiring the session lock because subsequent navigation requests arrived ({lCurrentQueueLength}).");

                    throw new OperationCanceledException($"{nameof(ResetAndAcquireSessionStateAsync)} cancelled after aquiring the session lock.");
                }

                CancellationTokenSource oldCancelTokenSource = _userSessionState.CancelTokenSource;

                // The new source is installed before the old one is disposed, so the model source
                // never holds a token from a disposed source.
                _userSessionState.CancelTokenSource = new CancellationTokenSource();
                _userSessionState.UserModelSource.CancelToken = _userSessionState.CancelTokenSource.Token;

                oldCancelTokenSource.Dispose();

                _userSessionState.App.Reset();
                _userSessionState.PresentationManager.Clear();

                IUserSessionState userState = await PrepareSessionStateForAcquisition(bResetInteractivityTimeout: true);

                // If yet another reset cancelled the fresh token while preparing, this request
                // fails and the catch releases the lock for it.
                _userSessionState.UserModelSource.CancelToken.ThrowIfCancellationRequested();

                return userState;
            }
            catch
            {
                ReleaseLockUnlessDisposed();
                throw;
            }
        }

        public async Task ReleaseUserSessionStateAsync()
        {
            // Exit is done before the disposal check, so the database session request is closed
            // even when the accessor is about to be disposed.
            if (_needEnterAndExitDatabaseSession)
            {
                _userSessionState.UserModelSource.ExitSessionRequest();

                if (_traceEnabled)
                    _logger.Log(_traceLogLevel, "ReleaseUserSessionStateAsync released database session.");
            }

            //  Mark for disposal case
            if (this.IsMarkedForDisposal)
            {
                // The disposal handler releases the lock itself, so this path must return without
                // the normal Release below.
                await this.HandleObjectDisposal(false);
                return;
            }

            if (_resetInactivityTimeout)
            {
                _sessionCache.ResetSessionExpirationTime(_userSessionState.SessionID, false);
                _sessionCache.ResetSessionExpirationTime(_userSessionState.LoginInfo.UniqueBrowserID, false);
            }

            string sesID = _userSessionState.SessionID;

            // Restores the default so the next acquisition starts from resetting the timeout
            // unless it asks otherwise.
            _resetInactivityTimeout = true;
            _sessionStateLock.Release();

            if (_traceEnabled)
                _logger.Log(_traceLogLevel, "ReleaseUserSessionStateAsync released user session {0}.", sesID);
        }

        public string SessionID
        {
            get
            {
                return _userSessionState.SessionID;
            }
        }

        public AlfaLoginInfo LoginInfo
        {
            get
            {
                return _userSessionState.LoginInfo;
            }
        }

        public AlfaUser User
        { 
            get
            {
                return _userSessionState.UserModelSource.User;
            }
        }


        /// <summary>
        /// Removes the session from the cache, then releases and re-takes the lock so that, if
        /// another request has already disposed it, the wait throws ObjectDisposedException and
        /// this call stops there. Otherwise it releases again and disposes this accessor, which
        /// also disposes the session state and the lock. With the flag true, both outcomes end in
        /// AlfaError.Alfa_90000010.
        /// </summary>
        private async Task HandleObjectDisposal(bool bThrowSessionExpiredException)
        {
            if (_traceEnabled)
                _logger.Log(_traceLogLevel, "HandleObjectDisposal IsMarkedForDisposal signalled. Disposing the session accessor.");

            await _sessionCache.DeleteSessionFromCacheAndMarkForDisposal(_userSessionState.SessionID);

            _sessionStateLock.Release();

            try
            {
                await _sessionStateLock.WaitAsync();
            }
            catch (ObjectDisposedException)
            {
                if (_traceEnabled)
                    _logger.Log(_traceLogLevel, "HandleObjectDisposal: lock object was disposed by other request. quitting the request processing.");

                if (bThrowSessionExpiredException)
                    throw new AlfaException(AlfaError.Alfa_90000010);

                return;
            }

            _sessionStateLock.Release();

            this.Dispose();

            if (bThrowSessionExpiredException)
                throw new AlfaException(AlfaError.Alfa_90000010);
        }

        /// <summary>
        /// Used on failure paths, where HandleObjectDisposal may already have disposed the
        /// semaphore, so Release would throw ObjectDisposedException.
        /// </summary>
        private void ReleaseLockUnlessDisposed()
        {
            try
            {
                _sessionStateLock.Release();
            }
            catch (ObjectDisposedException)
            {
                // The disposal path has already released and disposed the lock.
            }
        }

        /// <summary>
        /// Returns true when there is no database, when nothing needed reopening, or when a reopen
        /// kept the same MMGuid; returns false only if after reopening MMGuid still differs from
        /// the expected value. Reopen failures propagate to the caller.
        /// </summary>
        private bool IsDatabaseConsistent(AlfaDatabase db, string mmGuid)
        {
            if (db == null)
                return true;

            // Starts from the database's last recorded error, which a failing access check below
            // replaces.
            AlfaDBException DBEx = db.LastException as AlfaDBException;

            try
            {
                db.CheckDatabaseAccess();
            }
            catch (AlfaDBException ex)
            {
                DBEx = ex;
            }

            // The connection is rebuilt on error Torlafen_10000003 or when the connection is not
            // open. A change of MMGuid triggers a reopen as well.
            bool bForceRecreateBriritorConnection = (DBEx != null && DBEx.Error == AlfaError.Alfa_10000003) || !db.IsConnectionOpen();

            if (db.MMGuid != mmGuid || bForceRecreateBriritorConnection)
            {
                try
                {
                    // Close failures are ignored so that the reopen is still attempted on a
                    // half-broken connection.
                    db.Close();
                }
                catch { }

                try
                {
                    db.OpenBriritorConnection(false);

                    if (bForceRecreateBriritorConnection)
                        _logger.LogWarning("The database connection for UI interactions is unavailable. Successfully recreated the database connection.");
                }
                catch
                {
                    if (bForceRecreateBriritorConnection)
                        _logger.LogWarning(DBEx, "The database connection for UI interactions is unavailable. Recreating the database connection failed.");

                    throw;
                }

                //  Check if it was a temporary connection restore and if it was indeed 
                //  a temporary connection restore then continue without signaling expiration.

                if (db.MMGuid != mmGuid)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Runs only while the lock is held. A session marked for disposal throws here via
        /// HandleObjectDisposal(true), and the caller's catch then tries to release the lock.
        /// </summary>
        private async Task<IUserSessionState> PrepareSessionStateForAcquisition(bool bResetInteractivityTimeout)
        {
            if (this.IsMarkedForDisposal)
                await this.HandleObjectDisposal(true);

            if (_traceEnabled)
                _logger.Log(_traceLogLevel, "PrepareSessionStateForAcquisition acquired user session {0}.", _userSessionState.SessionID);

            // Remembered so release knows whether to reset expiry again; navigation-driven
            // acquisitions pass false and leave the timeout untouched.
            _resetInactivityTimeout = bResetInteractivityTimeout;

            if (bResetInteractivityTimeout)
            { 
                // Both the session and the browser entry are refreshed with true here, while
                // release refreshes them with false.
                _sessionCache.ResetSessionExpirationTime(_userSessionState.SessionID, true);
                _sessionCache.ResetSessionExpirationTime(_userSessionState.LoginInfo.UniqueBrowserID, true);
            }

            _userSessionState.SetUserCultureForThread();

            _userSessionState.UserModelSource.EnterSessionRequest();

            return _userSessionState;
        }

        /// <summary>
        /// Set from outside; it is acted on only at the next acquisition or release, never
        /// immediately.
        /// </summary>
        public bool IsMarkedForDisposal { get; set; }

        #region IDisposable

        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    // Later waits on the disposed lock throw ObjectDisposedException, which
                    // acquisition maps to Torlafen_90000010.
                    _userSessionState.Dispose();
                    // Disposing also takes ownership of the injected session state, so callers
                    // must not use it after this accessor is disposed.
                    _sessionStateLock.Dispose();
                }

                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
