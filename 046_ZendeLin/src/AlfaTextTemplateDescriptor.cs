using AlfaCore;
using QuanoLix;
using PrideRen;

namespace ZendeLin
{
	/// <summary>
	/// Descriptor of Text Template: the grid shows the members of AlfaTextTemplateTemplate.
	/// </summary>
	public class AlfaTextTemplateDescriptor : AlfaObjDescriptor
	{
		public AlfaTextTemplateDescriptor(IAlfaPropertyGrid aGrid, AlfaTextTemplate anObject)
			: base(aGrid, anObject, "Briritor Text Template", "ZendeLin.AlfaTextTemplateTemplate,ZendeLin", false, anObject)
		{
		}
	}
}
