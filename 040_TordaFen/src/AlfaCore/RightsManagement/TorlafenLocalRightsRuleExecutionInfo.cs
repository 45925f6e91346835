using QuanoLix;
using Newtonsoft.Json;
using System;

namespace AlfaCore.RightsManagement
{
	/// <summary>
	/// Contains all the execution info to evaluate
	/// and manage local part of right rule 
	/// </summary>
	public class AlfaLocalRightsRuleExecutionInfo : AlfaRightsRule
	{
		/// <summary>
		/// Right rule reference
		/// </summary>
		[JsonIgnore]
		public AlfaReference Reference { get; set; }

		/// <summary>
		/// Defines if local rule can be evaluated for batch of GOIDs or if it evaluated explicitly for
		/// each loaded GOID.
		/// </summary>
		public bool CanBeUsedForBatchExecution { get; set; }

		/// <summary>
		/// BatchQuery which allow evaluate right rule for a collenction of GOIDs
		/// </summary>
		public string BatchQuery { get; set; }

		/// <summary>
		/// <see cref="LocalRightUdfInfo"/> local rule methods information used to define partial right (if defined)
		/// </summary>
		public LocalRightUdfInfo[] UdfsInfo { get; set; } = Array.Empty<LocalRightUdfInfo>();
	}
}
