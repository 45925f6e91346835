using System;

namespace QuanoLix
{
	/// <summary>
	/// The creation operations (InstOperations) that the buttons of a node or connection type offer.
	/// A new instance and Reset give the default, Create and Add; SetFromFlags replaces every flag.
	/// </summary>
	public class ButtonOperations
	{
		public const InstOperations DefaultFlags = InstOperations.Create | InstOperations.Add;

		private InstOperations flags = DefaultFlags;

		public ButtonOperations()
		{
		}

		public InstOperations Flags { get { return flags; } }

		public void SetFromFlags(InstOperations anOper)
		{
			flags = anOper;
		}

		public void Reset()
		{
			flags = DefaultFlags;
		}
	}
}
