using QuanoLix;

namespace AlfaCore
{
	public partial class AlfaSql
	{
		/// <summary>
		/// Native SQL text that a caller builds piece by piece and runs itself (it is not parsed
		/// and does not take part in the AQL parts Class, Show, Where and Sort).
		/// </summary>
		public string SQLStatement { get; set; } = "";
	}
}
