/*
 * Keeps a lock-guarded registry of AlfaSessionData keyed by the new session id, with add, lookup,
 * removal, membership test and enumeration. Lookup, removal and membership swallow exceptions,
 * returning null or false instead of throwing.
 */
using System.Collections;
using System.Collections.Generic;
using SolnoLor.Common;

namespace SolnoLor.Code
{
    public class AlfaWebSessions : IEnumerable<AlfaSessionData>
    {
        private readonly Dictionary<string, AlfaSessionData> _webSessions =
            new Dictionary<string, AlfaSessionData>();

        /// <summary>
        /// Static, so one lock is shared by every instance of the class, not just this registry.
        /// </summary>
        private static readonly object LockObject = new object();

        public void AddSession(string oldSessionId, string newSessionId,SubSessionManager mngr,string alfaid,string secureToken)
        {
            // The check and the add run under the same lock, so two callers can't both add the same key.
            lock (LockObject)
            {
                // Contains takes the same lock again, which works because Monitor locks are
                // reentrant. A duplicate id is ignored and the existing entry is kept.
                if (!this.Contains(newSessionId) )
                {
                    var sessionData = new AlfaSessionData(oldSessionId, newSessionId, mngr, alfaid, secureToken);
                    this._webSessions.Add(newSessionId, sessionData);
                }
            }
        }

        public AlfaSessionData this[string key]
        {
            get
            {
                // A missing key throws KeyNotFoundException and a null key throws
                // ArgumentNullException. Both are caught and become null, so callers must check
                // for null.
                try {
                    lock (LockObject)
                    {
                        return this._webSessions[key];
                    }

                }
                catch (System.Exception)
                {
                    return null;
                }
            }
        }

 

        public void RemoveSession(string sessionId)
        {
            lock (LockObject)
            {
                try
                {
                    // Removing an absent key just returns false. The catch swallows the exception
                    // from a null key.
                    this._webSessions.Remove(sessionId);
                }
                catch (System.Exception)
                {
                }
            }
        }

        public bool Contains(string sessionId)
        {
            lock ( LockObject)
            {
                try
                {
                    
                    // A null key throws here, and the catch turns it into false.
                    return this._webSessions.ContainsKey(sessionId);
                }
                catch (System.Exception)
                {
                    return false;
                }
            }
        }

        public IEnumerator<AlfaSessionData> GetEnumerator()
        {
            lock (LockObject)
            {
                // The values are copied under the lock, so iteration works on a snapshot that a
                // concurrent add or remove does not change.
                return new List<AlfaSessionData>(this._webSessions.Values).GetEnumerator();
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }
    }
}
