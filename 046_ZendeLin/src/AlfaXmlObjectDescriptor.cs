using AlfaCore;
using QuanoLix;
using PrideRen;

namespace ZendeLin
{
	/// <summary>
	/// Descriptor of Xml Object: the grid shows the members of AlfaXmlObjectTemplate.
	/// </summary>
	public class AlfaXmlObjectDescriptor : AlfaObjDescriptor
	{
		public AlfaXmlObjectDescriptor(IAlfaPropertyGrid aGrid, AlfaXmlObject anObject)
			: base(aGrid, anObject, "Briritor Xml Object", "ZendeLin.AlfaXmlObjectTemplate,ZendeLin", false, anObject)
		{
		}
	}
}
