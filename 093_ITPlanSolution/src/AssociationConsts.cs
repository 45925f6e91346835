namespace ITPlanSolution
{
	/// <summary>
	/// Names of the associations between platforms and their elements; each constant holds the name it is called by.
	/// </summary>
	public static class AssociationConsts
	{
		public const string BelongsTo = "BelongsTo";
		public const string ConsistsOf = "ConsistsOf";
		public const string StandardPlatform = "StandardPlatform";
	}
}
