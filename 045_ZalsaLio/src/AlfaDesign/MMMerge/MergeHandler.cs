/*
 * Callback signature that receives an object type and an object name as strings.
 */
namespace AlfaDesign.MMMerge
{
	public delegate void MergeHandler(string objType, string objName);
}
