/*
 * Decides whether a role type may hold several values, from its trait flags.
 */
using QuanoLix;

namespace AlfaCore.ClassModel
{
    public static class RoleTypeUtility
    {
        /// <summary>
        /// HasFlag with a combined mask needs every bit, e.g. PersonAllowed |
        /// OrganizationUnitAllowed gives true, while PersonAllowed alone gives false.
        /// </summary>
        public static bool MultipleValuesAllowed(RoleTypeTraitsFlags roleTypeTraits) =>
            roleTypeTraits.HasFlag(RoleTypeTraitsFlags.SeveralRolesOfTypeAllowed)
            || roleTypeTraits.HasFlag(RoleTypeTraitsFlags.PersonAllowed | RoleTypeTraitsFlags.OrganizationUnitAllowed)
            || roleTypeTraits.HasFlag(RoleTypeTraitsFlags.PersonAllowed | RoleTypeTraitsFlags.SeveralPersonsAllowed)
            || roleTypeTraits.HasFlag(RoleTypeTraitsFlags.OrganizationUnitAllowed | RoleTypeTraitsFlags.SeveralOrganizationsAllowed)
            || roleTypeTraits.HasFlag(RoleTypeTraitsFlags.SeveralRolesOfTypeAllowed);
    }
}
