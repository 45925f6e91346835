/*
 * Interface for presenting an AlfaPresentationDiagram as page images; GetPageImage takes a column
 * and a row and can hand back a changed logical size through its ref parameter.
 */
namespace PrideRen
{
using System.Drawing;

	public interface IDiagramPagePresenter
	{
		void Init(AlfaPresentationDiagram aPO, ImageConverterBase.MetafileOptions aMFOptions);
		Size Layout(Size aLogPageSize);
		Size DiagramSize{get;}
		Image GetPageImage(int aCol, int aRow, ref QuanoLix.AlfaDSize aLogSize);
	}
}
