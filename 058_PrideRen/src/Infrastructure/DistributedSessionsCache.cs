using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using AlfaCore;
using AlfaCore.Infrastructure;
using QuanoLix;
using QuanoLix.Cryptography;
using QuanoLix.Logging;
using MibeNor.Factories;
using MibeNor.Model.Configuration;
using MibeNor.Model.Response;
using Microsoft.Extensions.Caching.Distributed;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using PrideRen.Infrastructure.DistributedCache;
using System.Threading.Tasks;

namespace PrideRen.Infrastructure
{
	/// <summary>
	/// Session, login, logout, single sign-on shell and state-transfer entries all live in one
	/// distributed cache keyed by session ID. Browser IDs and upper-cased user names are also used
	/// as keys, for sets of session IDs.
	/// </summary>
	public class DistributedSessionsCache : ISessionsCache
	{
		#region Private Fields.
		private readonly IDistributedCache _distributedCache;
		private readonly TimeSpan _sessionTimeout;
		private readonly IUserSessionStateFactory _sessionStateFactory;
		private readonly IUnauthorizedSessionStateFactory _unauthorizedSessionStateFactory;
		private readonly IUserSessionStateAccessorFactory _userSessionStateAccessorFactory;
		private readonly ILogger _logger;
		private readonly ISharedModelSourceAccessor _sharedModelSource;
		/// <summary>
		/// Only one holder at a time; it guards the read-modify-write of the grouped session sets
		/// in the async methods. The synchronous methods in this class do not take it.
		/// </summary>
		private readonly SemaphoreSlim _cacheLock = new SemaphoreSlim(1, 1);
		#endregion
		
		#region Constants.
		/// <summary>
		/// Short-lived hand-over entries get one minute, independent of the configured session
		/// timeout.
		/// </summary>
		private static readonly TimeSpan LogoutSessionTimeout = TimeSpan.FromMinutes(1);
		private static readonly TimeSpan SSOShellSessionTimeout = TimeSpan.FromMinutes(1);
		private static readonly TimeSpan StateTransferSessionTimeout = TimeSpan.FromMinutes(1);
		#endregion

		#region Public Properties.
		/// <summary>
		/// A new random name is generated for each instance, so it differs across restarts and
		/// across instances.
		/// </summary>
		public string CurrentStateTransferParameterName { get; } = Base36Utility.CreateBase36Guid();
		#endregion

		#region Constructors.
		public DistributedSessionsCache(IDistributedCache distributedCache, IOptions<BriritorPresentationSessionServiceOptions> presentationSessionServiceOptions, IUserSessionStateFactory aSessionStateFactory, IUnauthorizedSessionStateFactory anUnauthorizedStateFactory, IUserSessionStateAccessorFactory userSessionStateAccessorFactory, IBriritorLoggerFactory loggerFactory, ISharedModelSourceAccessor sharedModelSource)
		{
			_distributedCache = distributedCache;
			// Reads .Value of the option, so a null sessionTimeout throws here at construction.
			_sessionTimeout = presentationSessionServiceOptions.Value.sessionTimeout.Value;
			_sessionStateFactory = aSessionStateFactory;
			_unauthorizedSessionStateFactory = anUnauthorizedStateFactory;
			_userSessionStateAccessorFactory = userSessionStateAccessorFactory;
			_logger = loggerFactory.CreateLogger<DistributedSessionsCache>(LogSubjects.Session);
			_sharedModelSource = sharedModelSource;
		}
		#endregion

		#region Methods.
		public async Task<IUserSessionStateAccessor> CreateUserSessionAsync(AlfaLoginInfo loginInfo)
		{
			IUserSessionState sessionState = await _sessionStateFactory.CreateAsync(loginInfo);
			IUserSessionStateAccessor sessionStateAccessor = _userSessionStateAccessorFactory.Create(sessionState, this);
			// The entry expires a fixed time after this write, not after the last read;
			// ResetSessionExpirationTime renews it.
			_distributedCache.Set(sessionState.SessionID, sessionStateAccessor, CreateOptions());
			return sessionStateAccessor;
		}

