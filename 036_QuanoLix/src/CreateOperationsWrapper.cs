/*
 * Unpacks an InstOperations flag value into six booleans. Each can be changed on its own and
 * packed back through Flags. Flags ORs only these six, so any other bits in the original value are
 * lost in a round trip. ToString and HasCreateAlternatives read the same booleans.
 */
using System;
using MibeNor;

namespace QuanoLix
{
	/// <summary>
	/// This structure is used for unpacking of InstOperations value stored in
	/// the definition.
	/// Instance of this structure is built after constructing an object definition.
	/// It is very intensively used when displaying 'New' submenu and when executing
	/// any custom action.
	/// </summary>
	public struct CreateOperationsWrapper
	{
		
		/// <summary>
		/// Every field is first set to false, and then each HasFlag test sets its boolean when all
		/// bits of that flag are present.
		/// </summary>
		public CreateOperationsWrapper(InstOperations anOper)
		{
			bAdd = false;
			bCreate = false;
			bCreateAsCopy = false;
			bAction = false;
			bEditAfterCreate = false;
			bMultiSelect = false;
			
			if( anOper.HasFlag(InstOperations.Create) ) bCreate = true;
			if( anOper.HasFlag(InstOperations.CreateAsCopy) ) bCreateAsCopy = true;
			if( anOper.HasFlag(InstOperations.Add) ) bAdd = true;
			if( anOper.HasFlag(InstOperations.Action) ) bAction = true;
			if( anOper.HasFlag(InstOperations.EditAfterCreate) ) bEditAfterCreate = true;
			if( anOper.HasFlag(InstOperations.MultiSelect) ) bMultiSelect = true;
		}
		
		/// <summary>
		/// Example: Create with Add gives "Create Add ", with a trailing space. No flags give "".
		/// </summary>
		public override string ToString()
		{
			string result = "";
			if( bCreate ) result = result + "Create ";
			if( bCreateAsCopy ) result = result + "CreateAsCopy ";
			if( bAdd ) result = result + "Add ";
			if( bAction ) result = result + "Action ";
			if( bEditAfterCreate ) result = result + "EditAfterCreate ";
			if( bMultiSelect ) result = result + "MultiSelect ";
			return result;
		}
		
		public bool Create
		{
			get	{ return bCreate; }
			set { bCreate = value; }
		}
		public bool CreateAsCopy
		{
			get	{ return bCreateAsCopy; }
			set { bCreateAsCopy = value; }
		}
		public bool Add
		{
			get	{ return bAdd; }
			set { bAdd = value; }
		}
		public bool Action
		{
			get	{ return bAction; }
			set { bAction = value; }
		}
		public bool EditAfterCreate
		{
			get	{ return bEditAfterCreate; }
			set { bEditAfterCreate = value; }
		}
		public bool MultiSelect
		{
			get	{ return bMultiSelect; }
			set { bMultiSelect = value; }
		}
		/// <summary>
		/// Rebuilds the value from the properties, starting from None. For example, Create and
		/// Action give Create|Action.
		/// </summary>
		public InstOperations Flags
		{
			get	
			{
				InstOperations Flags = InstOperations.None;
				
				if( Create ) Flags |= InstOperations.Create;
				if( CreateAsCopy ) Flags |= InstOperations.CreateAsCopy;
				if( Add ) Flags |= InstOperations.Add;
				if( Action ) Flags |= InstOperations.Action;
				if( EditAfterCreate ) Flags |= InstOperations.EditAfterCreate;
				if( MultiSelect ) Flags |= InstOperations.MultiSelect;
				return Flags;
			}
		}

		/// <summary>
		/// Counts only Create, CreateAsCopy and Add, and needs at least two of them. Create with
		/// Add gives 2, so true. Create alone gives false. Action and the other flags have no
		/// effect.
		/// </summary>
		public bool HasCreateAlternatives()
		{
			int n = 0;
			if (Create) n++;
			if (CreateAsCopy) n++;
			if (Add) n++;
			return n > 1;
		}


		private bool bEditAfterCreate;
		private bool bMultiSelect;
		
		private bool bAdd;
		private bool bCreate;
		private bool bCreateAsCopy;
		private bool bAction;
	
	}

}
