using System;

namespace PrideRen
{
	public class EditableClassView_GroupSettingsData
	{
		/// <summary>
		/// Flags, so a role may combine several values; None is zero and must stay so.
		/// </summary>
		[Flags]
		public enum RoleInEditableView
		{
			None = 0,
			Exclude = 1 << 0, // Excluded by the Role
			ViewOnly = 1 << 1, // View only by Role
			ShowInEditor = 1 << 2,  // Special settings 
		}

		[Flags]
		public enum AttributeType // Required for checking Included flag by strict type
		{
			None = 0,
			ClassProperty = 1 << 0,
			RoleType = 1 << 1,
			IndicatorType = 1 << 2,
			Indicator = 8,
		}

		public RoleInEditableView Role { get; set; }
		public AttributeType AttrType { get; set; }

		/// <summary>
		/// Null means the include-all choice is unset.
		/// </summary>
		public bool? IsIncludeAll { get; set; }
	}
}