		private DistributedCacheEntryOptions CreateOptions()
		{
			// Absolute expiry relative to now: with a 20 minute timeout, an entry set at 10:00 is
			// gone at 10:20 unless it is set again.
			return new DistributedCacheEntryOptions() { AbsoluteExpirationRelativeToNow = _sessionTimeout };
		}

		public async Task<IUserSessionStateAccessor> GetUserSessionAsync(string aSessionId)
		{
			IUserSessionStateAccessor retUserSession = null;
			if(String.IsNullOrWhiteSpace(aSessionId))
			{
				//do nothing - return null
			}
			else if(_distributedCache.TryGetValue(aSessionId, out retUserSession))
			{
				// Wrapping in Task.FromResult only adapts the synchronous lookup to the async
				// signature.
				return await Task.FromResult(retUserSession);
			}

			// Also reached when the ID is blank or the key is missing.
			return null;
		}

		public void ResetSessionExpirationTime(string aSessionId, bool bUnlimited)
		{
			if(_distributedCache.TryGetValue(aSessionId, out object savedObject)) // lets decide whether it's session state or unauthorized state
			{
				if(savedObject is IUserSessionStateAccessor) // It's a user session state, so need to handle the limited case
				{
					if(bUnlimited)
					{
						// Set without options gives the entry no expiry of its own, so an
						// unlimited session stays until it is removed.
						_distributedCache.Set(aSessionId, savedObject);
					}
					else
					{
						_distributedCache.Set(aSessionId, savedObject, CreateOptions());
					}
				}
				else // It's an unauthorized session state, use the default configured session timeout
				{
					// Any other stored object gets the configured timeout, whatever the bUnlimited
					// argument says.
					_distributedCache.Set(aSessionId, savedObject, new DistributedCacheEntryOptions() { AbsoluteExpirationRelativeToNow = _sessionTimeout });
				}
			}
		}
		
		public void DeleteSession(string aSessionId)
		{
			if(!String.IsNullOrEmpty(aSessionId))
			{
				_distributedCache.Remove(aSessionId);
			}
		}
		
		public IUnauthorizedSessionState CreateLoginSession(string returnUrl)
		{
			IUnauthorizedSessionState loginSession = _unauthorizedSessionStateFactory.CreateLoginSession(returnUrl);
			_distributedCache.Set(loginSession.SessionID, loginSession, new DistributedCacheEntryOptions() { AbsoluteExpirationRelativeToNow = _sessionTimeout });
			return loginSession;
		}
		
		public IUnauthorizedSessionState CreateLogoutSession(BaseResponseModel logoutResponse)
		{
			IUnauthorizedSessionState logoutSession = _unauthorizedSessionStateFactory.CreateLogoutSession(logoutResponse);
			
			_distributedCache.Set(logoutSession.SessionID, logoutSession, new DistributedCacheEntryOptions() { AbsoluteExpirationRelativeToNow = LogoutSessionTimeout } );
			return logoutSession;
		}
		
		public IUnauthorizedSessionState CreateSingleSignOnShellSession(IUserSessionStateAccessor ssoSessionAccessor, string returnUrl)
		{
			IUnauthorizedSessionState ssoShellSession = _unauthorizedSessionStateFactory.CreateSingleSignOnShellSession(ssoSessionAccessor, returnUrl);
			
			_distributedCache.Set(ssoShellSession.SessionID, ssoShellSession, new DistributedCacheEntryOptions() { AbsoluteExpirationRelativeToNow = SSOShellSessionTimeout } );
			return ssoShellSession;
		}
		
