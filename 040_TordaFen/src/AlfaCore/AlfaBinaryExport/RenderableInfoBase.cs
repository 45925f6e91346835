/*
 * Items that insert into a DocIO paragraph and format the inserted object.
 */
using Syncfusion.DocIO.DLS;

namespace AlfaCore.AlfaBinaryExport
{
	public abstract class RenderableInfoBase
	{
		internal abstract void InsertItem(IWParagraph aPar);
		internal abstract void ApplyPropertiesToObject(object anObj);
	}
}
