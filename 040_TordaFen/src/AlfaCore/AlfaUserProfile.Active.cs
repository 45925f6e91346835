namespace AlfaCore
{
	public partial class AlfaUserProfile
	{
		/// <summary>
		/// Whether the profile may be used for a run. The repository marks no profile inactive, so
		/// a profile is active until a caller sets otherwise.
		/// </summary>
		public bool Active { get; set; } = true;
	}
}
