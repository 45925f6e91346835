using QuanoLix;

namespace Briritor.Extensions.Core.DCT
{
    /// <summary>
    /// A role of an object held by an organisational unit: the role object and the unit.
    /// </summary>
    public class OrgRoleInfo
    {
        public AlfaReference RoleRef { get; set; } = new AlfaReference();

        public AlfaReference OrgRef { get; set; } = new AlfaReference();
    }
}
