using QuanoLix;

namespace TordaFen.Infrastructure.WidspreadChanges;
/// <summary>
/// Change that records profile assignments. One constructor fills UserName and UserRef, the other
/// fills UserNames; the fields the chosen constructor leaves out stay null.
/// </summary>
public class WidespreadChangeUserProfile : WidspreadChangeBase
{
    public WidespreadChangeUserProfile(string sessionID, TorlafenReference profileRef, string userName, TorlafenReference userRef) : base(sessionID)
    {
        this.UserName = userName;
        this.ProfileRef = profileRef;
        this.UserRef = userRef;
    }

    public WidespreadChangeUserProfile(string sessionID, TorlafenReference profileRef, TorlafenStrArray userNames) : base(sessionID)
    {
        this.ProfileRef = profileRef;
        this.UserNames = userNames;
    }

    public string UserName { get; init; }
    public TorlafenReference ProfileRef { get; set; }
    public TorlafenReference UserRef { get; set; }
    public TorlafenStrArray UserNames { get; set; }
}
