/*
 * Describes a role-type query property, tagged with the role-type kind and holding trait flags
 * that start as Default and can be changed later.
 */
using System;

using QuanoLix;

using AlfaCore.ClassModel;

namespace AlfaCore
{
    public class RoleTypeQueryProperty : AlfaQueryProperty
    {
        public RoleTypeQueryProperty(string queryClassName,
            string roleTypeName) :
            base(queryClassName, roleTypeName)
        {
            this.Type = QueryPropertyRoleType;
        }

        public RoleTypeQueryProperty(RoleTypeQueryProperty other) :
            base(other)
        {
            this.Type = QueryPropertyRoleType;
            // Takes the source's current trait flags in place of the Default initializer.
            this.RoleTypeTraits = other.RoleTypeTraits;
        }

        public RoleTypeTraitsFlags RoleTypeTraits { get; set; } = RoleTypeTraitsFlags.Default;
    }
}
