/*
 * Keeps an in-memory directory of single sign-on sessions in an IMemoryCache, so a session can be
 * found by its application session ID, by its sign-on provider session ID or by user ID. Each
 * entry built by AddEntry is stored under two keys, one from each session ID with the per-instance
 * random string added, and also appended to a list kept under the raw user ID. These items get no
 * expiry. Removal by application session only schedules a one-hour expiry, and the eviction
 * callback then clears the provider key and the user-list item. A one-slot semaphore guards every
 * read-modify-write of the per-user lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using QuanoLix;
using QuanoLix.Cryptography;
using QuanoLix.Logging;
using MibeNor.Factories;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Logging;

namespace PrideRen.Infrastructure;

internal class DefaultSingleSingonDirectory : ISingleSingonDirectory
{
	public DefaultSingleSingonDirectory(IBriritorLoggerFactory loggerFactory, IMemoryCache memoryCache)
	{
		_memoryCache = memoryCache;
		_logger = loggerFactory.CreateLogger<DefaultSingleSingonDirectory>(LogSubjects.Audit);
	}

	/// <summary>
	/// Create a combined key from the random string combined with the application SSO session ID.
	/// This way the application session will have a key that is unique to this application.
	/// </summary>
	/// <param name="applicationSessionID">The application session ID.</param>
	/// <returns>A new key</returns>
	private string GetKeyByApplication(string applicationSessionID) => $"{_disambiguator}:{applicationSessionID}";

	/// <summary>
	/// Create a combined key from the random string combined with the sign on provider session ID.
	/// This way the provider session will have a key that is unique to this application.
	/// </summary>
	/// <param name="providerSessionID">The sign on provider session ID.</param>
	/// <returns>A new key</returns>
	private string GetKeyByProvider(string providerSessionID) => $"{providerSessionID}:{_disambiguator}";

	public void AddEntry(string applicationSession, string signOnProviderSession, string userIdentifier)
	{
		// The same entry object goes under both session keys and into the user list, but later
		// removal from the list matches on the two session IDs rather than on the object
		// reference.
		var entry = new SingleSignOnDirectoryEntry
		{
			ApplicationSessionID = applicationSession,
			ProviderSSOSessionID = signOnProviderSession,
			UserID = userIdentifier
		};
		var options = CreateStandardOptions();
		_memoryCache.Set(GetKeyByApplication(applicationSession), entry, options);
		_memoryCache.Set(GetKeyByProvider(signOnProviderSession), entry, options);
		AddEntryByUserID(entry);
	}

	/// <summary>
	/// The entry built here has no application session ID and is only appended to the user list, so
	/// it cannot be found through either session key.
	/// </summary>
	public void Update(string idpSSOId, string idpSLOId, string userIdentifier)
	{
		var entry = new SingleSignOnDirectoryEntry
		{
			ProviderSSOSessionID = idpSSOId,
			ProviderSLOSessionID = idpSLOId,
			UserID = userIdentifier
		};
		AddEntryByUserID(entry);
	}

	/// <summary>
	/// NeverRemove keeps the item through memory compaction, and with no expiry set it stays until
	/// code removes it.
	/// </summary>
	private MemoryCacheEntryOptions CreateStandardOptions() => new()
	{
		Priority = CacheItemPriority.NeverRemove
	};

	/// <summary>
	/// A dedicated type lets the typed TryGetValue calls match only lists stored by this class
	/// under a user ID key.
	/// </summary>
	private sealed class UserEntries
		: List<SingleSignOnDirectoryEntry>
	{
	}

	private void AddEntryByUserID(SingleSignOnDirectoryEntry entry)
	{
		var userID = entry.UserID!;
		// The cached list is mutated in place, so adds and removes must be serialized; Wait blocks
		// the calling thread.
		_userIDAccessorLock.Wait();
		try
		{
			if (_memoryCache.TryGetValue(userID, out UserEntries? entries))
			{
				// Appending to the cached list needs no second Set. Nothing checks for duplicates,
				// so adding the same sessions twice gives two list items.
				entries!.Add(entry);
				return;
			}
			_memoryCache.Set(userID, new UserEntries { entry }, CreateStandardOptions());
		}
		finally
		{
			_userIDAccessorLock.Release();
		}
	}

	/// <summary>
	/// The callback is static and gets the directory through the state passed at registration. Only
	/// expiry starts cleanup, so a Remove or a replacing Set on the key does nothing here.
	/// </summary>
	private static void RemovedEntryCallback(object key, object? value, EvictionReason reason, object? state)
	{
		if (reason == EvictionReason.Expired && state is not null && value is SingleSignOnDirectoryEntry entry)
		{
			var map = (DefaultSingleSingonDirectory)state;
			map.RemoveResidualEntries(entry);
		}
	}

	private void RemoveResidualEntries(SingleSignOnDirectoryEntry entry)
	{
		// The application key needs no removal because its expiry is what called this method.
		_memoryCache.Remove(GetKeyByProvider(entry.ProviderSSOSessionID!));
		RemoveEntryFromUserSessions(entry);
	}

	private void RemoveEntryFromUserSessions(SingleSignOnDirectoryEntry entry)
	{
		_userIDAccessorLock.Wait();
		try
		{
			var appSession = entry.ApplicationSessionID;
			var provSession = entry.ProviderSSOSessionID;
			if (_memoryCache.TryGetValue(entry.UserID!, out UserEntries? entries))
			{
				// Only the first item matching both session IDs is removed.
				int idx = entries!.FindIndex(e => e.ApplicationSessionID == appSession && e.ProviderSSOSessionID == provSession);
				if (idx >= 0)
					entries.RemoveAt(idx);
				// An emptied list is dropped so the user ID key does not stay in the cache.
				if (entries.Count == 0)
					_memoryCache.Remove(entry.UserID!);
			}
		}
		finally
		{
			_userIDAccessorLock.Release();
		}
	}


	public SingleSignOnDirectoryEntry? InitiateEntryRemovalByApplicationSession(string applicationSession)
	{
		var key = GetKeyByApplication(applicationSession);
		if (_memoryCache.TryGetValue(key, out SingleSignOnDirectoryEntry? entry))
		{
			// The entry is stored again under the same key with a one-hour absolute expiry and the
			// eviction callback. It stays readable until then, and its other keys are cleared only
			// when the cache evicts it as expired.
			var options = new MemoryCacheEntryOptions
			{
				AbsoluteExpirationRelativeToNow = TimeSpan.FromHours(1)
			}.RegisterPostEvictionCallback(RemovedEntryCallback, this);
			_memoryCache.Set(key, entry!, options);
			return entry!;
		}
		return null;
	}

	/// <summary>
	/// The whole list leaves the cache and is handed to the caller. The session-keyed copies of
	/// these entries stay in the cache.
	/// </summary>
	public IEnumerable<SingleSignOnDirectoryEntry> RemoveEntriesByUserIdentity(string userIdentifier)
	{
		_userIDAccessorLock.Wait();
		try
		{
			if (_memoryCache.TryGetValue(userIdentifier, out UserEntries? entries))
			{
				_memoryCache.Remove(userIdentifier);
				return entries!;
			}
			return [];
		}
		finally
		{
			_userIDAccessorLock.Release();
		}
	}

	public SingleSignOnDirectoryEntry? RemoveEntryBySignOnProviderSession(string signOnProviderSession)
	{
		var key = GetKeyByProvider(signOnProviderSession);
		if (_memoryCache.TryGetValue(key, out SingleSignOnDirectoryEntry? entry))
		{
			_memoryCache.Remove(key);

			var appSession = entry!.ApplicationSessionID;
			// Removing the application key also discards any pending expiry set by
			// InitiateEntryRemovalByApplicationSession. The callback then sees a Removed reason
			// and ignores it, so cleanup does not run twice.
			_memoryCache.Remove(GetKeyByApplication(appSession));
			RemoveEntryFromUserSessions(entry);
			return entry;
		}
		return null;
	}

	public void AddUserNameIdSession(string userID, string SSOSessionID)
	{
		if (string.IsNullOrWhiteSpace(userID) || string.IsNullOrWhiteSpace(SSOSessionID))
			return;

		var key = GetKeyByApplication(SSOSessionID);
		// A plain string with default options is stored here, under the same key form that
		// AddEntry uses for entry objects.
		_memoryCache.Set(key, userID);
	}

	public string FindUserIDFromProviderSession(string signonProviderSession)
	{
		var key = GetKeyByApplication(signonProviderSession);
		// The typed lookup fails when the key holds an entry object instead of a string, so that
		// case also returns an empty string.
		if (_memoryCache.TryGetValue(key, out string? userID))
			return userID!;
		return string.Empty;
	}

	public void RemoveProviderSession(string signonProviderSession)
	{
		var key = GetKeyByApplication(signonProviderSession);
		// Only a string value is removed, so an entry object stored under the same key is left in
		// place.
		if (!_memoryCache.TryGetValue(key, out string? _))
			return;
		_memoryCache.Remove(key);
	}
	private readonly IMemoryCache _memoryCache;
	private readonly ILogger _logger;
	/// <summary>
	/// Generated once per instance, so two directories sharing one cache build different keys for
	/// the same session ID.
	/// </summary>
	private readonly string _disambiguator = Base36Utility.CreateBase36Guid();
	private readonly SemaphoreSlim _userIDAccessorLock = new SemaphoreSlim(1, 1);
}
