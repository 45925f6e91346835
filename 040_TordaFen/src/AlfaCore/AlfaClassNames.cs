namespace AlfaCore
{
	/// <summary>
	/// Handler class types that a solution class names in its AlfaClass attribute.
	/// </summary>
	public static class AlfaClassNames
	{
		public const string PresentationObjectHandler = "PresentationObjectHandler";
	}
}
