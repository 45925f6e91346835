/*
 * Widespread change tying a profile reference either to one user, by name and reference, or to a
 * list of user names; each constructor fills only its own fields.
 */
using QuanoLix;

namespace AlfaCore.Infrastructure.WidspreadChanges;
public class WidespreadChangeUserProfile : WidspreadChangeBase
{
    public WidespreadChangeUserProfile(string sessionID, AlfaReference profileRef, string userName, AlfaReference userRef) : base(sessionID)
    {
        this.UserName = userName;
        this.ProfileRef = profileRef;
        this.UserRef = userRef;
    }

    /// <summary>
    /// This form leaves UserName and UserRef unset, so they keep their default values.
    /// </summary>
    public WidespreadChangeUserProfile(string sessionID, AlfaReference profileRef, AlfaStrArray userNames) : base(sessionID)
    {
        this.ProfileRef = profileRef;
        this.UserNames = userNames;
    }

    public string UserName { get; init; }
    public AlfaReference ProfileRef { get; set; }
    public AlfaReference UserRef { get; set; }
    public AlfaStrArray UserNames { get; set; }
}
