/*
 * Manages who is responsible for an object by adding and removing ResponsibleUser and
 * ResponsibleUserGroups relations through the context, and by creating Role instances that tie a
 * user, an object and a role type together.
 */
using System;

using AlfaCore;
using QuanoLix;

namespace ITPlanSolution
{
	[AlfaClass("SolutionManagerHandler")]
	public class AuthorizationManager : SolutionManager
	{
		public AuthorizationManager(AlfaCore.IAlfaContext aCntx) : base(aCntx)
		{
		}

		public AuthorizationManager()
		{		
		}

		public void AddAuthorizedUser(AlfaReference objRef, AlfaReference userRef)
		{
			this.Cntx.AddRelation(objRef, "ResponsibleUser", userRef);
		}

		public void RemoveAuthorizedUser(AlfaReference objRef, AlfaReference userRef)
		{
			this.Cntx.RemoveRelation(objRef, "ResponsibleUser", userRef);
		}

		public void AddAuthorizedUserGroups(AlfaReference objRef, AlfaCore.AlfaRefArray userGroupRefs)
		{
			this.Cntx.AddRelations(objRef, "ResponsibleUserGroups", userGroupRefs);
		}

		/// <summary>
		/// Groups are added in one AddRelations call but removed one relation per element; an empty
		/// array removes nothing.
		/// </summary>
		public void RemoveAuthorizedUserGroups(AlfaReference objRef, AlfaCore.AlfaRefArray userGroupRefs)
		{
			for( int i = 0; i < userGroupRefs.Count; i++ )
			{
				this.Cntx.RemoveRelation(objRef, "ResponsibleUserGroups", userGroupRefs[i]);
			}
		}

		/// <summary>
		/// The new Role instance is not returned to the caller.
		/// </summary>
		public void CreateRole( QuanoLix.AlfaReference objRef, QuanoLix.AlfaReference userRef, QuanoLix.AlfaReference roleType )
		{
			AlfaCore.AlfaInstance objRole = this.Cntx.CreateInstance("Role");
			objRole.PutValue("Responsible", userRef );
			objRole.PutValue("Object", objRef );
			objRole.PutValue("RoleType", roleType );
		}
	}
}
