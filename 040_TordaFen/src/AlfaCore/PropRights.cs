namespace AlfaCore
{
	/// <summary>
		/// Property rights - like in MicroSoft Acxess
		/// </summary>
	public enum PropRights : byte
	{
		/// <summary>
		/// Byte-backed sequence, not bit flags: combining values collides, e.g. CreateOnce | Add =
		/// 3, which is AddOnce.
		/// </summary>
		Create         = 0,
		CreateOnce     = 1,
		Add            = 2,
		AddOnce        = 3,
		CreateAdd      = 4,
		CreateAddOnce  = 5,
		Show           = 6,
		Edit           = 7,
		AddAsRadioDialog = 8, // like a radio Button, can be selected exactly once;the selected properties are added as filtering criteria; Can be used just in HTML
		                      // It is only valid for EnumProperties that, are multiselect
	}
}
