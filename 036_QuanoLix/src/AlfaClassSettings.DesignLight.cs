namespace QuanoLix
{
	/// <summary>
	/// Class settings carry the design-light information (Accessibility and Visibility) of
	/// AlfaObjectDef, so the designer can show and edit it.
	/// </summary>
	public partial class AlfaClassSettings : IAlfaDesignLightInfo
	{
	}
}
