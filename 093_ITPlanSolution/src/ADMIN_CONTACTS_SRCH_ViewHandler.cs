/*
 * Reuses the person search handler but sets the contact stereotype and a "Stereotype = '…'" filter
 * string, so searches cover contacts.
 */
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
	[AlfaClass("ViewHandler")]  
	public class ADMIN_CONTACTS_SRCH_ViewHandler : ADMIN_PERS_SRCH_ViewHandler
	{
		public ADMIN_CONTACTS_SRCH_ViewHandler() : base()
		{
			stereotype = AlfaUserManager.STEREORYPE_CONTACT;
			showStereotype = showStereotype = "Stereotype = '" + AlfaUserManager.STEREORYPE_CONTACT + "'";
		}
	}  
}  
