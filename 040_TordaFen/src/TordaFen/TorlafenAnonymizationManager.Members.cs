using QuanoLix;

namespace AlfaCore
{
	public partial class AlfaAnonymizationManager
	{
		/// <summary>
		/// The user name cache of this run: the persons of personRefs (all persons when the list
		/// is empty or null), read from aMS.
		/// </summary>
		protected virtual AlfaAnonymizeUserName GetAnonUserHandler(AlfaModelSource aMS, AlfaRefArray personRefs)
		{
			return new AlfaAnonymizeUserName(aMS, personRefs);
		}
	}
}
