/*
 * Holds the two session identifiers of a session switch, together with the sub-session manager,
 * the alfaid and the secure token that belong to it; each value is set once and read through a
 * property.
 */
namespace SolnoLor.Code
{
  using SolnoLor.Common;

  public class AlfaSessionData
  {
    private readonly SubSessionManager _mngr;
    private readonly string _alfaid;
    private readonly string _secureToken;
    private readonly string _oldSessionId;
    private readonly string _newSessionId;

    public string OldSessionId { get { return _oldSessionId; } }

    public string NewSessionId { get { return _newSessionId; } }

    public SubSessionManager Manager { get { return _mngr; } }

    public string AlfaId { get { return _alfaid; } }

    public string SecureToken { get { return _secureToken; } }

    /// <summary>
    /// Stores the arguments as given; none of them is checked for null.
    /// </summary>
    public AlfaSessionData(string oldSessionId, string newSessionId, SubSessionManager mngr, string alfaid, string secureToken)
    {
      _oldSessionId = oldSessionId;
      _newSessionId = newSessionId;
      _mngr = mngr;
      _alfaid = alfaid;
      _secureToken = secureToken;
    }
  }
}
