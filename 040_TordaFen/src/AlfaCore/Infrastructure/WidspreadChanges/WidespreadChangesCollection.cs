using System;
using System.Collections.Generic;

namespace AlfaCore.Infrastructure.WidspreadChanges
{
    /// <summary>
    /// The widespread changes of the classic web application, kept for the whole process with the
    /// time they were added, so that each request of the session that made a change can find it
    /// by its session ID (the user manager adds them through IWidespreadChangesCollection, where
    /// the host registers this class).
    /// </summary>
    public class WidespreadChangesCollection : IWidespreadChangesCollection
    {
        private static readonly List<(WidspreadChangeBase Change, DateTime Added)> changes = new List<(WidspreadChangeBase, DateTime)>();

        public void Add(WidspreadChangeBase changed)
        {
            lock (changes)
                changes.Add((changed, DateTime.Now));
        }

        public bool TryTake(out WidspreadChangeBase changed)
        {
            lock (changes)
            {
                changed = null;
                if (changes.Count == 0)
                    return false;
                changed = changes[0].Change;
                changes.RemoveAt(0);
                return true;
            }
        }

        /// <summary>
        /// Drops the changes older than aTimeoutMinutes (the session timeout): no session that
        /// could still look for them is alive.
        /// </summary>
        public static void RemoveOldEntries(int aTimeoutMinutes)
        {
            DateTime limit = DateTime.Now.AddMinutes(-aTimeoutMinutes);
            lock (changes)
                changes.RemoveAll(c => c.Added < limit);
        }

        /// <summary>
        /// The changes made by the session aSessionId, oldest first.
        /// </summary>
        public static List<WidspreadChangeBase> FindWidespreadChangesBySessionId(string aSessionId)
        {
            lock (changes)
                return changes.FindAll(c => c.Change.SessionID == aSessionId).ConvertAll(c => c.Change);
        }

        public static void RemoveFromWidespreadChangesBySessionId(string aSessionId)
        {
            lock (changes)
                changes.RemoveAll(c => c.Change.SessionID == aSessionId);
        }
    }
}
