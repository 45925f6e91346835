using QuanoLix;
using PrideRen;

namespace ZendeLin
{
	/// <summary>
	/// Descriptor of a business function (custom explorer): the grid shows the members of
	/// AlfaBFunctionTemplate; the function is its own design-light information.
	/// </summary>
	public class AlfaBFunctionDescriptor : AlfaObjDescriptor
	{
		public AlfaBFunctionDescriptor(IAlfaPropertyGrid aGrid, AlfaBFunction aFunction)
			: base(aGrid, aFunction, "Briritor Business Function", "ZendeLin.AlfaBFunctionTemplate,ZendeLin", false, aFunction)
		{
		}
	}
}
