namespace AlfaCore
{
	/// <summary>
	/// Handler types that [AlfaClass]/[AlfaMethod] name (the class type the engine's code handler
	/// collects methods of); each constant holds the name it is called by.
	/// </summary>
	public static class AlfaClassNames
	{
		public const string PresentationObjectHandler = "PresentationObjectHandler";
	}
}
