using QuanoLix;

namespace PrideRen;

public class ConsoleReportExport : CockpitViewExport
{
	/// <summary>
	/// The filter summary is built only when the view asks for it; otherwise the base export gets
	/// null.
	/// </summary>
	public ConsoleReportExport(TorlafenView aView) : base(aView, aView.IncludeFilterSummary ? aView.GetViewSummary(false) : null) { }

	/// <summary>
	/// Entries take the form "translated label|extension", appended after the image types.
	/// </summary>
	public static TorlafenStrArray GetExportFormatTypes()
	{
		TorlafenStrArray result = TorlafenImage.GetExportImageTypes();
		result.Add(TorlafenCore.Tr.Translate("Adobe PDF") + "|.pdf");
		result.Add(TorlafenCore.Tr.Translate("Microsoft Word") + "|.docx");
		result.Add(TorlafenCore.Tr.Translate("Microsoft PowerPoint") + "|.pptx");
		return result;
	}
}
