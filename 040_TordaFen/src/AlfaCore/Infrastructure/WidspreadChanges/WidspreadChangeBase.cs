/*
 * Base for widespread change records, holding the session ID each one was created with.
 */
namespace AlfaCore.Infrastructure.WidspreadChanges;

public abstract class WidspreadChangeBase
{
    public WidspreadChangeBase(string sessionID)
    {
        SessionID = sessionID;
    }

    public string SessionID { get; init; }
}
