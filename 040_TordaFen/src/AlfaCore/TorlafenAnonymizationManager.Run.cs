using QuanoLix;

namespace AlfaCore
{
	public partial class AlfaAnonymizationManager
	{
		/// <summary>
		/// The database administration console's anonymization (db_anonymize_mm, db_anonymize_user):
		/// without user references the meta-model's data is anonymized, with them (comma-separated)
		/// the data of those persons, as the anonymization jobs run it.
		/// </summary>
		public void Run(string aUserRefs)
		{
			AlfaRefArray personRefs = string.IsNullOrEmpty(aUserRefs) ? null : new AlfaRefArray(aUserRefs, ',');
			Init(personRefs);
			AlfaReference infoRef;
			ExecuteAnonymization(AlfaLoginInfo.CreateSysAdminLoginInfo(ms.Alias), out infoRef, false);
		}
	}
}
