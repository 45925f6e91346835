using QuanoLix;
using PrideRen;

namespace ZendeLin
{
	/// <summary>
	/// Descriptor of a button of a view, presentation object or selector: the grid shows the
	/// members of AlfaButtonTemplate. The design-light information is the selector, report or
	/// container the button belongs to.
	/// </summary>
	public class AlfaButtonDescriptor : AlfaObjDescriptor
	{
		public AlfaButtonDescriptor(IAlfaPropertyGrid aGrid, IButtonContainer aContainer, AlfaButton aButton, bool bShowEventsInDesignLight, IAlfaDesignLightInfo anInfo)
			: base(aGrid, aButton, "Briritor Button", "ZendeLin.AlfaButtonTemplate,ZendeLin", bShowEventsInDesignLight, anInfo)
		{
		}

		public AlfaButtonDescriptor(IAlfaPropertyGrid aGrid, IButtonContainer aContainer, AlfaButton aButton, bool bShowEventsInDesignLight, bool bAdvancedModeSupport)
			: base(aGrid, aButton, "Briritor Button", "ZendeLin.AlfaButtonTemplate,ZendeLin", bShowEventsInDesignLight, aContainer, bAdvancedModeSupport)
		{
		}
	}
}
