namespace QuanoLix
{
	public partial class AlfaClassSettings
	{
		/// <summary>
		/// Whether the class (or the stereotype these settings are for) is offered in data capture
		/// templates, as AlfaClass.EnableForDataCaptureTemplates for the class; off by default.
		/// </summary>
		public bool EnableForDataCaptureTemplate { get; set; }
	}
}
