using QuanoLix;

namespace Briritor.Extensions.Core.DCT
{
    /// <summary>
    /// A role of an object held by a person: the role object and the person.
    /// </summary>
    public class PersonRoleInfo
    {
        public AlfaReference RoleRef { get; set; } = new AlfaReference();

        public AlfaReference PersonRef { get; set; } = new AlfaReference();
    }
}
