/*
 * Sets up a standalone app scope, resolves AuditManager and returns its ExecuteMain result as the
 * process exit code. Execute initializes an audit table for each class that has a table and has
 * auditing enabled, logging each outcome.
 */
using System;

using QuanoLix;
using AlfaInterfaceCommon;
using AlfaCore;
using Microsoft.Extensions.DependencyInjection;
using PrideRen.Infrastructure;
using System.Reflection;

namespace AuditInitTables
{
	internal class EntryPoint
	{
		/// Sample entry point for an SPL job.
		[STAThread]
		static int Main(string[] args)
		{
			// The scope is disposed only after ExecuteMain returns, so resolved services stay
			// alive for the whole run.
			using (IServiceScope scope = PresentationServicesBuilder.CreateStandaloneWindowsAppScope<AuditManager>(Assembly.GetExecutingAssembly().GetName().Name))
			{
				AuditManager job = scope.ServiceProvider.GetRequiredService<AuditManager>();

				return job.ExecuteMain(args);
			}
		}
	}

	/// <summary>
	/// InitAuditTables main class
	/// </summary>
	internal class AuditManager : AlfaInterface
	{		
		private DateTime start = DateTime.MinValue;

		/// <summary>
		/// Constructor
		/// </summary>
		public AuditManager(IServiceProvider serviceProvider) : base(serviceProvider)
		{
			
		}

		public override void Init()
		{
			base.Init();
		}

		/// <summary>
		/// Spl job
		/// </summary>
		public override int Execute()
		{
			// The job refuses to run in client/server mode and throws before touching any class.
			if (ms.IsRemote())
				throw new Exception(Tr.Translate("This job cannot be performed in client/server mode."));

			// Set by either catch block, so a failure is remembered while later classes are still
			// processed.
			bool failed = false;
			try
			{
				AlfaIntArray dataCultures = ms.MultiCultureManager.DataCultures;

				for (int i = 0; i < ms.Classes.Count; i++)
				{
					AlfaClass aclass = ms.Classes[i];
					if (!aclass.HasTable || !aclass.Audit)
						continue;

					try
					{
						// Success is logged only when the call returns true; a false result is
						// passed over silently.
						if (ms.DB.AuditManager.InitClassAuditTable(aclass, dataCultures))
							logWriter.WriteInfo(String.Format("Audit table has been initialized for {0}", aclass.Name));
					}
					catch (Exception exablescan)
					{
						failed = true;
						Console.WriteLine(exablescan.Message);
						logWriter.WriteError(exablescan);
					}
				}
			}
			catch (Exception exablescan)
			{
				failed = true;
				Console.WriteLine(exablescan.Message);
				logWriter.WriteError(exablescan);
			}
			// Example: with three audited classes where one throws, the other two are still
			// initialized and the exit code is 1.
			if (failed)
				return 1;
			return 0;
		}
	}
}
