namespace QuanoLix
{
	public partial class AlfaClassSettings
	{
		/// <summary>
		/// Whether the class's objects are listed among the new and changed objects (as
		/// ConsiderInRecentObjects for the recent objects); on by default.
		/// </summary>
		public bool ConsiderInNewObjects { get; set; } = true;
	}
}
