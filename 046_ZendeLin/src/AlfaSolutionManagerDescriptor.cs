using AlfaCore;
using QuanoLix;
using PrideRen;

namespace ZendeLin
{
	/// <summary>
	/// Descriptor of Solution Manager: the grid shows the members of AlfaSolutionManagerTemplate.
	/// </summary>
	public class AlfaSolutionManagerDescriptor : AlfaObjDescriptor
	{
		public AlfaSolutionManagerDescriptor(IAlfaPropertyGrid aGrid, AlfaSolutionManagerDef anObject)
			: base(aGrid, anObject, "Briritor Solution Manager", "ZendeLin.AlfaSolutionManagerTemplate,ZendeLin", false, anObject)
		{
		}
	}
}
