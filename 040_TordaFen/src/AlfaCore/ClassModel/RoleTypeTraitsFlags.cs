using System;
using AlfaCore;
using QuanoLix;

namespace AlfaCore.ClassModel
{
	/// <summary>
	/// RoleTypeTraitsFlags.
	/// </summary>
	[Flags]
	public enum RoleTypeTraitsFlags
	{
		None                       = 0,
        PersonAllowed              = 0b00000001,
        OrganizationUnitAllowed    = 0b00000010,
        SeveralPersonsAllowed      = 0b00000100,
        SeveralOrganizationsAllowed= 0b00001000,
        SeveralRolesOfTypeAllowed  = 0b00010000,
        /// <summary>
        /// DisableDeletingRole is the bit worth 32 and is left out of Default, which is 0b00011111
        /// = 31, the five bits above.
        /// </summary>
        DisableDeletingRole        = 0b00100000,

        // default: Person or OU are allowed, but not both , several entities are allowed in consequent rows, 
        // the roles do not need to have unique names
        Default                    = 0b00011111,
        MultiSelector              = 0b10000000,
        Relation                   = 0b100000000,
        TypeTraitsMask             = 0b111111111,
	}
}
