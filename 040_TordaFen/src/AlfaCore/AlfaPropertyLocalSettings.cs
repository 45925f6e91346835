using System;
using QuanoLix;

namespace AlfaCore
{
	/// <summary>
	/// What a class sets for one of its (inherited) properties in its own scope: the property
	/// groups the property is shown in and its access right in the user interface. A null access
	/// right leaves the property's own in force.
	/// </summary>
	public class AlfaPropertyLocalSettings
	{
		public AlfaPropertyLocalSettings()
		{
		}

		public AlfaPropertyLocalSettings(string aPropName)
		{
			Name = aPropName ?? "";
		}

		/// <summary>The name of the property the settings are for.</summary>
		public string Name { get; set; } = "";

		public AlfaStrArray Group { get; set; } = new AlfaStrArray();

		public PropAccessRight? AccessRight { get; set; }

		public override string ToString()
		{
			return Name;
		}
	}
}
