/*
 * Explorer contract: a saved width and a current width, saving its settings, and handling
 * presentation events with the given manager.
 */
using AlfaCore;
using QuanoLix;

namespace PrideRen
{
	public interface IExplorer
	{
		int SavedWidth { get; set; }
		int ExplorerWidth { get; set; }

		void SaveSettings();
		void HandleExplorerEvent(PresentationEvent e, AlfaPresentationManager poManager);
	}
}
