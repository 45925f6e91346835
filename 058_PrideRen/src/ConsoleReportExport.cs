/*
 * Exports a console report view through the cockpit export, attaching its filter summary only when
 * the view asks for one.
 */
using QuanoLix;

namespace PrideRen;

public class ConsoleReportExport : CockpitViewExport
{
	public ConsoleReportExport(AlfaView aView) : base(aView, aView.IncludeFilterSummary ? aView.GetViewSummary(false) : null) { }

	public static AlfaStrArray GetExportFormatTypes()
	{
		// Added entries use the form "translated label|extension".
		AlfaStrArray result = AlfaImage.GetExportImageTypes();
		result.Add(AlfaCore.Tr.Translate("Adobe PDF") + "|.pdf");
		result.Add(AlfaCore.Tr.Translate("Microsoft Word") + "|.docx");
		result.Add(AlfaCore.Tr.Translate("Microsoft PowerPoint") + "|.pptx");
		return result;
	}
}
