using QuanoLix;
using PrideRen;

namespace ZendeLin
{
	/// <summary>
	/// Descriptor of a standard toolbox button of a diagram definition: the button is shown by its
	/// name only, which cannot be changed.
	/// </summary>
	public class AlfaDiagramDefStdButtonDescriptor : AlfaDiagramDefButtonDescriptor
	{
		public AlfaDiagramDefStdButtonDescriptor(IAlfaPropertyGrid aGrid, AlfaButtonDescription anObject, AlfaDesignDiagramDefInfo anInfo)
			: base(aGrid, anObject, anInfo, "ZendeLin.AlfaDiagramDefStdButtonTemplate,ZendeLin")
		{
		}
	}
}
