namespace ITPlanSolution
{
	/// <summary>
	/// Names of the elements and attributes of the business-case defaults XML (fiscal year and
	/// business-case definitions) that BusinessCaseDefaults reads; each constant holds the name it
	/// is called by.
	/// </summary>
	public static class SolBd
	{
		public const string BusinessCaseDef = "BusinessCaseDef";
		public const string CostOfCapital = "CostOfCapital";
		public const string FiscalYearDef = "FiscalYearDef";
		public const string Period = "Period";
		public const string TaxRate = "TaxRate";
	}
}
