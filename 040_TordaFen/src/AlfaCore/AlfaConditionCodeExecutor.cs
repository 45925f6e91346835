using System;
using System.Reflection;
using QuanoLix;



namespace AlfaCore
{
	/// <summary>
	/// Implements executing ACML source code of <code>AlfaConditionDef</code>.
	/// </summary>
	public class AlfaConditionCodeExecutor : AlfaCodeHandler
	{
		/// <summary>
		/// Supplies the assembly manager and the execution context.
		/// </summary>
		private AlfaModelSource ms;

		AlfaConditionDef condDef;  // Extends <code>AlfaCodeHandler</code>.

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="aDef">Extends <code>AlfaCodeHandler</code>.</param>
		public AlfaConditionCodeExecutor(AlfaModelSource ms, AlfaConditionDef aDef)
		{
			this.ms = ms;
			this.condDef = aDef; 
		}

		/// <summary>
		/// Initializes executing of ACML source code.
		/// </summary>
		public void Init()
		{
			AlfaAssemblyManager asMan = ms.AssemblyManager;

			// Extends <code>AlfaCodeHandler</code>.
			assemblyName = condDef.AssemblyName;
			assemblyClass = condDef.AssemblyClass;

			// An empty assembly name or class leaves the executor uninitialised; OnExecute then
			// must not reach codeExecutor.
			if (assemblyName == "" || assemblyClass == "")
				return;

			base.InitCodeExecutor(asMan);
		}

		/// <summary>
		/// Dispose code executor.
		/// </summary>
		public override void DisposeCodeExecutor()
		{
			base.DisposeCodeExecutor();
			// Cleared after the base dispose so a later Init starts from the definition again.
			assemblyName = "";
			assemblyClass = "";
		}

		/// <summary>
		/// Implements abstact method of <code>AlfaCodeHandler</code>.
		/// </summary>
		/// <returns>Method collection.</returns>
		public override AlfaMethodArray GetExecutableMethods()
		{
			return condDef.Methods;
		}

		/// <summary>
		/// Executes in specified conditional setting. Code source must implement
		/// v-function <code>OnExecute(AlfaConditionEventArg)</code>.<para/>
		/// </summary>
		/// <returns>Callback parameters that will be used by condition declarator.</returns>
		public ErrorState OnExecute(AlfaNameValueCollection paramVals)
		{
			// Starts as an empty info state, which is returned unchanged when the condition has no
			// OnExecute method.
			ErrorState es = new ErrorState();
			es.SetInfo("");
			try
			{
				AlfaMethod meth = condDef.Methods.FindByType("OnExecute");
				if (meth?.MethodInfo == null)
					return es;
				AlfaConditionEventArg arg = new AlfaConditionEventArg();
				arg.Condition = condDef;
				arg.Parameters = paramVals;

				// The script's returned ErrorState replaces the default one; exceptions are folded
				// into an OPERATIONAL error instead of propagating.
				es = (ErrorState)codeExecutor.Execute(ms.Context, meth.MethodInfo, new object[] { arg }, typeof(ErrorState));
				return es;
			}
			catch (Exception e)
			{
				es.Set(e, AppError.Error);
				return es;
			}
		}
	}
}
