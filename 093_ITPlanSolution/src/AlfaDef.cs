using System;

namespace ITPlanSolution
{
	/// <summary>
	/// Keywords of the AlfaSql where-clause syntax, written in prefix form such as
	/// "(AND cond1 cond2)" or "(OR cond1 cond2)", and "Column TYPEOF 'classId'".
	/// </summary>
	public static class AlfaDef
	{
		public const string AND = "AND";
		public const string OR = "OR";
		public const string TYPEOF = "TYPEOF";
	}
}
