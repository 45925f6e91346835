/*
 * Parses paired command-line switches, opens a timestamped log file, starts a model source from a
 * named alias with a system-administrator login, and hands the comma-separated parameters to
 * Script. Main creates a standalone application scope, and RunApplication gives that scope's
 * service provider to the model source before starting it. Errors are unwrapped to the innermost
 * exception, printed to the console, and written to the log if it is open. The finally block
 * clears the model source and closes the log, and it swallows any failure in either step.
 */
using QuanoLix;
using AlfaCore;
using PrideRen.Infrastructure;
using System;

namespace AlfaIDocUploader
{
	class EntryPoint
	{
		static void ShowHelp()
		{
			System.Console.WriteLine("briritor Script Executor - Console Help");
			System.Console.WriteLine(".exe");
			System.Console.WriteLine("  help	- Show this help");
			System.Console.WriteLine("	-msalias [msalias]");
			System.Console.WriteLine("  -parameters [comma separated parameter list]");
			System.Console.WriteLine("Press any key to continue");
			System.Console.ReadLine();
		} // ShowHelp

		/// <summary>
		/// Reads the arguments as name/value pairs, lower-casing each name and stripping its
		/// leading dashes. The loop needs two remaining items, so a trailing name with no value is
		/// dropped. For example, "-MsAlias X -help" yields only msalias=X.
		/// </summary>
		public static AlfaNameValueCollection GetArgumentCollection(string[] args)
		{
			AlfaNameValueCollection nvc = new AlfaNameValueCollection();
			int i = 0;
			while (i < args.Length - 1)
			{
				string s = args[i++].ToLowerInvariant().TrimStart('-');
				string v = args[i++];
				nvc.Add(s, v);
			}

			return nvc;
		} // GetArgumentCollection

		static void Main(string[] args)
		{
			using (var scope = PresentationServicesBuilder.CreateStandaloneAppScope("AlfaIDocUploader", null, null))
			{
				RunApplication(args, scope.ServiceProvider);
			}
		}

		static void RunApplication(string[] args, IServiceProvider serviceProvider)
		{
			AlfaCore.AlfaLogWriter logW = new AlfaCore.AlfaLogWriter();
			AlfaCore.AlfaModelSource msrc = null;
			Script script = new Script();
			string msAlias = "";

			try
			{
				AlfaNameValueCollection nvc = GetArgumentCollection(args);
				// A bare help is reached here only when it has a value. As the last argument it is
				// dropped by the pairing loop, and the missing msalias then shows help anyway.
				if (nvc["help"] != null)
				{
					ShowHelp();
					return;
				}

				msAlias = nvc["msalias"];
				if (msAlias == null)
				{
					ShowHelp();
					return;
				}

				string aPath = nvc["logpath"];
				if (aPath == null)
					aPath = AppDomain.CurrentDomain.BaseDirectory;

				string aFileName;
				string prefix = nvc["logfileprefix"];
				if (prefix != null)
					aFileName = Utils.CreateFileNameWithTime(prefix, "log");
				else
					aFileName = Utils.CreateFileNameWithTime("ScriptExecutor", "log");

				logW.Open(aPath + "\\" + aFileName, false);

				// Modelforrás objektum betöltése
				AlfaCore.AlfaMSAliasManager maManager = new AlfaCore.AlfaMSAliasManager();
				maManager.ReadXml();
				AlfaCore.AlfaMSAlias msa = maManager.Aliases.FindByName(msAlias);
				// Returning here still runs the finally block, which only closes the log because
				// the model source was never created.
				if (msa == null)
				{
					string msg = String.Format(AlfaCore.Tr.Translate("Model source alias {0} not found. No operation is performed."), msAlias);
					logW.WriteError(msg);
					return;
				}

				// Modelforrás elindítása
				msrc = new AlfaCore.AlfaModelSource(true) { ServiceProvider = serviceProvider };
				AlfaCore.AlfaLoginInfo li = AlfaCore.AlfaLoginInfo.CreateSysAdminLoginInfo(msa);
				msrc.Start(li, true, true, false);
				msrc.Context.LogWriter = logW;

				logW.WriteInfo(String.Format(AlfaCore.Tr.Translate("Model source alias {0} started."), msAlias));

				// A save-folderben lévő file-ok áthelyezése az adatbázisba
				script.SetContext(msrc.Context);
				string sParameters = nvc["parameters"];
				AlfaStrArray parameters = new AlfaStrArray();
				if (sParameters != null)
				{
					parameters = new AlfaStrArray(sParameters, ',');
				}
				script.ExecuteScript(parameters);

				return;
			}
			catch (Exception ex)
			{
				// The innermost exception's message is used for both the console and the log.
				while (ex.InnerException != null)
				{
					ex = ex.InnerException;
				}

				System.Console.WriteLine(ex.Message);

				if (logW.IsOpen)
					logW.WriteError(ex.Message);
			}
			finally
			{
				// Each cleanup step has its own try, so a failure while clearing the model source
				// does not keep the log from closing.
				try
				{
					if (msrc != null)
					{
						msrc.Clear();
						string msg = String.Format(AlfaCore.Tr.Translate("Model source alias {0} closed."), msAlias);
						logW.WriteInfo(msg);
					}
				}
				catch { }

				try
				{
					if (logW.IsOpen)
						logW.Close();
				}
				catch { }
			}
		}
	} // EntryPoint
} // AlfaIDocUploader
