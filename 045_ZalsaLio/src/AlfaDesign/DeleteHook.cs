/*
 * Callback signature that receives an AlfaRefArray named profileNames and returns nothing.
 */
using AlfaCore;
namespace AlfaDesign
{
	public delegate void DeleteHook(AlfaRefArray profileNames);
}