		public IUnauthorizedSessionState CreateStateTransferSession(IUserSessionStateAccessor userSessionAccessor)
		{
			IUnauthorizedSessionState sessShort = _unauthorizedSessionStateFactory.CreateStateTransferSession(userSessionAccessor);
			_distributedCache.Set(sessShort.SessionID, sessShort, new DistributedCacheEntryOptions() { AbsoluteExpirationRelativeToNow = StateTransferSessionTimeout });
			return sessShort;
		}
		
		public IUnauthorizedSessionState GetUnauthorizedSession(string aSessionId)
		{
			// Reading an unauthorized session pushes its expiry out to the full session timeout.
			// This also stretches the one-minute logout, single sign-on and transfer entries.
			if(_distributedCache.TryGetValue(aSessionId, out IUnauthorizedSessionState retSession))
			{
				_distributedCache.Set(retSession.SessionID, retSession, new DistributedCacheEntryOptions() { AbsoluteExpirationRelativeToNow = _sessionTimeout });
			}
			return retSession;
		}
		
		public async Task<IUnauthorizedSessionState> GetAndDeleteUnauthorizedSession(string aSessionId)
		{
			// Takes the lock so that two concurrent callers cannot both get the same one-time
			// session; only the first gets a non-null value back.
			await _cacheLock.WaitAsync();
			try
			{
				if(_distributedCache.TryGetValue(aSessionId, out IUnauthorizedSessionState retSession) && retSession != null)
				{
					// We ignore _sessionTimeout in this deletion case.
					_distributedCache.Remove(retSession.SessionID);
				}
				return retSession;
			}
			finally
			{
				_cacheLock.Release();
			}
		}
		/// <summary>
		/// Both sessions must belong to the same browser ID, compared case-insensitively. The pair
		/// is stored under that browser ID, and the new session is also added to the user-name
		/// group.
		/// </summary>
		public async Task CreateGroupedSessions(IUserSessionStateAccessor userStateAccessorCur, IUserSessionStateAccessor userStateAccessorNew)
		{
			if(userStateAccessorCur == null || userStateAccessorCur.User == null ||
				userStateAccessorNew == null || userStateAccessorNew.User == null ||
				userStateAccessorCur.LoginInfo == null || (string.IsNullOrWhiteSpace(userStateAccessorCur.LoginInfo.UniqueBrowserID)) ||
				userStateAccessorNew.LoginInfo == null || (string.IsNullOrWhiteSpace(userStateAccessorNew.LoginInfo.UniqueBrowserID)))
			{
				throw new InvalidOperationException("CreateGroupedSessions called with invalid parameter values.");
			}

			if (!String.Equals(userStateAccessorCur.LoginInfo.UniqueBrowserID, userStateAccessorNew.LoginInfo.UniqueBrowserID, StringComparison.OrdinalIgnoreCase))
			{
				throw new InvalidOperationException("CreateGroupedSessions called with sessions for different identities.");
			}

			await _cacheLock.WaitAsync();
			try
			{
				// The set is loaded, changed and written back as a whole, so the lock is needed to
				// avoid losing a concurrent addition.
				if (!_distributedCache.TryGetValue(userStateAccessorCur.LoginInfo.UniqueBrowserID, out ISet<string> lstUserSessions))
				{
					lstUserSessions = new HashSet<string>();
				}

				//Sessions in the set are in MRU order - Check operation so that same window is not created many times (Workbench Flows)
				lstUserSessions?.Add(userStateAccessorCur.SessionID);
				lstUserSessions?.Add(userStateAccessorNew.SessionID);
				//The Guarded Session Set won't have sessions that don't have an Open Main Window - Update operation
				_distributedCache.Set(userStateAccessorCur.LoginInfo.UniqueBrowserID, lstUserSessions);
				CreateUserGroupedSessionInfo(userStateAccessorNew.User.Name, userStateAccessorNew.LoginInfo.UniqueBrowserID, userStateAccessorNew.SessionID);
			}
			finally
			{
				_cacheLock.Release();
			}
		}

