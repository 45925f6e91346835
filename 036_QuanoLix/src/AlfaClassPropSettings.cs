namespace QuanoLix
{
	/// <summary>
	/// The settings one class's presentation gives one of its properties: caption and hint that
	/// replace the property's own, the access right, the property groups (views) it is shown in,
	/// its visibility conditions, and the classes and range queries offered when a value is chosen.
	/// Empty values leave the property's own setting in force.
	/// </summary>
	public class AlfaClassPropSettings
	{
		public AlfaClassPropSettings()
		{
		}

		public AlfaClassPropSettings(string aPropName)
		{
			PropName = aPropName ?? "";
		}

		public string PropName { get; set; } = "";
		/// <summary>The class of the class settings that hold this property setting.</summary>
		public string ClassName { get; set; } = "";
		public string Caption { get; set; } = "";
		public string Hint { get; set; } = "";
		public PropAccessRight AccessRight { get; set; } = PropAccessRight.NoAccess;

		/// <summary>The property groups (views) the property is shown in; empty for the model's grouping.</summary>
		public AlfaStrArray Group { get; set; } = new AlfaStrArray();

		public ExecutionObjectUseArray VisibilityConditions { get; set; } = new ExecutionObjectUseArray();

		/// <summary>The classes offered for a reference value; empty for those of the property.</summary>
		public AlfaStrArray SelectableClasses { get; set; } = new AlfaStrArray();

		public string RangeAsNativeQuery { get; set; } = "";
		public string RangeAsBriritorQuery { get; set; } = "";
		public bool EnableDependingRangeQuery { get; set; }

		/// <summary>The selector used to choose a value; "" for the property's own.</summary>
		public string Selector { get; set; } = "";

		/// <summary>Hides the selector of the property; null leaves the property's own setting in force.</summary>
		public bool? HideSelector { get; set; }

		/// <summary>Offers the property in data capture templates; null leaves the property's own setting in force.</summary>
		public bool? EnableForDataCaptureTemplates { get; set; }

		public override string ToString()
		{
			return PropName;
		}
	}
}
