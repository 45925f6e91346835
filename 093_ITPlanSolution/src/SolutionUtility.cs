#region Using directives

using System;
using AlfaCore;

#endregion

namespace ITPlanSolution
{
	///<summary>
	/// Inherit from this class to implement utility type of solution managers that provide script functionality.
	/// Executables derived from this class appear in menus and scripts collections in Repository Browser.
	///</summary>
	public abstract class SolutionUtility : SolutionManager
	{
		protected AlfaLogWriter logWriter;
		protected AlfaModelSource ms;
		
		public virtual void Init()
		{
		}
		
		[AlfaMethodAttribute("SolutionManagerHandler", "OnExecuteScript")]
		public virtual void Execute(AlfaLogWriter aLogWriter, AlfaNameValueCollection arguments)
		{
			// Execute must run before any Log method, since they use logWriter.
			logWriter = aLogWriter;
			ms = Cntx.ModelSource;
		}

		public void LogInfo(string msg)
		{
			Console.WriteLine(msg);
			logWriter.WriteInfo(msg);
		}

		public void LogError(string msg)
		{
			Console.WriteLine(msg);
			logWriter.WriteError(msg);
		}

		public void Log(Exception ex)
		{
			// Only one level of inner exception is unwrapped, which shows the cause of reflection
			// invocation wrappers.
			if (ex.InnerException != null)
				ex = ex.InnerException;
			Console.WriteLine(ex.Message);
			Console.WriteLine(ex.StackTrace);
			logWriter.WriteError(ex.Message);
			logWriter.WriteError(ex.StackTrace);
		}
	}
}
