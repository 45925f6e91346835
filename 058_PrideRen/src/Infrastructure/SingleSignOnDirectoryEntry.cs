using System;
using System.Collections.Concurrent;

namespace PrideRen.Infrastructure
{
	/// <summary>
	/// E.g. cache the SSO mappings between an application session and a session on an Identity Provider
	/// </summary>	
	public class SingleSignOnDirectoryEntry
	{
		/// <summary>
		/// Set once, when the entry is constructed. It is UTC so the age of an entry can be
		/// compared across servers.
		/// </summary>
		public DateTime CreationTimeUTC { get; } = DateTime.UtcNow;
		/// <summary>
		/// Stays the same after initialization, so an entry can be shared safely between readers of
		/// a concurrent collection.
		/// </summary>
		public string ApplicationSessionID { get; init; }
		public string ProviderSSOSessionID { get; init; }
		public string ProviderSLOSessionID { get; init; }
		public string UserID { get; init; }
	}    
}
