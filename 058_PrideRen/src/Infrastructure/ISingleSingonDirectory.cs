/*
 * Declares a directory that links application session IDs, single sign-on provider session IDs and
 * user identifiers, so that entries can be found or removed starting from any one of them.
 */
using System.Collections.Generic;

namespace PrideRen.Infrastructure
{
    public interface ISingleSingonDirectory
    {
        void AddEntry(string applicationSession, string signOnProviderSession, string userIdentifier);

        void Update(string idpSSOId, string idpSLOId, string userIdentifier);

        SingleSignOnDirectoryEntry RemoveEntryBySignOnProviderSession(string signOnProviderSession);

        SingleSignOnDirectoryEntry InitiateEntryRemovalByApplicationSession(string applicationSession);

        /// <summary>
        /// Returns a sequence because one user identifier can match several removed entries.
        /// </summary>
        IEnumerable<SingleSignOnDirectoryEntry> RemoveEntriesByUserIdentity(string userIdentifier);

        string FindUserIDFromProviderSession(string signonProviderSession);
        void AddUserNameIdSession(string userID, string SSOSessionID);
    }
}
