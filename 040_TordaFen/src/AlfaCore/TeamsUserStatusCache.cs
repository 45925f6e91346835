using System;
using System.Collections.Generic;

namespace AlfaCore
{
    /// <summary>
    /// The last known Microsoft Teams presence of each user (keyed by the Teams sign-in name), with
    /// the time it was read, so the presence is asked for again only when it is older than the
    /// refresh interval. Shared by all sessions of the process.
    /// </summary>
    public class TeamsUserStatusCache
    {
        private readonly Dictionary<string, KeyValuePair<string, DateTime>> statuses = new Dictionary<string, KeyValuePair<string, DateTime>>(StringComparer.OrdinalIgnoreCase);
        private readonly object statusLock = new object();

        /// <summary>
        /// The cached presence of the user, or null when there is none or it is older than
        /// refreshSeconds (then the caller reads it again and calls Update).
        /// </summary>
        public string GetUserStatus(string aUser, int refreshSeconds)
        {
            if (string.IsNullOrEmpty(aUser))
                return null;
            lock (statusLock)
            {
                KeyValuePair<string, DateTime> entry;
                if (!statuses.TryGetValue(aUser, out entry))
                    return null;
                if ((DateTime.UtcNow - entry.Value).TotalSeconds > refreshSeconds)
                {
                    statuses.Remove(aUser);
                    return null;
                }
                return entry.Key;
            }
        }

        /// <summary>
        /// Stores the presence just read for the user; an empty status removes the user's entry.
        /// </summary>
        public void Update(string aUser, string aStatus)
        {
            if (string.IsNullOrEmpty(aUser))
                return;
            lock (statusLock)
            {
                if (string.IsNullOrEmpty(aStatus))
                    statuses.Remove(aUser);
                else
                    statuses[aUser] = new KeyValuePair<string, DateTime>(aStatus, DateTime.UtcNow);
            }
        }
    }
}
