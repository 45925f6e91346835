/*
 * Callback signature that receives one AlfaReference and returns nothing.
 */
using QuanoLix;

namespace AlfaDesign
{
	public delegate void CreateHook(AlfaReference reference);
}
