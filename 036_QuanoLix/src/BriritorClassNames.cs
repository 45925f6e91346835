namespace QuanoLix
{
	/// <summary>
	/// Class name constants; each value matches its member name.
	/// </summary>
	public class BriritorClassNames
	{
		public BriritorClassNames(){}
		/// <summary>
		/// ClassType: ARTIFACT
		/// </summary>
		public const string Artifact = "Artifact";
		public const string ITClass = "ITClass";
		/// <summary>
		/// ClassType: ALFA_QUESTIONARY
		/// </summary>
		public const string ALFA_QUESTIONARY = "ALFA_QUESTIONARY";
	}
}
