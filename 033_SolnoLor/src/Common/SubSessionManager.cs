/*
 * Keeps the sub-sessions of one ASP.NET session in a Hashtable keyed by uid, and stores itself in
 * session state under "SubSessionManager" through static helpers. CreateNewSubSession runs Init
 * before registering, so a sub-session whose Init throws is never stored. Removal either disposes
 * the sub-session or only unregisters it, and Dispose logs out and disposes every entry before
 * emptying the table.
 */
using System.Collections;

using AlfaCore;
using PrideRen;
using QuanoLix;


namespace SolnoLor.Common
{
    /// <summary>
    /// Summary description for SubSessionManager
    /// </summary>
    public class SubSessionManager
    {
        IAlfaSessionState session = null;
        protected Hashtable subSessions = new Hashtable();

        public SubSessionManager(IAlfaSessionState aSession)
        {
            session = aSession;
        }
        public static SubSessionManager GetFromSession(IAlfaSessionState aSession)
        {
            // Returns null when nothing is stored under the key; the cast throws if a different
            // type is stored there.
            return (SubSessionManager)aSession["SubSessionManager"];
        }
        public static void SaveToSession(IAlfaSessionState aSession, SubSessionManager aMngr)
        {
            aSession["SubSessionManager"] = aMngr;
        }

        public static void RemoveFromSession(IAlfaSessionState aSession)
        {
            aSession.Remove("SubSessionManager");
        }

        public SubSession CreateNewSubSession(ContentProvider aContentProvider, string anUid, AppClientType aClientType)
        {
            SubSession res = new SubSession(session, anUid);
            res.Init(aContentProvider, aClientType);
            res.IsNew = true;

            // A uid that is already present replaces the earlier entry without disposing it.
            subSessions[res.Uid] = res;

            return res;
        }

        public SubSession FindSubSession(string anUid)
        {
            SubSession res = (SubSession)subSessions[anUid];
            return res;
        }

        public Hashtable SubSessions { get { return subSessions; } }

        public void Dispose()
        {
            IDictionaryEnumerator subS = subSessions.GetEnumerator();
            while (subS.MoveNext())
            {
                SubSession ss = (SubSession)subS.Value;
                ss.LogoutUser();
                ss.Dispose();
            }
            SubSessions.Clear();
        }

        public void DisposeSubSession(SubSession aSubSession)
        {
            subSessions.Remove(aSubSession.Uid);
            aSubSession.Dispose();
        }

        public void RemoveSubsession(SubSession aSubSession)
        {
            subSessions.Remove(aSubSession.Uid);
        }

        public void ChangeSubSessionUid(SubSession aSubSession)
        {
            // Removes the entry under the old uid and reinserts it under the new one, so later
            // lookups by the old uid return null.
            subSessions.Remove(aSubSession.Uid);
            aSubSession.CreateNewUid();
            subSessions[aSubSession.Uid] = aSubSession;
        }
        public void ReplaceMainModelSource(AlfaModelSource aMS)
        {
            // Forwards to each sub-session, and only those with web model sources change.
            IDictionaryEnumerator subS = subSessions.GetEnumerator();
            while (subS.MoveNext())
            {
                SubSession ss = (SubSession)subS.Value;
                ss.ReplaceMainModelSource(aMS);
            }
        }
    }
}
