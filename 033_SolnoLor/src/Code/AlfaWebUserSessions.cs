/*
 * Tracks the active user sessions in a concurrent dictionary keyed by session ID. Each session is
 * wrapped in an AlfaWebUserSession, which carries a logout request flag, a reason and a user name
 * alongside the session state. Adds and removals take LockObject, while lookups, Contains and
 * enumeration read the dictionary without it.
 */
namespace SolnoLor.Code
{
  using System.Web.SessionState;

  using QuanoLix;
  using ZendeLin;
  using System.Collections.Concurrent;
  using System.Collections.Generic;

  /// <summary>
  /// class to maintain the list of the active user session
  /// </summary>
  public class AlfaWebUserSession
  {
    public string SessionId { get { return session.SessionID; } }
    public bool LogoutRequested { get; set; } = false;
    public string LogoutReason { get; set; } = "";
    public string SessionUserName { get; set; } = null;
    public QuanoLix.IAlfaSessionState Session { get { return session; } }
    private QuanoLix.IAlfaSessionState session = null;

    public AlfaWebUserSession(QuanoLix.IAlfaSessionState aSession)
    {
      session = aSession;
    }
  }

  public class AlfaWebUserSessions : System.Collections.Generic.IEnumerable<AlfaWebUserSession>
  {
    /// <summary>
    /// Public so that callers can run their own multi-step work on the same lock that AddSession
    /// and RemoveSession take.
    /// </summary>
    public object LockObject = new object();
    private readonly ConcurrentDictionary<string, AlfaWebUserSession> _webUserSessions = new ConcurrentDictionary<string, AlfaWebUserSession>();

    public void AddSession(QuanoLix.IAlfaSessionState aSession)
    {
      lock (LockObject)
      {
        // TryAdd keeps the first entry for a session ID, so adding the same ID again leaves the
        // existing wrapper and its logout state in place.
        _webUserSessions.TryAdd(aSession.SessionID, new AlfaWebUserSession(aSession));
      }
    }

    public AlfaWebUserSession this[string key]
    {
      get
      {
        AlfaWebUserSession session;
        // Returns null rather than throwing when no session has that ID.
        return _webUserSessions.TryGetValue(key, out session) ? session : null;
      }
    }

    /// <summary>
    /// Remove the session from the list
    /// </summary>
    /// <param name="sessionID"></param>
    public void RemoveSession(string sessionID)
    {
      lock (LockObject)
      {
        AlfaWebUserSession s;
        _webUserSessions.TryRemove(sessionID, out s);
      }
    }

    public bool Contains(string sessionId) => _webUserSessions.ContainsKey(sessionId);

    public System.Collections.Generic.IEnumerator<AlfaWebUserSession> GetEnumerator() => _webUserSessions.Values.GetEnumerator();

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => ((System.Collections.IEnumerable)_webUserSessions.Values).GetEnumerator();
  }
}
