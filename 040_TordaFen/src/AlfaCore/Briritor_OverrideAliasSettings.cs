namespace AlfaCore
{
	/// <summary>
	/// The properties of the alias settings overrides (table ALFA_ALIAS_SETTINGS): which alias or
	/// object is overridden, the kind of settings (Briritor_OverrideAliasSettingsTypes), whether the
	/// override is in force and when it was last changed. Each constant holds its property name.
	/// </summary>
	public static class Briritor_OverrideAliasSettings
	{
		public const string OVERRIDEN_OBJECT_NAME = "OVERRIDEN_OBJECT_NAME";
		public const string OVERRIDEN_CONFIG_TYPE = "OVERRIDEN_CONFIG_TYPE";
		public const string IS_ACTIVE = "IS_ACTIVE";
		public const string LAST_UPDATE = "LAST_UPDATE";
	}
}
