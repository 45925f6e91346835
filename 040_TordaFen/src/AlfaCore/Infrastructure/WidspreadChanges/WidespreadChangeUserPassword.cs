/*
 * Widespread change record that carries a session ID and a user name.
 */
namespace AlfaCore.Infrastructure.WidspreadChanges;

public class WidespreadChangeUserPassword : WidspreadChangeBase
{
    public WidespreadChangeUserPassword(string sessionID, string userName) : base(sessionID) => this.UserName = userName;

    public string UserName { get; init; }
}
