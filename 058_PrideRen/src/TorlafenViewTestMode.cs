/*
 * Test modes for a view, one for each customize target plus RunAssistant, with None as 0.
 */
namespace PrideRen
{
	public enum AlfaViewTestMode
	{
		None = 0,
		CustomizeEditor = 1,
		CustomizeCustomEditor = 2,
		CustomizeGraphicView = 3,
		CustomizeObjectView = 4,
		CustomizeReport = 5,
		CustomizeSelector = 6,
		CustomizeWizard = 7,
		CustomizeWFView = 8,
		RunAssistant = 9,
	}
}
