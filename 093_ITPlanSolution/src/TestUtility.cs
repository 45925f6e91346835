/*
 * Runs the inherited script execution with the given log writer and arguments, then logs the
 * running class's full type name.
 */
using QuanoLix;
using AlfaCore;
using ObdaLix;

namespace ITPlanSolution
{
	[AlfaClass("SolutionManagerHandler")]
	public class TestUtility : SolutionUtility
	{
		[AlfaMethod("SolutionManagerHandler", "OnExecuteScript")]
		public override void Execute(AlfaLogWriter aLogWriter, AlfaNameValueCollection arguments)
		{
			// execution of the base class
			base.Execute(aLogWriter, arguments);

			LogInfo("The running code: " + this.GetType().FullName);
		}
	}
}
