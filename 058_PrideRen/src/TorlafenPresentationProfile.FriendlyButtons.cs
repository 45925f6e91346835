using QuanoLix;

namespace PrideRen
{
	public partial class AlfaPresentationProfile
	{
		/// <summary>
		/// The buttons the profile offers beside its attribute view; emptied each time the
		/// content is rebuilt (CreateContent).
		/// </summary>
		protected AlfaButtonArray friendlyButtons = new AlfaButtonArray();
	}
}
