/*
 * After an instance whose class descends from ArtifactAuthorized is created, the current user's
 * Position is mapped to user groups, and each group is related to the new instance as
 * ResponsibleUserGroups. The method returns false on every path.
 */
using QuanoLix;
using AlfaCore;

namespace Briritor.CustomCode.IXVIVAN;

public class IXVIVANSolutionHandler : AlfaExecutable
{
    public bool AfterCreateInstance(AlfaInstance anInst)
    {
        if (!anInst.Class.HasParent("ArtifactAuthorized"))
        {
            return false;
        }

        if (_map == null)
        {
            // The map is static, so all handlers share it and it is built once from configuration;
            // lookups also lock on the type.
            lock (typeof(IXVIVANSolutionHandler))
            {
                _map = new IXVIVANUserGroupMap();
                _map.Init(Cntx);
            }
        }

        var user = Cntx.GetCurrentUser();
        var position = Cntx.GetStrValue(user.Reference, "Position");

        AlfaRefArray userGroups;
        lock (typeof(IXVIVANSolutionHandler))
        {
            userGroups = _map.GetUserGroups(position);
        }

        for (var i = 0; i < userGroups.Count; i++)
        {
            Cntx.AddRelation(anInst.Reference, "ResponsibleUserGroups", userGroups[i]);
        }

        return false;
    }

    public virtual void AfterDeleteInstance(AlfaReference aRef)
    {
    }

    private static IXVIVANUserGroupMap _map;
}
