/*
 * Callback signature that receives one AlfaReference named profileRef and returns nothing.
 */
using QuanoLix;

namespace AlfaDesign
{
	public delegate void EditHook(AlfaReference profileRef);
}