		// This method should be called at the LAST stage of the session so that no process after this call uses the looked-up session there after.
		public async Task DeleteSessionFromCacheAndMarkForDisposal(string sSessionId)
		{
			if (String.IsNullOrEmpty(sSessionId))
				throw new InvalidOperationException("DeleteSessionFromCacheAndMarkForDisposal called with null or empty session ID");
			
			await _cacheLock.WaitAsync();
			try
			{
				// A missing entry means a concurrent call already removed the session; returning
				// keeps this idempotent.
				if (!_distributedCache.TryGetValue(sSessionId, out IUserSessionStateAccessor userSessionAccessor) || userSessionAccessor == null)
				{
					//Session was already removed - nothing else to do.
					return;
				}

				//Setting flag to mark disposal
				userSessionAccessor.IsMarkedForDisposal = true;
				// The browser ID is read before the entry is removed, because the accessor is the
				// only source of it.
				string uniqueBrowserID = userSessionAccessor.LoginInfo.UniqueBrowserID;
				_distributedCache.Remove(sSessionId); //can use the distributed session grouping now

				if(!_distributedCache.TryGetValue(uniqueBrowserID, out ISet<string> sessionSet))
				{
					//no sessions grouped for this client - nothing else to do
					return;
				}
			
				//remove session from session set
				sessionSet.Remove(sSessionId);
				// The browser's group key goes with it: the sessions left in it are marked for
				// disposal below, so the browser's stored session hands none of them on.
				_distributedCache.Remove(uniqueBrowserID);
				if(sessionSet.Count == 0)
				{
					return;
				}
			
				//mark the rest of the sessions for diposal - doing now to avoid deadlock possibilities when the session is called to dispose (async delete session task) and its own mark dispose is called by another session. 
				foreach (var sqmSession in sessionSet.Select(sid => _distributedCache.Get(sid)).OfType<IUserSessionStateAccessor>())
				{
					sqmSession.IsMarkedForDisposal = true;
				}
			}
			finally
			{
				_cacheLock.Release();
			}
		}
		
		public async Task<(bool bSuccess, string sMessage)> ResetUserPasswordAsync(string aSessionId, string sUserName)
		{
			// Only the user name is passed on; aSessionId is not used.
			return await _sessionStateFactory.CreateResetPasswordAsync(sUserName);
		}

		public void CreateBrowserSessionInfo(string aBrowserID, string sUserSessionID)
		{
			if(string.IsNullOrWhiteSpace(aBrowserID) || string.IsNullOrWhiteSpace(sUserSessionID))
			{
				return;
			}
			
			ISet<string> lstSessions = new HashSet<string>();
			lstSessions.Add(sUserSessionID);
			// Replaces any existing set for this browser with a single session, so earlier members
			// are dropped.
			_distributedCache.Set(aBrowserID, lstSessions, CreateOptions());
		}

		private bool TryFetchingBrowserSessions(string browserSpecificID, out ISet<string> lstSessions)
		{
			return _distributedCache.TryGetValue(browserSpecificID, out lstSessions);
		}

		public string GetBrowserSessionInfo(string aBrowserID)
		{
			if(String.IsNullOrEmpty(aBrowserID))
			{
				return String.Empty;
			}

			if (TryFetchingBrowserSessions(aBrowserID, out ISet<string> lstSessions))
				return lstSessions.First(); // return last accessed session (from set)
			else
				return String.Empty;
			
		}
		
