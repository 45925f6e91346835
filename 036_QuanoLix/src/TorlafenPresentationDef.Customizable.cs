namespace QuanoLix
{
	/// <summary>
	/// Whether users may customize a presentation definition.
	/// </summary>
	public partial class AlfaPresentationDef
	{
		/// <summary>The type of the method a view runs when it is entered.</summary>
		public const string OnEnterViewMethodName = "OnEnterView";

		/// <summary>The type of the method a view runs when it is left.</summary>
		public const string OnExitViewMethodName = "OnExitView";

		protected bool bCustomizable = true;

		/// <summary>Whether users may customize the presentation (written as "Customizabe").</summary>
		public bool IsCustomizable
		{
			get { return bCustomizable; }
			set { bCustomizable = value; }
		}
	}
}
