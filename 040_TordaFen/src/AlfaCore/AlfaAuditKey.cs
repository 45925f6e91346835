using System;

namespace AlfaCore
{
	/// <summary>
	/// A key (index) of the audit table of a class. System keys are the ones every audit table
	/// gets; the others are defined with the class.
	/// </summary>
	public class AlfaAuditKey : AlfaClassKey
	{
		public AlfaAuditKey()
		{
		}

		/// <summary>True for the keys every audit table has (see DBAuditManager.GetSystemIndexes).</summary>
		public bool IsSystem { get; set; }
	}
}