		public void CreateUserGroupedSessionInfo(string UserID, string aBrowserID, string sSessionID)
		{
			if (string.IsNullOrWhiteSpace(aBrowserID) || string.IsNullOrWhiteSpace(UserID) || string.IsNullOrWhiteSpace(sSessionID))
			{
				return;
			}

			// User keys are upper-cased and trimmed, so "alice " and "ALICE" share one group. The
			// same normalisation must be applied wherever the key is read.
			UserID = UserID.ToUpper().Trim();

			if(!_distributedCache.TryGetValue(UserID, out ISet<string> lstUserSessions) || lstUserSessions == null)
			{
				lstUserSessions = new HashSet<string>();
			}
			
			//Sessions in the set are in MRU order - Check operation so that same window is not created many times (Workbench Flows)
			lstUserSessions.Add(aBrowserID);
			// The set mixes browser IDs and session IDs. Deleting a user group therefore also
			// removes the browser group entries.
			lstUserSessions.Add(sSessionID);
			//The Guarded Session Set won't have sessions that don't have an Open Main Window - Update operation
			_distributedCache.Set(UserID, lstUserSessions, CreateOptions());
		}
		
		public void ClearUserIDBasedSessions(string UserID, string aBrowserID)
		{
			if(string.IsNullOrWhiteSpace(UserID))
			{
				return;
			}
			
			UserID = UserID.ToUpper().Trim();

			if(!_distributedCache.TryGetValue(UserID, out ISet<string> lstUserSessions) || lstUserSessions == null)
			{
				return;
			}

			// Removes every member key, but leaves the user key itself in the cache. aBrowserID is
			// not used.
			lstUserSessions.DoForEach((item)=>
			{
				DeleteSession(item);
			});
		}
		
		public void ResetContentAreaDefinitionInSharedModelSource(AlfaObjectViewDef aDef)
		{
			if(aDef == null || AlfaReference.IsNullOrEmpty(aDef.Reference))
				return;
			
			_sharedModelSource.ReinitializeModelSourceObjectDefinition(aDef);
		}

		public void ClearDetachedProfileBasedSessions(AlfaReference profileRef, string UserID, string aBrowserID)
		{
			if(AlfaReference.IsNullOrEmpty(profileRef))
			{
				return;
			}

			if(string.IsNullOrWhiteSpace(UserID))
			{
				return;
			}

			UserID = UserID.ToUpper().Trim();

			if(!_distributedCache.TryGetValue(UserID, out ISet<string> lstUserSessions) || lstUserSessions == null)
			{
				return;
			}
			
			// All the detached sessions for this user id are cleared - we don't attempt to analyze which ones have become actually detached
			lstUserSessions.DoForEach((item)=>
			{
				DeleteSession(item);
			});
		}
		
		public async Task ValidateUserSessionAsync(IUserSessionStateAccessor userSession, string browserSpecificID)
		{
			if(String.IsNullOrEmpty(browserSpecificID))
				throw new UserSessionValidationException(Tr.Translate("The request is invalid."));

			// userSession is dereferenced here, so the later null check cannot help a null
			// argument.
			string sSid = userSession.SessionID;
			// A browser ID that equals the session ID is rejected as invalid.
			if(browserSpecificID.Equals(sSid))
				throw new UserSessionValidationException(Tr.Translate("The request is invalid."));

			await _cacheLock.WaitAsync();
			try
			{
				if (!TryFetchingBrowserSessions(browserSpecificID, out ISet<string> lstSessions))
				{
					if (userSession != null && !String.IsNullOrWhiteSpace(userSession.SessionID))
					{
						// Sync this session's disposal and fire dispose immediately.
						DeleteSession(userSession.SessionID);

						if (_logger.IsEnabled(LogLevel.Trace))
							_logger.LogTrace("Disposing expired user session when browser sessionID removed already : " + userSession.SessionID + " - " + browserSpecificID);
					}

					throw new AlfaException(BizAttachedFrameworkErrors.ERR_SESS_FAIL_VALIDATION);
				}

				// The session must be a member of this browser's group; otherwise validation fails
				// without deleting anything.
				if (!lstSessions.Contains(sSid))
				{
					// Don't purge from cache since the session wasn't reached - let the core session always cleanup its own session.
					throw new AlfaException(BizAttachedFrameworkErrors.ERR_SESS_FAIL_VALIDATION);
				}
			}
			finally
			{
				_cacheLock.Release();
			}
		}
		#endregion
	}
}
