/*
 * Passes a condition definition and its parameter values to condition OnExecute code; Parameters
 * starts empty.
 */
using QuanoLix;

namespace AlfaCore
{
	public class AlfaConditionEventArg
	{
		//==========================================================
		// Attributes
		//==========================================================

		public AlfaConditionDef Condition;
		public AlfaNameValueCollection Parameters = new AlfaNameValueCollection();
	}
}
