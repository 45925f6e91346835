namespace QuanoLix
{
	public partial class AlfaClassSettings
	{
		/// <summary>Whether objects of the class may be updated from the External Reference Data Service.</summary>
		public bool AllowUpdateByExtRefData { get; set; }
	}
}
