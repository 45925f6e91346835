/*
 * Logs a debug message at three import handler events. The OnComplete handler then throws, so
 * every import using this handler fails at that stage.
 */
using QuanoLix;
using AlfaCore;

namespace ITPlanSolution
{
	[AlfaClass("ADIF_ImportHandler")]
	public class ADIF_Import_Test : AlfaExecutable
	{
		[AlfaMethod("ADIF_ImportHandler", "OnStart")]
		public void MethodOne(ADIF_Import anImport, ADIF_ImportEntry anEntry)
		{
			anImport.DebugProcess(anEntry, Tr.Translate("MethodOne is running"), null, LogLevelDepth.Debug);
		}

		[AlfaMethod("ADIF_ImportHandler", "OnProcess")]
		public void MethodTwo(ADIF_Import anImport, ADIF_ImportEntry anEntry)
		{
			anImport.DebugProcess(anEntry, Tr.Translate("MethodTwo is running"), null, LogLevelDepth.Debug);
		}

		[AlfaMethod("ADIF_ImportHandler", "OnComplete")]
		public void MethodThatThrowsException(ADIF_Import anImport, ADIF_ImportEntry anEntry)
		{
			anImport.DebugProcess(anEntry, Tr.Translate("MethodTree is running. A method will throw an exception"), null, LogLevelDepth.Debug);
			// The throw is unconditional, so this stage fails on every call after the debug
			// message has been logged.
			throw new AlfaSolutionException(Tr.Translate("An error has occurred for the method MethodThree."));
		}
	}
}
