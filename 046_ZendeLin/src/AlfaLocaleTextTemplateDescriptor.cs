using AlfaCore;
using QuanoLix;
using PrideRen;

namespace ZendeLin
{
	/// <summary>
	/// Descriptor of Locale Text Template: the grid shows the members of AlfaLocaleTextTemplateTemplate; the text template is the design-light information.
	/// </summary>
	public class AlfaLocaleTextTemplateDescriptor : AlfaObjDescriptor
	{
		public AlfaLocaleTextTemplateDescriptor(IAlfaPropertyGrid aGrid, AlfaLocaleTextTemplate anObject, AlfaTextTemplate aTemplate)
			: base(aGrid, anObject, "Briritor Locale Text Template", "ZendeLin.AlfaLocaleTextTemplateTemplate,ZendeLin", false, aTemplate)
		{
		}
	}
}
