/*
 * Runs a command-line administration tool: Main pre-checks the arguments, resolves EntryPoint from
 * a standalone dependency-injection scope and returns ExecuteMain's result as the exit code.
 * ExecuteMain registers help texts, parses the command line and walks the parsed result arguments.
 * Each recognised operation name either opens a model source and database and hands the work to
 * DatabaseAdmin or a restore manager, or reads the alias XML file, changes one alias and writes
 * the file back. The cases share the inherited arguments, logWriter, ms and serviceProvider
 * members, and many create and open logWriter only when needed. Exit codes are 0 for success, 1
 * for bad arguments or missing credentials, 2 for a failed login check or any exception, or the
 * value an operation returns itself.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;


using QuanoLix;

using AlfaCore;
using AlfaCore.ArchiveRestore;
using AlfaCore.Authentication;
using AlfaCore.Design;
using AlfaCore.Infrastructure;
using AlfaCore.Licensing.V5;
using AlfaCore.Rest;

using AlfaInterfaceCommon;

using ExternalSourceSyncronization;

using PrideRen.Infrastructure;

using MibeNor.Model.Configuration;

using Microsoft.Extensions.DependencyInjection;

namespace BradaNex
{
	/// <summary>
	/// Serves both as the program's entry and as the service resolved from the scope; it extends
	/// AlfaInterface and relies on the inherited arguments, logWriter, ms and serviceProvider
	/// members, which the operation cases create, fill and share. Every case reads its inputs from
	/// arguments.ResultArguments or GetArgument, so ParseCommandLineArguments must have run before
	/// any case executes.
	/// </summary>
	public class EntryPoint : AlfaInterface
	{
		/// <summary>The indent of the usage text's lines.</summary>
		private const string Tab = "\t";

		#region Public Methods

		/// <summary>
		/// Main does no parsing itself: it only pre-checks the raw array, then resolves EntryPoint
		/// from a standalone scope and returns ExecuteMain's result as the process exit code. The
		/// using block disposes the scope after ExecuteMain returns, so nothing resolved from it
		/// should be kept beyond this call.
		/// </summary>
		private static int Main(string[] args)
		{
			// GetName().Name is the simple assembly name, without version or culture, and it is
			// the name handed to CreateStandaloneWindowsAppScope.
			var aliasName = System.Reflection.Assembly.GetExecutingAssembly().GetName().Name;

			// A failed pre-check exits with 1 before any scope or log writer exists, so the
			// message goes only to the console, followed by the raw arguments joined with spaces
			// to show what was received.
			if (!CheckForValidOperation(args))
			{
				Console.WriteLine("Invalid operation. Please check the input parameters.");
				Console.WriteLine(string.Join(" ", args));
				return 1;
			}

			using(var scope = PresentationServicesBuilder.CreateStandaloneWindowsAppScope<EntryPoint>(aliasName))
			{
				// Resolving EntryPoint through the scope's provider is what supplies the
				// IServiceProvider the constructor passes to the base class.
				var svc = scope.ServiceProvider.GetRequiredService<EntryPoint>();
				return svc.ExecuteMain(args);
			}
        }

		/// <summary>
		/// This pre-check only guards the workflow command: when no element is exactly "-workflow"
		/// it returns true for any input, including an empty array, and real validation is left to
		/// ParseCommandLineArguments. The Contains test compares whole elements, case-sensitively.
		/// </summary>
		public static bool CheckForValidOperation(string[] args)
		{
			if (args.Contains("-workflow"))
			{
				string operationType;

				// With "-workflow" present, the first argument must be the operation: all hyphens
				// are stripped and the rest must equal "workflow". Example: ["-workflow", "-Auto",
				// "*"] gives "workflow" and passes; ["-msalias", "X", "-workflow"] gives "msalias"
				// and fails. args[0] exists here because Contains found an element.
				operationType = args[0];
				operationType = operationType.Replace("-", "");

				// The set holds one name and uses the default case-sensitive comparer, so a first
				// argument "-Workflow" becomes "Workflow" and is rejected.
				HashSet<string> knownValidOperationsHash = [
					"workflow"
					];

				return knownValidOperationsHash.Contains(operationType) ? true : false;
			}
			return true;
		}

		/// <summary>
		/// Removes the first occurrence of flag and the element right after it. After the first
		/// RemoveAt the value has shifted into idx, which is why the same index is removed twice.
		/// Example: ["-a", "1", "-b"] with "-a" becomes ["-b"]; a flag in last position is removed
		/// alone; an absent flag leaves the list unchanged.
		/// </summary>
		static void RemoveArgumentPair(System.Collections.Generic.List<string> argsList, string flag)
		{
			int idx = argsList.IndexOf(flag);
			if (idx != -1)
			{
				argsList.RemoveAt(idx);                // flag
				// This bound check keeps RemoveAt from throwing when the flag was the last element
				// and no value follows it.
				if (idx < argsList.Count)
				{
					argsList.RemoveAt(idx);            // value (if present)
				}
			}
		}

		/// <summary>
		/// The provider goes to the base class; the code below reads it back as
		/// this.serviceProvider for model sources and for IApplicationUniqueIDProvider.
		/// </summary>
		public EntryPoint(IServiceProvider serviceProvider) : base(serviceProvider)
		{ }

		
		/// <summary>
		/// Registers one help entry per operation through arguments.AddHelpArgument, keyed by the
		/// operation name without its leading hyphen; most of these keys are the same strings the
		/// switch in ExecuteMain dispatches on. Multi-line texts are built in a StringBuilder and
		/// indented with Tab. Init calls this before base.Init.
		/// </summary>
		private void Usage()
		{
			// This first entry spells its indentation as a literal run of tab characters instead
			// of Tab, and it is the only call here that passes a third argument.
			arguments.AddHelpArgument("db_releaserestictedmode"
									  , "This function releases the restricted mode of the associated database. The restricted mode prevents user activity in the user interface when the meta-model is being updated or changes are being saved. Before using this function, it may be necessary to re-execute any meta-model interaction that has not been completed.\r\n" +
										"\t\t\t\t\t\t\t\t\t\t"
										+ "-DbUser <UserName> -DbPassword <Password>",
									  false);

			arguments.AddHelpArgument("db_update", " <amm file> -DbUser -[ <UserName> -DbPassword <Password> or -alfaLoginName <LoginName>  -alfaLoginPassword <LoginPassword> ]");
			arguments.AddHelpArgument("db_delete_audit", "<date in en-GB format DD/MM/YYYY)>");
			arguments.AddHelpArgument("db_anonymize_mm", "This function will anonymize all configured data");
			arguments.AddHelpArgument("db_anonymize_user", "This function will anonymize person data");
			// The userRefs, userNames, UserName, CurrentPassword, NewPassword and
			// RepeatNewPassword entries describe sub-arguments of the operation registered just
			// before them rather than operations of their own.
			arguments.AddHelpArgument("userRefs", "<*|comma separated list of person references to anonymize>");
			arguments.AddHelpArgument("db_regeneratepassword", "<This function will regenerate person password>");
			arguments.AddHelpArgument("userRefs", "<*|comma separated list of person references to regenerate>");
			arguments.AddHelpArgument("userNames"
											  , "<*|comma separated list of person user names to regenerate>");
			arguments.AddHelpArgument("db_setuserpassword", "<This function will set a new password to the person>");
			arguments.AddHelpArgument("UserName", "<user name>");
			arguments.AddHelpArgument("CurrentPassword", "<current password>");
			arguments.AddHelpArgument("NewPassword", "<new password>");
			arguments.AddHelpArgument("RepeatNewPassword", "<repeat new password>");

			arguments.AddHelpArgument("ms_set_db_userpassword", "<This function will overwrite database user and password stored in briritorms.xml>, usage -ms_set_db_userpassword -DbUser db_user_name -DbPassword db_user_password");

			StringBuilder msg;

			// Each block starts with a fresh StringBuilder; AppendLine ends a line with
			// Environment.NewLine, and the closing Append of Tab, where present, ends the text
			// with a single tab and no newline.
			msg = new();
			msg.AppendLine($"<This function will overwrite database connection definition stored in briritorms.xml>");
			// The DbDatabase format shown here is the value the db_set_connection case later
			// stores unchanged in DatabaseFullName.
			msg.AppendLine($"{Tab}{Tab}usage -db_set_connection -DbEncryptConnection (true or false) -DbCleanInvalidChars (true or false) -DbUser UserName -DbPassword Password -DbDatabase Database (format : HostName[:Port][\\Instance]\\DbName, parts in [] can be omitted)");
			arguments.AddHelpArgument("db_set_connection", msg.ToString());

			msg = new();
			// The archive options listed here are not read in this file; the db_archive case
			// passes the whole arguments object to DatabaseAdmin.Archive.
			msg.AppendLine($"<Archive Database to adbz-file>");
			msg.AppendLine($"{Tab}usage");
			msg.AppendLine($"{Tab}{Tab} -db_archive -OutputFile FileName (Example: D:\\tmp\\ShowCase.adbz");
			msg.AppendLine($"{Tab}{Tab}                     [ -DbUser <UserName> -DbPassword <Password> or  -alfaLoginName <LoginName> -alfaLoginPassword <LoginPassword>]");
			msg.AppendLine($"{Tab}{Tab}                    -IncludeUserSettings false/true");
			msg.AppendLine($"{Tab}{Tab}                    -IncludeAudit false/true");
			msg.AppendLine($"{Tab}{Tab}                    -IncludeInternalDocs false/true");
			msg.AppendLine($"{Tab}{Tab}                    -SqueezeAudit	false/true");
			msg.Append($"{Tab}");
			arguments.AddHelpArgument("db_archive", msg.ToString());

			msg = new();
			// Of the restore options, InputFile, IncludeAudit and SqueezeAudit are read directly
			// by the db_restore case, which also reads a CaseSensitivity value not listed here.
			msg.AppendLine($"<Restores Database from adbz-file>");
			msg.AppendLine($"{Tab}usage");
			msg.Append($"{Tab} -db_restore -InputFile FileName (Example: D:\\tmp\\ShowCase.adbz) [-DbUser <UserName> -DbPassword <Password> or  -alfaLoginName <LoginName> -alfaLoginPassword <LoginPassword>] \" -IncludeAudit false/true -SqueezeAudit	false/true");
			msg.Append($"{Tab}");
			arguments.AddHelpArgument("db_restore", msg.ToString());

			msg = new();
			msg.AppendLine($"<Creates Update Meta Model File>");
			msg.AppendLine($"{Tab}<All assemblies will be taken from the database>");
			msg.AppendLine($"{Tab}usage");
			msg.AppendLine($"{Tab} -mm_create_update -MmUpdateName UpdateName -MmUpdateDescription Description -MmUpdateOutputFile FileName");
			msg.Append($"{Tab}{Tab}Example:  -mm_create_update -MmUpdateName \"Update to BRIRITOR 10.4.0\" -MmUpdateDescription \"Update Extensions\" -MmUpdateOutputFile \"D:\\tmp\\ShowCase_update.amm\"");
			msg.Append($"{Tab}");
			arguments.AddHelpArgument("mm_create_update", msg.ToString());

			msg = new();
			msg.AppendLine($"<Creates Update Meta Model File by specified Tags>");
			msg.AppendLine($"{Tab}<All assemblies will be taken from the database>");
			msg.AppendLine($"{Tab}usage");
			msg.AppendLine($"{Tab} -mm_create_update_by_tag -MmUpdateName UpdateName -MmUpdateDescription Description -MmUpdateOutputFile FileName");
			msg.Append($"{Tab}{Tab}Example:  -mm_create_update_by_tag -MmUpdateTags tag -MmConfigFile json_config_file -MmUpdateName \"Update to BRIRITOR 10.4.0\" -MmUpdateDescription \"Update Extensions\" -MmUpdateOutputFile \"D:\\tmp\\ShowCase_update.amm\"");
			msg.Append($"{Tab}");
			arguments.AddHelpArgument("mm_create_update_by_tag", msg.ToString());

			msg = new();
			// The add and delete forms differ only by -value: the editvariables case adds when a
			// non-blank value is given and removes otherwise.
			msg.AppendLine($"<Edit/Add/Delete server varaibles>");
			msg.AppendLine($"{Tab}[ADD or EDIT]");
			msg.AppendLine($"{Tab}{Tab} -editvariables -variable VariableName -value VariableValue");
			msg.AppendLine($"{Tab}[DELETE]");
			msg.AppendLine($"{Tab}{Tab} -editvariables -variable VariableName");
			msg.Append($"{Tab}");
			arguments.AddHelpArgument("editvariables", msg.ToString());

			msg = new();
			msg.AppendLine($"<Clear ADIF Session>");
			msg.AppendLine($"{Tab}{Tab} -scheme_name ADIF Scheme Name -number_of_days Number of Retained Days -level Level (ALL or LOG Content only)");
			msg.Append($"{Tab}");
			arguments.AddHelpArgument("adif_clear_session", msg.ToString());

			msg = new();
			msg.AppendLine($"<Delete Class Table Content>");
			msg.AppendLine($"{Tab}{Tab} -class_name Class Name -report_name Report Name");
			msg.Append($"{Tab}");
			arguments.AddHelpArgument("delete_classtable_content", msg.ToString());

			msg = new();
			msg.AppendLine($"<Delete Audit Table Content>");
			msg.AppendLine($"{Tab}{Tab} -class_name Class Name -report_name Report Name");
			msg.Append($"{Tab}");
			arguments.AddHelpArgument("delete_audittable_content", msg.ToString());

			msg = new();
			msg.AppendLine($"<Rebuild Class Indices>");
			msg.AppendLine($"{Tab}{Tab} -class_names Class Names");
			msg.AppendLine($"{Tab}{Tab} -table_names Table Names");
			msg.AppendLine($"{Tab}{Tab} -all All Tables");
			msg.Append($"{Tab}");
			arguments.AddHelpArgument("rebuild_indices", msg.ToString());

			msg = new();
			msg.AppendLine($"<Add Maintenance Windows>");
			arguments.AddHelpArgument("add_maintenance_window", " <xml file>");

			msg = new();
			msg.AppendLine($"<Replace Maintenance Windows>");
			arguments.AddHelpArgument("replace_maintenance_windows", " <xml file>");
			arguments.AddHelpArgument("enablewindowseventlog", "<This function will enable logging to Windows Event Log configured in briritorms.xml>, usage -enablewindowseventlog");

			msg = new();
			msg.AppendLine($"<This function enables to configure SMTP settings>");
			msg.AppendLine($"{Tab}usage");
			// Every flag listed for SMTP setup is optional for the case itself; only flags present
			// on the command line overwrite stored settings.
			msg.AppendLine($"{Tab}{Tab} -smtp_config_setup -smtp_User <UserName> -smtp_Password <Password>");
			msg.AppendLine($"{Tab}{Tab}                    -smtp_host <SMTPHostAddress>");
			msg.AppendLine($"{Tab}{Tab}                    -smtp_port <SMTPHostPortNumber>");
			msg.AppendLine($"{Tab}{Tab}                    -smtp_usessl false/true");
			msg.AppendLine($"{Tab}{Tab}                    -smtp_usetls false/true");
			msg.Append($"{Tab}");
			arguments.AddHelpArgument("smtp_config_setup", msg.ToString());

			msg = new();
			msg.AppendLine($"<This function creates an alias from template>");
			msg.AppendLine($"{Tab}usage");
			// The template names listed here are the exact, case-sensitive strings CreateAlias
			// switches on.
			msg.AppendLine($"{Tab}{Tab} -msalias <Alias Name> -create_msalias -alias_template <Alias Template>");
			msg.AppendLine($"{Tab}{Tab}{Tab} where <Alias Template> can be one from the list: ServerEnterprise, System, ServerFastlane");
			msg.AppendLine($"{Tab}{Tab}Example: -msalias FastLaneProduction -create_msalias -alias_template ServerFastlane");
			msg.Append($"{Tab}");
			arguments.AddHelpArgument("create_msalias", msg.ToString());

			msg = new();
			msg.AppendLine($"<This function can update following options (HelpServer, WebServer, RestServer, TestWebServer) in an alias>");
			msg.AppendLine($"{Tab}usage");
			msg.AppendLine($"{Tab}{Tab} -msalias <Alias Name> -edit_msalias_options -set_HelpServer <Help Server URL>");
			msg.AppendLine($"{Tab}{Tab} -msalias <Alias Name> -edit_msalias_options -set_WebServer <Web Server URL>");
			msg.AppendLine($"{Tab}{Tab} -msalias <Alias Name> -edit_msalias_options -set_RestServer <Rest Server URL>");
			msg.AppendLine($"{Tab}{Tab} -msalias <Alias Name> -edit_msalias_options -set_TestWebServer <Test Web Server URL>");
			msg.AppendLine($"{Tab}{Tab}Different options can be combined to a single command");
			msg.AppendLine($"{Tab}{Tab}Examples:");
			msg.AppendLine($"{Tab}{Tab} -msalias <Alias Name> -edit_msalias_options -set_HelpServer <Help Server URL> -set_TestWebServer <Test Web Server URL>");
			msg.AppendLine($"{Tab}{Tab}or");
			msg.AppendLine($"{Tab}{Tab} -msalias <Alias Name> -edit_msalias_options -set_WebServer <Web Server URL> -set_RestServer <REST Server URL>");
			msg.Append($"{Tab}");
			arguments.AddHelpArgument("edit_msalias_options", msg.ToString());

			msg = new();
			msg.AppendLine($"<This function imports a license into an alias>");
			msg.AppendLine($"{Tab}usage");
			msg.AppendLine($"{Tab}{Tab} -msalias <Alias Name> [-msaliasesfile <path to briritorms.xml>] -import_license -license_file <path to *.alfaLic file>");
			msg.AppendLine($"{Tab}{Tab}Example: -msalias Briritor_11.6 -import_license -license_file c:\\temp\\TestLicense.alfaLic");
			msg.Append($"{Tab}");
			arguments.AddHelpArgument("import_license", msg.ToString());

			// This file reads none of the workflow sub-flags; the parsed arguments go whole to
			// WorkflowFactory.GetWorkFlow, and the only check here is the pre-check in
			// CheckForValidOperation.
			msg = new();
			msg.AppendLine($"<Batch processing of workflows>");
			msg.AppendLine($"{Tab}usage");
			msg.AppendLine($"{Tab}{Tab}-workflow ");
			msg.AppendLine($"{Tab}{Tab}-<workflowtype(Auto,Check,StepClosure,DeleteFinished,RescanResponsibility)> <workflowname>");
			msg.AppendLine($"{Tab}{Tab}{Tab}-Auto <*|comma separated list of workflow names>");
			msg.AppendLine($"{Tab}{Tab}{Tab}-Check <*|comma separated list of workflow names>");
			msg.AppendLine($"{Tab}{Tab}{Tab}-StepClosure <*|comma separated list of workflow names>");
			msg.AppendLine($"{Tab}{Tab}{Tab}-DeleteFinished <*|comma separated list of workflow names>");
			msg.AppendLine($"{Tab}{Tab}{Tab}-RescanResponsibility <*|comma separated list of workflow names> -RescanMode <*|ResetDelegation,ReapplyStepDelegation,SkipDelegatedSteps>");
			msg.AppendLine($"{Tab}{Tab}-msalias -<Briritor model source alias>");
			msg.AppendLine($"{Tab}{Tab}[ -DbUser <UserName>-DbPassword <Password> or  -alfaLoginName <LoginName> -alfaLoginPassword <LoginPassword>]");
			msg.Append($"{Tab}");
			arguments.AddHelpArgument("workflow", msg.ToString());

			msg = new();
			msg.AppendLine($"<This function perform FullTextSearch indexing operation>");
			msg.AppendLine($"{Tab}usage");
			msg.AppendLine($"{Tab}{Tab} -fulltextsearchutil -SearchGroupName <SearchGroupName> -Language <Language>");
			msg.AppendLine($"{Tab}{Tab}-alfaLoginName -<Briritor login name>");
			msg.AppendLine($"{Tab}{Tab}-alfaLoginPassword -<Briritor login password>");
			msg.AppendLine($"{Tab}{Tab}-msalias -<Briritor model source alias>");
			msg.AppendLine($"{Tab}{Tab}[-msaliasesfile -<Briritor model source aliases file path> (*the briritorms.xml is the default *)]");
			msg.AppendLine($"{Tab}{Tab}                    -readtables <readtables>");
			msg.AppendLine($"{Tab}{Tab}                    -writetables <writetables>");
			msg.AppendLine($"{Tab}{Tab}                    -indextables <indextables>");
			msg.Append($"{Tab}");
			arguments.AddHelpArgument("fulltextsearchutil", msg.ToString());

			msg = new();
			// The flags listed for external source synchronization are not read here; ExecuteMain
			// passes the raw command line to a separate console service for this operation.
			msg.AppendLine($"<External Source Synchronization> ");
			msg.AppendLine($"{Tab}usage");
			msg.AppendLine($"{Tab}{Tab} -externalsourcesynchronization");
			msg.AppendLine($"{Tab}{Tab}-msalias -<Briritor model source alias>");
			msg.AppendLine($"{Tab}{Tab} -source <name of external source>");
			msg.AppendLine($"{Tab}{Tab} -pool <name of external source pool>");
			msg.AppendLine($"{Tab}{Tab}-alfaLoginName -<Briritor login name>");
			msg.AppendLine($"{Tab}{Tab}-alfaLoginPassword -<Briritor login password>");
			msg.AppendLine($"{Tab}{Tab}-disposeafterquery  -<true/false>");
			arguments.AddHelpArgument("externalsourcesynchronization", msg.ToString());

			msg = new();
			msg.AppendLine($"<Restart Events>");
			msg.AppendLine($"{Tab}usage");
			msg.AppendLine($"{Tab}{Tab} -restartevents");
			msg.AppendLine($"{Tab}{Tab}-msalias -<Briritor model source alias>");
			msg.AppendLine($"{Tab}{Tab}-alfaLoginName -<Briritor login name>");
			msg.AppendLine($"{Tab}{Tab}-alfaLoginPassword -<Briritor login password>");
			msg.AppendLine($"{Tab}{Tab} -maxexecutiontime <Maximun run time in minutes>");
			msg.AppendLine($"{Tab}{Tab} -reregistermin <Reregigter minutes for Non-JobScheduler events>");
			arguments.AddHelpArgument("restartevents", msg.ToString());

			msg = new();
			msg.AppendLine($"<Restart Events>");
			msg.AppendLine($"{Tab}usage");
			msg.AppendLine($"{Tab}{Tab} -reschedulelockedjobs");
			msg.AppendLine($"{Tab}{Tab}-msalias -<Briritor model source alias>");
			msg.AppendLine($"{Tab}{Tab}-alfaLoginName -<Briritor login name>");
			msg.AppendLine($"{Tab}{Tab}-alfaLoginPassword -<Briritor login password>");
			arguments.AddHelpArgument("reschedulelockedjobs", msg.ToString());

		}

		/// <summary>
		/// Help entries are registered first and the base initialization runs after them;
		/// ExecuteMain calls this before it changes MandatoryArguments and parses.
		/// </summary>
		public override void Init()
		{
			this.Usage();

			base.Init();
		}

		/// <summary>
		/// Parses the command line, then walks every parsed result argument and runs the operation
		/// whose name matches. A case that returns ends the whole call with its own code; a case
		/// that breaks lets the loop go on, so more than one matching key can run in one call.
		/// Whatever path is taken, finally prints collected warnings and calls Close.
		/// </summary>
		public override int ExecuteMain(string[] args)
		{
			// op holds the name of the last operation that assigned it; finally treats an empty op
			// as "nothing ran", writes a warning and clears ms. Cases that never assign op, or
			// that throw before assigning it, also end up in that branch.
			var op = "";

			try
			{
				Init();
				// The login name and password are taken out of the mandatory set after Init and
				// before parsing, so a command that gives only DbUser and DbPassword still parses;
				// per-operation code such as PrepareLoginInfo then decides which credentials are
				// enough.
				this.arguments.MandatoryArguments.Remove("alfaLoginName");
				this.arguments.MandatoryArguments.Remove("alfaLoginPassword");

				// A parse failure returns 1; finally still runs, so Close is called and, with op
				// still empty, the warning branch is taken.
				if (!this.ParseCommandLineArguments(args))
				{ return 1; }
				this.bArgsToLower = true;
				// The loop runs over a snapshot of the result arguments; the switch compares each
				// entry exactly and case-sensitively, and entries that match no label are skipped.
				AlfaStrArray rArgs = new(this.arguments.ResultArguments);
				for (int k = 0; k < rArgs.Count; k++)
				{
					string sArg = rArgs[k];
					switch (sArg)
					{
						// Archive: ensures an open log writer, builds a login from a clone of the
						// model source alias, starts a model source for the admin product in
						// server mode, then prepares the temp directory, expand manager and
						// translations before DatabaseAdmin.Archive reads its own options from
						// arguments.
						case "db_archive":
							op = rArgs[k];
							if (this.logWriter == null)
							{
								this.logWriter = new AlfaLogWriter();
							}

							if (!this.logWriter.IsOpen)
							{
								this.logWriter.Open();
							}

							// PrepareLoginInfo may write DbUser and DbPassword into the alias it
							// gets by ref, so it receives the result of Clone rather than the
							// alias GetModelSorceAlias returned. A null login means no usable
							// credential pair and ends the call with 1.
							AlfaMSAlias alsArchive = this.GetModelSorceAlias().Clone();
							AlfaLoginInfo liArchive = PrepareLoginInfo(ref alsArchive, op);
							if (liArchive == null)
							{
								return 1;
							}

							this.ms = new AlfaModelSource(true)
							{
								AlfaProduct = AlfaProducts.Admin,
								Context = { LogWriter = this.logWriter },
								Alias = alsArchive,
								ServiceProvider = this.serviceProvider
							};

							// The runtime alias and logging are set from the same clone before
							// Start runs, so the global environment and the model source refer to
							// one alias.
							AlfaRunTimeEnv.Alias = alsArchive;

							AlfaRunTimeEnv.InitBriritorLogging(alsArchive);
							this.ms.AlfaProduct = AlfaProducts.Admin;
							AlfaRunTimeEnv.AlfaMode = AlfaMode.Server;
							this.ms.Start(liArchive, true, true, false);

							this.logWriter.WriteInfo("Archives " + this.ms.Alias.Name + " database.");
							// After Start, the order is temp directory, expand manager in Expand
							// mode, translations loaded and registered, then the archive; an
							// exception at any step skips the rest and the catch returns 2.
							AlfaRunTimeEnv.CreateTmpDir();
							this.ms.CreateExpandManager(DeveloperMode.Expand);
							Tr.InitRuntimeTranslationFromFile();
							Tr.RegisterEnvTranslation();
							DatabaseAdmin dbadminArchive = new(this.ms);
							dbadminArchive.Archive(this.arguments);
							break;
						// Restore: validates the input file, parses the audit flags, optionally
						// checks the application credentials, then opens a database connection
						// directly and runs AlfaDBRestoreManager on the file.
						case "db_restore":
							op = rArgs[k];
							if (this.logWriter == null)
							{
								this.logWriter = new AlfaLogWriter();
							}

							if (!this.logWriter.IsOpen)
							{
								this.logWriter.Open();
							}

							// InputFile must be non-blank and must name an existing file;
							// otherwise the exception reaches the outer catch and the call returns
							// 2.
							string strFileName = this.arguments.ResultArguments["InputFile"];
							if (string.IsNullOrWhiteSpace(strFileName))
							{
								throw new ArgumentException("InputFile not defined");
							}

							FileInfo fi = new(strFileName);
							if (!fi.Exists)
							{
								throw new Exception(strFileName + " does not exist");
							}

							// The extension test is an ordinal string comparison, so ".adbz"
							// passes while ".ADBZ", ".zip" or a file with no extension is
							// rejected.
							if ((fi.Extension != ".adb") && (fi.Extension != ".adbz") && (fi.Extension != ".adb7"))
							{
								throw new Exception("Extension of the file must be \".adb\" or \".adbz\" or \".adb7\"");
							}

							// TryParse leaves false for a missing, blank or unparsable value, so
							// each flag defaults to false; for example "-IncludeAudit yes" gives
							// bAudit false. The CaseSensitivity value is what ends up in
							// IgnoreCaseSensitivity on the restore manager.
							_ = bool.TryParse(this.arguments.ResultArguments["IncludeAudit"], out bool bAudit);
							_ = bool.TryParse(this.arguments.ResultArguments["SqueezeAudit"], out bool bSqueeze);
							_ = bool.TryParse(this.arguments.ResultArguments["CaseSensitivity"], out bool ignoreCaseSensitivity);

							AlfaMSAlias alsRestore = this.GetModelSorceAlias().Clone();
							AlfaLoginInfo liRestore = PrepareLoginInfo(ref alsRestore, op);
							if (liRestore == null)
							{
								return 1;
							}

							// dbAuth follows PrepareLoginInfo's rule: DbUser and DbPassword must
							// both be non-blank. Here it decides whether the login check with the
							// application credentials runs below.
							string dbUserArgument = this.arguments.GetArgument("DbUser");
							string dbPasswordArgument = this.arguments.GetArgument("DbPassword");
							bool dbAuth = false;
							if (!string.IsNullOrWhiteSpace(dbUserArgument) && !string.IsNullOrWhiteSpace(dbPasswordArgument))
							{
								dbAuth = true;
							}

							// This model source skips the database compatibility and product
							// version checks and shares the open log writer.
							this.ms = new AlfaModelSource(true) { CheckDbCompatibility = false, CheckProductVersion = false, Alias = alsRestore, ServiceProvider = this.serviceProvider, Context = { LogWriter = this.logWriter } };
							this.logWriter.WriteInfo($"Restores {this.ms.Alias.Name} database from {strFileName}.");
							this.logWriter.WriteInfo("Include audit trail: " + bAudit.ToString() + ", Squeeze Audit Tables: " + bSqueeze.ToString());
							AlfaRunTimeEnv.Alias = alsRestore;

							AlfaRunTimeEnv.InitBriritorLogging(alsRestore);
							// The Briritor login is checked only when no full DB pair was given. It
							// is checked by starting the model source once. The finally block
							// clears that model source again, so the restore below starts from the
							// same state whether the check ran or not.
							if (!dbAuth)
							{
								try
								{
									this.ms.AlfaProduct = AlfaProducts.Admin;
									AlfaRunTimeEnv.AlfaMode = AlfaMode.Server;
									this.ms.Start(liRestore, true, true, false);
								}
								catch (Exception e)
								{
									// A message containing "alfaclass" in any letter case is
									// reported as an empty or foreign database; any other message
									// is logged as it is. Both paths return 2, after the finally
									// has cleared ms.
									if (e.Message.ToLowerInvariant().Contains("alfaclass"))
									{
										this.logWriter.WriteError("Database empty or not Briritor database. Check Briritor credentials failed");
									}
									else
									{
										this.logWriter.WriteError("Check Briritor credentials failed with error " + e.Message);
									}

									return 2;
								}
								finally
								{
									this.ms.Clear();
								}
							}
							// The database object is built from the restore alias and the
							// application unique ID from the DI container, with compatibility and
							// lock checks off, and is linked to the model source in both
							// directions. This path runs whether or not the model source was
							// started above.
							string applicationUniqueID = this.serviceProvider.GetRequiredService<IApplicationUniqueIDProvider>().ApplicationUniqueID;
							AlfaDatabase db = AlfaDatabase.CreateDatabaseObject(alsRestore, applicationUniqueID);

							db.IsDatabaseCompatibilityCheckRequired = false;
							db.IsDatabaseLockCheckRequired = false;

							this.ms.DB = db;
							db.ModelSource = this.ms;
							db.OpenBriritorConnection(true);
							// BeforeRestoreDatabase runs on the open connection before the restore
							// manager is created, and Run then gets the same file name that was
							// validated above.
							db.BeforeRestoreDatabase();

							ManagerBase man = new AlfaDBRestoreManager(db, DeveloperMode.Expand)
							{
								Audit = bAudit,
								SqueezeAudit = bSqueeze,
								IgnoreCaseSensitivity = ignoreCaseSensitivity
							};
							man.Run(strFileName);
							break;
						// Opens and starts a model source through OpenForDbOperation, then returns
						// ReleaseDbRestrictedMode's result directly as the exit code, leaving the
						// loop.
						case "db_releaserestictedmode":
							op = rArgs[k];
							this.OpenForDbOperation(this.arguments, true);
							DatabaseAdmin dbadminDbReleaseRestictedMode = new(this.ms);
							return dbadminDbReleaseRestictedMode.ReleaseDbRestrictedMode(this.arguments);
						// The login built by OpenForDbOperation is passed on to UpdateFromAmm, and
						// its result becomes the exit code.
						case "db_update":
							op = rArgs[k];
							AlfaLoginInfo liUpdate = this.OpenForDbOperation(this.arguments);
							DatabaseAdmin dbAdminUpdate = new(this.ms);
							return dbAdminUpdate.UpdateFromAmm(this.arguments, liUpdate);
						// Open(true) runs before op is assigned, so if Open throws, finally sees
						// the previous op value, empty unless an earlier case set it, and clears
						// ms. The anonymize, password and batch utility cases use the same order.
						case "db_anonymize_mm":
							this.Open(true);
							DatabaseAdmin dbadminAnonymizeMM = new(this.ms);
							op = rArgs[k];
							return dbadminAnonymizeMM.AnonymizeFunctions(op, this.arguments);
						// Both anonymize cases call AnonymizeFunctions with the operation name;
						// that name is the only difference between them. The same holds for the
						// two password cases and their own methods.
						case "db_anonymize_user":
							this.Open(true);
							DatabaseAdmin dbadmindbAnonymizeUser = new(this.ms);
							op = rArgs[k];
							return dbadmindbAnonymizeUser.AnonymizeFunctions(op, this.arguments);
						case "db_regeneratepassword":
							this.Open(true);
							DatabaseAdmin dbadmindbRegeneratepassword = new(this.ms);
							op = rArgs[k];
							return dbadmindbRegeneratepassword.RegenerateUserPassword(op, this.arguments);
						case "db_setuserpassword":
							this.Open(true);
							DatabaseAdmin dbadmindbSetuserpassword = new(this.ms);
							op = rArgs[k];
							return dbadmindbSetuserpassword.SetUserPassword(op, this.arguments);
						case "db_delete_audit":
							op = rArgs[k];
							// The Briritor login arguments are cleared before Open and OpenMS run.
							// Those calls then see no Briritor credentials from the command line
							// for this operation.
							this.arguments.ResultArguments["alfaloginname"] = null;
							this.arguments.ResultArguments["alfaloginpassword"] = "";
							this.Open(true);
							this.OpenMS();
							DatabaseAdmin dbadmindbDeleteAudit = new(this.ms);
							// The date is the value given with the db_delete_audit flag itself,
							// read under that key from the result arguments; the help text asks
							// for en-GB DD/MM/YYYY. DeleteAudit receives it as an unparsed string
							// and its result is the exit code.
							string date = this.arguments.ResultArguments["db_delete_audit"];
							return dbadmindbDeleteAudit.DeleteAudit(date);
						case "enablewindowseventlog":
							// Works only on the alias XML file and opens no database. Only a null
							// msaliasesfile selects the default file; a present but empty value is
							// passed to ReadXml as it is. A missing alias throws, giving 2.
							string targetalias = this.arguments.ResultArguments["msalias"];
							string msaliasesfile = this.arguments.ResultArguments["msaliasesfile"];
							AlfaMSAliasManager am = new();
							if (msaliasesfile != null)
							{
								am.ReadXml(msaliasesfile);
							}
							else
							{
								am.ReadXml();
							}

							AlfaMSAlias alfaMSAlias = am.Aliases.FindByName(targetalias);
							if (alfaMSAlias == null)
							{
								throw new Exception(string.Format(Tr.Translate("MSalias {0} not found."), targetalias));
							}
							// The source is registered only when LogSourceName is non-blank; the
							// console line is printed only when RegisterLogSource returns true,
							// otherwise the case ends without output.
							if (string.IsNullOrEmpty(alfaMSAlias.LogConfig.LogSourceName) == false && string.IsNullOrWhiteSpace(alfaMSAlias.LogConfig.LogSourceName) == false)
							{
								if (LogWriterBase.RegisterLogSource(alfaMSAlias.LogConfig.LogSourceName))
								{
									Console.WriteLine("Alias was registered to use Windows Event Log with source name " + alfaMSAlias.LogConfig.LogSourceName);
								}
							}
							break;
						// Both DbUser and DbPassword must be non-blank, or the call ends with 2
						// before the alias file is read; on success the alias's stored database
						// user and password are replaced and the manager writes the file.
						case "ms_set_db_userpassword":
							string msaliasMsUserPassword = this.arguments.ResultArguments["msalias"];
							string msaliasesfileMsUserPassword = this.arguments.ResultArguments["msaliasesfile"];

							string dbUser = this.arguments.GetArgument("DbUser");
							if (string.IsNullOrWhiteSpace(dbUser))
							{
								throw new Exception(Tr.Translate("Database user must be defined"));
							}

							string dbPassword = this.arguments.GetArgument("DbPassword");
							if (string.IsNullOrWhiteSpace(dbPassword))
							{
								throw new Exception(Tr.Translate("Database password must be defined"));
							}

							AlfaMSAliasManager amMsUserPassword = new();
							if (msaliasesfileMsUserPassword != null)
							{
								amMsUserPassword.ReadXml(msaliasesfileMsUserPassword);
							}
							else
							{
								amMsUserPassword.ReadXml();
							}

							AlfaMSAlias alfaMSAliasMsUserPassword = amMsUserPassword.Aliases.FindByName(msaliasMsUserPassword);
							if (alfaMSAliasMsUserPassword == null)
							{
								throw new Exception(string.Format(Tr.Translate("MSalias {0} not found."), msaliasMsUserPassword));
							}
							alfaMSAliasMsUserPassword.DatabaseUserName = dbUser;
							alfaMSAliasMsUserPassword.DatabaseUserPassword = dbPassword;
							amMsUserPassword.WriteXml();
							break;
						// The two booleans default to false when absent, blank or unparsable;
						// user, password and database are required through
						// ValidateMandatoryOption, which throws and so ends the call with 2.
						case "db_set_connection":
							string msaliasSetConn = this.arguments.ResultArguments["msalias"];
							string msaliasesfileSetConn = this.arguments.ResultArguments["msaliasesfile"];

							string dbEncryptConnectionSetConn = this.arguments.ResultArguments["DbEncryptConnection"];
							string dbCleanInvalidCharsSetConn = this.arguments.ResultArguments["DbCleanInvalidChars"];
							string dbUserSetConn = this.arguments.ResultArguments["DbUser"];
							string dbPasswordSetConn = this.arguments.ResultArguments["DbPassword"];
							string dbDatabaseSetConn = this.arguments.ResultArguments["DbDatabase"];

							bool dbEncryptConnection = false;
							bool dbCleanInvalidChars = false;

							if (!string.IsNullOrWhiteSpace(dbEncryptConnectionSetConn))
							{
								_ = bool.TryParse(dbEncryptConnectionSetConn, out dbEncryptConnection);
							}

							if (!string.IsNullOrWhiteSpace(dbCleanInvalidCharsSetConn))
							{
								_ = bool.TryParse(dbCleanInvalidCharsSetConn, out dbCleanInvalidChars);
							}

							ValidateMandatoryOption(dbUserSetConn, "User Name must be defined");
							ValidateMandatoryOption(dbPasswordSetConn, "Password must be defined");
							ValidateMandatoryOption(dbDatabaseSetConn, "Database connection string in format : \"HostName[:Port][\\Instance]\\DbName\" (parts in [] can be omitted) must be defined");

							AlfaMSAliasManager amMsDBSetConn = new();
							if (msaliasesfileSetConn != null)
							{
								amMsDBSetConn.ReadXml(msaliasesfileSetConn);
							}
							else
							{
								amMsDBSetConn.ReadXml();
							}

							AlfaMSAlias alfaMSAliasMsDBSetConn = amMsDBSetConn.Aliases.FindByName(msaliasSetConn);
							if (alfaMSAliasMsDBSetConn == null)
							{
								throw new Exception(string.Format(Tr.Translate("MSalias {0} not found."), msaliasSetConn));
							}
							// All five connection fields are overwritten together, including both
							// booleans, so leaving out -DbEncryptConnection stores false rather
							// than keeping the old value.
							alfaMSAliasMsDBSetConn.DBCleanInvalidChars = dbCleanInvalidChars;
							alfaMSAliasMsDBSetConn.EncryptConnection = dbEncryptConnection;
							alfaMSAliasMsDBSetConn.DatabaseUserName = dbUserSetConn;
							alfaMSAliasMsDBSetConn.DatabaseUserPassword = dbPasswordSetConn;
							alfaMSAliasMsDBSetConn.DatabaseFullName = dbDatabaseSetConn;
							amMsDBSetConn.WriteXml();
							break;

						// These three cases open the model source with Open(true) and hand all
						// arguments to one DatabaseAdmin method; nothing is returned, so the loop
						// continues and the call ends with 0 unless an exception occurs.
						case "mm_create_update":
							op = rArgs[k];
							this.Open(true);
							DatabaseAdmin dbadminCrUp = new(this.ms);
							dbadminCrUp.CreateUpdateFile(this.arguments);
							break;
						case "rebuild_audit_triggers":
							op = rArgs[k];
							this.Open(true);
							DatabaseAdmin dbadminReCrTr = new(this.ms);
							dbadminReCrTr.RebuildAuditTriggers(this.arguments);
							break;
						case "mm_create_update_by_tag":
							op = rArgs[k];
							this.Open(true);
							DatabaseAdmin dbadminCrUpByTag = new(this.ms);
							dbadminCrUpByTag.CreateUpdateFileByTag(this.arguments);
							break;
						// -variable is required. A non-blank -value adds the variable, a missing
						// or blank one removes it. Example: "-variable X -value 1" adds X with
						// value 1, "-variable X" removes X. The alias file is written back in both
						// cases.
						case "editvariables":
							op = rArgs[k];
							string targetAlias = this.arguments.ResultArguments["msalias"];
							string aliasesFile = this.arguments.ResultArguments["msaliasesfile"];

							string varName = this.arguments.GetArgument("variable");
							if (string.IsNullOrWhiteSpace(varName))
							{
								throw new Exception(Tr.Translate("Variable Name not defined"));
							}

							string varValue = this.arguments.GetArgument("value");
							bool doAdd = !string.IsNullOrWhiteSpace(varValue);

							AlfaMSAliasManager alfaMSAliasManager = new();
							if (aliasesFile != null)
							{
								alfaMSAliasManager.ReadXml(aliasesFile);
							}
							else
							{
								alfaMSAliasManager.ReadXml();
							}

							AlfaMSAlias alfaMSAlias1 = alfaMSAliasManager.Aliases.FindByName(targetAlias);
							if (alfaMSAlias1 == null)
							{
								throw new Exception(string.Format(Tr.Translate("MSalias {0} not found."), targetAlias));
							}
							if (doAdd)
							{
								alfaMSAlias1.ServerOptions.ServerVars.Add(varName, varValue);
							}
							else
							{
								alfaMSAlias1.ServerOptions.ServerVars.Remove(varName);
							}
							alfaMSAliasManager.WriteXml();
							break;

						// Unlike the other DatabaseAdmin cases, this one opens through
						// OpenForDbOperation with a started model source and never assigns op.
						case "trigger_monitoring_event_single":
							this.OpenForDbOperation(this.arguments, true);
							DatabaseAdmin dbadmintrigger_monitoring_event_single = new(this.ms);
							dbadmintrigger_monitoring_event_single.TriggerMonitoringEventSingle(this.arguments);
							break;
						// These operations share one path: op carries the operation name into
						// RunBatchUtility, and its return value is discarded, so they exit with 0
						// unless they throw.
						case "rebuild_indices":
						case "adif_clear_session":
						case "fulltextsearchutil":
						case "add_maintenance_window":
						case "delete_classtable_content":
						case "delete_audittable_content":
						case "replace_maintenance_windows":
						case "register_jobschedule_wakeupevent":
							this.Open(true);
							op = rArgs[k];
							DatabaseAdmin dbadminRunUtilOpAuto = new(this.ms);
							_ = dbadminRunUtilOpAuto.RunBatchUtility(op, this.arguments);
							break;
						// restartevents and reschedulelockedjobs follow the same Open(true) then
						// DatabaseAdmin pattern, each calling its own method with all arguments.
						case "restartevents":
							this.Open(true);
							op = rArgs[k];
							DatabaseAdmin dbadminrestartevents = new(this.ms);
							dbadminrestartevents.RestartEvents(this.arguments);
							break;
						case "reschedulelockedjobs":
							this.Open(true);
							op = rArgs[k];
							DatabaseAdmin dbadminreschedulelockedjobs = new(this.ms);
							dbadminreschedulelockedjobs.RescheduleLockedJobs(this.arguments);
							break;
						// The alias-editing operations below catch the errors of their main steps
						// inside the called method and only print them, so those errors do not
						// reach the outer catch and the call still returns 0.
						case "smtp_config_setup":
							SetupSmtpConfigs(this.arguments);
							break;
						case "edit_msalias_options":
							op = rArgs[k];
							SetAliasOptions(this.arguments);
							break;
						case "create_msalias":
							op = rArgs[k];
							CreateAlias(this.arguments);
							break;
						// Opens a started model source and starts the workflow object the factory
						// builds from ms and the parsed arguments.
						case "workflow":
							this.OpenForDbOperation(this.arguments, true);
							WorkflowFactory.GetWorkFlow(this.ms, this.arguments).Start();
							break;
						case "import_license":
							op = rArgs[k];
							ImportLicense(this.arguments);
							break;

						case "externalsourcesynchronization":
							// Runs in a second scope named after the same assembly and receives
							// the raw command line, not the parsed arguments; its return value is
							// ignored and op stays empty.
							using(var extSrcScope = PresentationServicesBuilder.CreateStandaloneWindowsAppScope<ExternalSourceSyncronizationConsole>(System.Reflection.Assembly.GetExecutingAssembly().GetName().Name))
							{
								var extSrc = extSrcScope.ServiceProvider.GetRequiredService<ExternalSourceSyncronizationConsole>();
								extSrc.ExecuteMain(args);
							}
							break;
                    }
				}
				// Reached when the loop ends without a return, including when no entry matched any
				// case.
				return 0;
			}
			catch (Exception e)
			{
				// Only one level of InnerException is unwrapped, so the message reported is that
				// of the direct inner exception when one exists.
				if (e.InnerException != null)
				{
					e = e.InnerException;
				}

				// The log writer gets the error only if it was created and opened, which many
				// operations do only on demand; LogHelper and the console always receive it.
				if ((this.logWriter != null) && this.logWriter.IsOpen)
				{
					this.logWriter.WriteError(e);
				}

				LogHelper.WriteError(LogSubjects.Application, e.Message, e);
				Console.WriteLine("Technical Error Message: " + e.Message);
				return 2;
			}
			finally
			{
				// Warnings collected by the log writer are printed on the console; a failure while
				// printing is only logged at debug level, so it cannot replace the return value
				// already chosen.
				if ((this.logWriter != null) && (this.logWriter.Warnings != ""))
				{
					try
					{
						Console.WriteLine(this.logWriter.Warnings);
					}
					catch (Exception e)
					{
						LogHelper.WriteDebug(LogSubjects.Application, e.Message, e);
					}
				}

				// With op empty, the warning is written and any model source is cleared and
				// dropped before Close; with op set, ms is left as it is when Close runs.
				if (string.IsNullOrEmpty(op))
				{
					if ((this.logWriter != null) && (this.logWriter.IsOpen))
					{
						this.logWriter.WriteWarning("No operation has been found to execute");
					}

					if (this.ms != null)
					{
						this.ms.Clear();
					}

					this.ms = null;
				}
				Close();
			}
		}

		#endregion Public Methods

		#region Private Methods

		/// <summary>
		/// Creates <see cref="LogWriter" /> if not exists
		/// Creates <see cref="ModelSource" /> object, if it is not created
		/// Creates <see cref="LoginInfo" /> object and fill username and password from <see cref="ParseCommandLineArguments" />
		/// </summary>
		private AlfaLoginInfo OpenForDbOperation(AlfaInterfaceArguments arguments, bool bStart = true)
		{
			// The log writer is created and opened on demand, as in the operation cases, so the
			// model source below can share it.
			if (this.logWriter == null)
			{
				this.logWriter = new AlfaLogWriter();
			}

			if (!this.logWriter.IsOpen)
			{
				this.logWriter.Open();
			}

			// The alias from GetModelSorceAlias stays unchanged and the DB credentials go into its
			// clone. When DbUser is non-blank, DbPassword is copied as given, even if blank.
			AlfaMSAlias tempAlias = GetModelSorceAlias();
			AlfaMSAlias alsDBRestore = tempAlias.Clone();

			if (!string.IsNullOrWhiteSpace(arguments.GetArgument("DbUser")))
			{
				alsDBRestore.DatabaseUserName = arguments.GetArgument("DbUser");
				alsDBRestore.DatabaseUserPassword = arguments.GetArgument("DbPassword");
			}

			// The login is always a sysadmin login built from the clone, whatever application
			// credentials the command line holds.
			AlfaLoginInfo login = AlfaLoginInfo.CreateSysAdminLoginInfo(alsDBRestore);
			// Compatibility, product version and access checks are all turned off for this model
			// source.
			this.ms = new AlfaModelSource(true)
			{
				CheckDbCompatibility = false,
				CheckProductVersion = false,
				CheckDbAccess = false,
				Alias = alsDBRestore,
				ServiceProvider = this.serviceProvider
			};
			this.ms.Context.LogWriter = this.logWriter;

			// Runtime alias and logging use the unchanged alias at this point and are switched to
			// login.Alias only just before returning.
			AlfaRunTimeEnv.Alias = tempAlias;
			AlfaRunTimeEnv.InitBriritorLogging(tempAlias);

			var appIdProvider = this.serviceProvider.GetRequiredService<IApplicationUniqueIDProvider>();
			string applicationUniqueID = appIdProvider.ApplicationUniqueID;
			// The database is opened before it is linked to ms, the reverse order of the restore
			// case; each side ends up holding a reference to the other.
			AlfaDatabase alfaDB = AlfaDatabase.CreateDatabaseObject(alsDBRestore, applicationUniqueID);

			alfaDB.IsDatabaseCompatibilityCheckRequired = false;
			alfaDB.IsDatabaseLockCheckRequired = false;
			alfaDB.OpenBriritorConnection(true);
			alfaDB.ModelSource = this.ms;
			this.ms.DB = alfaDB;

			// Every caller in this file passes true, so the model source is started on the open
			// database and an expand manager is created.
			if (bStart)
			{
				this.ms.Start(alfaDB, false);
				this.ms.CreateExpandManager(DeveloperMode.Expand);
			}

			AlfaRunTimeEnv.Alias = login.Alias;
			// The temp directory is created last; the returned login is what the db_update case
			// passes on to UpdateFromAmm.
			AlfaRunTimeEnv.CreateTmpDir();
			return login;
		}

		/// <summary>
		/// Sets <see cref="LoginInfo" /> depends on available parameters Username, Password, DBUsername and DBPassword
		/// creates <see cref="ModelSource" /> object if it is not exist
		/// </summary>
		private AlfaLoginInfo InitMsConnection(string username, string password)
		{
			// Opens through the base Open without starting, then writes the given DB user and
			// password straight into ms.Alias, so the change applies to the model source's own
			// alias; console echo of the log writer then follows its verbose mode.
			this.Open(false);
			this.ms.Alias.DatabaseUserName = username;
			this.ms.Alias.DatabaseUserPassword = password;
			AlfaLoginInfo loginInfo = AlfaLoginInfo.CreateSysAdminLoginInfo(this.ms.Alias);
			this.logWriter.WriteConsole = this.logWriter.IsVerboseMode;
			return loginInfo;
		}

		/// <summary>
		/// Blank means null, empty or whitespace. The message is printed in red and the color is
		/// reset before throwing, so the console is back to normal when the outer catch prints.
		/// </summary>
		private static void ValidateMandatoryOption(string value, string errorMessage)
		{
			if (string.IsNullOrWhiteSpace(value))
			{
				Console.ForegroundColor = ConsoleColor.Red;
				Console.WriteLine(errorMessage);
				Console.ResetColor();
				throw new Exception(errorMessage);
			}
		}

		private void SetupSmtpConfigs(AlfaInterfaceArguments arguments)
		{

			// Updates the SMTP settings of one alias in the alias XML file. Only settings whose
			// flag is present change; the rest keep their stored values. Errors from the main
			// steps are logged and printed here, and the completion message is written either way.
			if (this.logWriter == null)
			{
				this.logWriter = new AlfaLogWriter();
			}

			if (!this.logWriter.IsOpen)
			{
				this.logWriter.Open();
			}

			this.logWriter.WriteInfo("smtp_config_setup operation started.");

			string msg = string.Empty;
			try
			{
				// msalias must be non-blank; unlike the ExecuteMain cases, a blank msaliasesfile,
				// not only a null one, selects the default file.
				string targetAlias = arguments.ResultArguments["msalias"];
				string aliasesFile = arguments.ResultArguments["msaliasesfile"];

				if (string.IsNullOrWhiteSpace(targetAlias))
				{
					msg = Tr.Translate("MSalias must be defined.");
					throw new Exception(msg);
				}

				string userName = arguments.GetArgument("smtp_User");
				string password = arguments.GetArgument("smtp_Password");
				string host = arguments.GetArgument("smtp_host");
				string portNumber = arguments.GetArgument("smtp_port");

				string sslString = arguments.GetArgument("smtp_usessl");
				string tlsString = arguments.GetArgument("smtp_usetls");

				bool useSsl = false;
				bool useTls = false;
				bool allowMissingCreds = true;

				// -1 marks "no port given": a missing or blank -smtp_port leaves it at -1, and the
				// stored port is then kept.
				int port = -1;

				// A missing, blank or unparsable SSL or TLS value leaves the flag false.
				if (!string.IsNullOrWhiteSpace(sslString))
				{
					_ = bool.TryParse(sslString, out useSsl);
				}

				if (!string.IsNullOrWhiteSpace(tlsString))
				{
					_ = bool.TryParse(tlsString, out useTls);
				}

				if (!string.IsNullOrWhiteSpace(portNumber))
				{
					_ = int.TryParse(portNumber, out port);
				}

				// A flag that is present with a blank value yields an empty string, so the stored
				// user name or password is cleared rather than kept.
				userName = (arguments.ResultArguments.ContainsKey("smtp_User")) && string.IsNullOrWhiteSpace(userName) ? string.Empty : userName;
				password = (arguments.ResultArguments.ContainsKey("smtp_Password")) && string.IsNullOrWhiteSpace(password) ? string.Empty : password;

				// allowMissingCreds ends up true only when both user name and password are
				// non-blank, and it is stored as EnableAuthentication. Example: user "mail" with a
				// blank password turns authentication off. The test uses the values read from this
				// command line, not the stored ones.
				if (string.IsNullOrWhiteSpace(userName) || string.IsNullOrWhiteSpace(password))
				{
					allowMissingCreds = false;
				}

				AlfaMSAliasManager am = new();
				if (!string.IsNullOrWhiteSpace(aliasesFile))
				{
					am.ReadXml(aliasesFile);
				}
				else
				{
					am.ReadXml();
				}

				msg = "Reading MS alias file. " + aliasesFile;
				this.logWriter.WriteInfo(msg);
				Console.WriteLine(msg);

				AlfaMSAlias targetMsAlias = am.Aliases.FindByName(targetAlias);
				if (targetMsAlias == null)
				{
					msg = string.Format(Tr.Translate("MSalias {0} not found."), targetAlias);
					throw new Exception(msg);
				}

				// ContainsKey decides per field: a present flag overwrites, an absent one keeps
				// the stored value. The port uses the -1 marker instead of ContainsKey.
				targetMsAlias.ServerOptions.SMTPConfig.UserName = arguments.ResultArguments.ContainsKey("smtp_User") ? userName : targetMsAlias.ServerOptions.SMTPConfig.UserName;
				targetMsAlias.ServerOptions.SMTPConfig.Password = arguments.ResultArguments.ContainsKey("smtp_Password") ? password : targetMsAlias.ServerOptions.SMTPConfig.Password;
				targetMsAlias.ServerOptions.SMTPConfig.Host = arguments.ResultArguments.ContainsKey("smtp_host") ? host : targetMsAlias.ServerOptions.SMTPConfig.Host;
				targetMsAlias.ServerOptions.SMTPConfig.Port = port != -1 ? port : targetMsAlias.ServerOptions.SMTPConfig.Port;

				// EnableSSL property will still control if SSL is enabled - now for backward compatibility
				// we can explicitly control TLS usage
				targetMsAlias.ServerOptions.SMTPConfig.EnableSSL = arguments.ResultArguments.ContainsKey("smtp_usessl") ? useSsl : targetMsAlias.ServerOptions.SMTPConfig.EnableSSL;

				// TLS set to true forces EnableSSL on and SslMode to TLS; otherwise SslMode is
				// recomputed by GetSSLMode from the config as it stands, after EnableSSL above has
				// been applied.
				if (arguments.ResultArguments.ContainsKey("smtp_usetls") ? useTls : false)
				{
					targetMsAlias.ServerOptions.SMTPConfig.EnableSSL = true;
					targetMsAlias.ServerOptions.SMTPConfig.SslMode = SMTPSSLModes.SMTPSSLModesEnum.TLS;
				}
				else
				{
					SMTPSSLModes.SMTPSSLModesEnum eSMTPSSLMode = targetMsAlias.ServerOptions.SMTPConfig.GetSSLMode();
					targetMsAlias.ServerOptions.SMTPConfig.SslMode = eSMTPSSLMode;
				}

				targetMsAlias.ServerOptions.SMTPConfig.EnableAuthentication = allowMissingCreds;

				msg = "Updating MS alias " + targetAlias + ".";
				this.logWriter.WriteInfo(msg);
				Console.WriteLine(msg);

				// WriteXml is reached only when every earlier step succeeded; any exception above
				// means nothing is written.
				am.WriteXml();
			}
			catch (Exception e)
			{
				this.logWriter.WriteError(e.Message);
				Console.WriteLine(e.Message);
			}

			msg = "smtp_config_setup operation completed.";
			this.logWriter.WriteInfo(msg);
			Console.WriteLine(msg);
		}

		private void ImportLicense(AlfaInterfaceArguments importLicenseArguments)
		{
			// Imports a license file into one alias, saves the alias file and, when credentials
			// are given, rescans the license through a started model source. Errors from the main
			// steps are logged and printed here, so ExecuteMain returns 0 either way.
			if (this.logWriter == null)
			{
				this.logWriter = new AlfaLogWriter();
			}

			if (!this.logWriter.IsOpen)
			{
				this.logWriter.Open();
			}

			this.logWriter.WriteInfo("import_license operation started.");

			string msg;
			try
			{
				string targetAlias = importLicenseArguments.ResultArguments["msalias"];
				string aliasesFile = importLicenseArguments.ResultArguments["msaliasesfile"];

				if (string.IsNullOrWhiteSpace(targetAlias))
				{
					msg = Tr.Translate("Alias must be defined.");
					throw new Exception(msg);
				}

				string licenseFile = importLicenseArguments.GetArgument("license_file");

				if (string.IsNullOrWhiteSpace(licenseFile))
				{
					msg = Tr.Translate("License file path must be defined.");
					throw new Exception(msg);
				}

				// Unlike the edit operations, a missing alias file is first created, at the given
				// path or at AlfaMSAliasManager.FileFullName, and then read; a creation failure is
				// rethrown with a translated prefix.
				AlfaMSAliasManager am = new();
				if (!string.IsNullOrWhiteSpace(aliasesFile))
				{
					if (!File.Exists(aliasesFile))
					{
						try
						{
							msg = "Creating MS alias file. " + aliasesFile;
							this.logWriter.WriteInfo(msg);
							Console.WriteLine(msg);
							am.CreateNewAliasFile(aliasesFile);
						}
						catch (Exception e)
						{
							msg = Tr.Translate("Unable to create MSalias file " + e.Message);
							throw new Exception(msg);
						}
					}

					am.ReadXml(aliasesFile);
				}
				else
				{
					if (!File.Exists(AlfaMSAliasManager.FileFullName))
					{
						try
						{
							msg = "Creating briritorms.xml file. " + AlfaMSAliasManager.FileFullName;
							this.logWriter.WriteInfo(msg);
							Console.WriteLine(msg);
							am.CreateNewAliasFile();
						}
						catch (Exception e)
						{
							msg = Tr.Translate("Unable to create briritorms.xml file " + e.Message);
							throw new Exception(msg);
						}
					}

					am.ReadXml();
				}

				msg = "Reading briritorms.xml file. " + aliasesFile;
				this.logWriter.WriteInfo(msg);
				Console.WriteLine(msg);

				// The alias must already exist and the license file must exist on disk; either
				// failure ends the import before anything is changed.
				AlfaMSAlias targetMsAlias = am.Aliases.FindByName(targetAlias);

				if (targetMsAlias == null)
				{
					msg = string.Format(Tr.Translate("Alias with the name {0} should exist."), targetAlias);
					throw new Exception(msg);
				}

				if (!new FileInfo(licenseFile).Exists)
				{
					msg = string.Format(Tr.Translate("Provided license file {0} should exist."), licenseFile);
					throw new Exception(msg);
				}

				(bool success, string errorMessage) = AlfaCore.Licensing.V5.Utils.ImportLicenseFromFile(licenseFile, targetMsAlias.DatabasePath + "+" + targetMsAlias.DatabaseName, out (string blobValue, string customerName, FenlaNex.Licensing.General.LicenseType licenseType, FenlaNex.Licensing.General.EnvironmentType environmentType, FenlaNex.Licensing.General.InstanceType instanceType, DateTime validUntil, string licensedVersion) outputTuple);

				// The import receives the license path and a key made of DatabasePath, "+" and
				// DatabaseName; on success it yields the blob stored as LicenseKey plus the
				// details printed below, and on failure its error message is thrown.
				if (success)
				{
					targetMsAlias.LicenseKey = outputTuple.blobValue;

					StringBuilder licenseData = new();
					licenseData.AppendLine(Tr.Translate("License was successfully imported for:"));
					licenseData.AppendLine($"Customer Name   : {outputTuple.customerName}");
					licenseData.AppendLine($"Licensed Ver.   : {outputTuple.licensedVersion}");
					licenseData.AppendLine($"License Valid   : {outputTuple.validUntil}");
					licenseData.AppendLine($"License type    : {outputTuple.licenseType.GetDescription()}");
					licenseData.AppendLine($"Environment type: {outputTuple.environmentType.GetDescription()}");
					// The rescan runs only when PrepareLoginInfo finds a credential pair; without
					// one it logs an error and the rescan is skipped, but the key is still saved.
					// Any DB credentials go into the clone passed by ref, while the model source
					// itself is given targetMsAlias.
					AlfaMSAlias alsLicenseRescan = targetMsAlias.Clone();
					AlfaLoginInfo liLicenseRescan = PrepareLoginInfo(ref alsLicenseRescan, "import_license");
					if (liLicenseRescan != null)
					{
						licenseData.AppendLine("License rescan started.");
						this.ms = new AlfaModelSource(true)
						{
							AlfaProduct = AlfaProducts.Admin,
							Context = { LogWriter = this.logWriter },
							Alias = targetMsAlias,
							ServiceProvider = this.serviceProvider
						};

						AlfaRunTimeEnv.Alias = targetMsAlias;

						AlfaRunTimeEnv.InitBriritorLogging(targetMsAlias);
						this.ms.AlfaProduct = AlfaProducts.Admin;
						AlfaRunTimeEnv.AlfaMode = AlfaMode.Server;
						this.ms.Start(liLicenseRescan, true, true, true);
						this.ms.RescanLicense();
						licenseData.AppendLine("License rescan completed.");
					}

					msg = licenseData.ToString();
					this.logWriter.WriteInfo(msg);
					Console.WriteLine(msg);
				}
				else
				{
					throw new Exception(errorMessage);
				}

				// WriteXml saves the new LicenseKey; an earlier exception skips it, so a failed
				// import leaves the file as read.
				msg = "Updating MS alias " + targetAlias + ".";
				this.logWriter.WriteInfo(msg);
				Console.WriteLine(msg);

				am.WriteXml();
			}
			catch (Exception e)
			{
				this.logWriter.WriteError(e.Message);
				Console.WriteLine(e.Message);
			}

			msg = "import_license operation completed.";
			this.logWriter.WriteInfo(msg);
			Console.WriteLine(msg);
		}

		/// <summary>
		/// Adds a new alias, built from a named template, to the alias XML file, creating the file
		/// first if needed. An existing alias with the same name stops the operation before
		/// anything is built; errors are logged and printed here.
		/// </summary>
		private void CreateAlias(AlfaInterfaceArguments createAliasArguments)
		{
			if (this.logWriter == null)
			{
				this.logWriter = new AlfaLogWriter();
			}

			if (!this.logWriter.IsOpen)
			{
				this.logWriter.Open();
			}

			this.logWriter.WriteInfo("create_msalias operation started.");

			string msg;
			try
			{
				string targetAlias = createAliasArguments.ResultArguments["msalias"];
				string aliasesFile = createAliasArguments.ResultArguments["msaliasesfile"];

				if (string.IsNullOrWhiteSpace(targetAlias))
				{
					msg = Tr.Translate("Alias must be defined.");
					throw new Exception(msg);
				}

				string aliasTemplate = createAliasArguments.GetArgument("alias_template");

				if (string.IsNullOrWhiteSpace(aliasTemplate))
				{
					msg = Tr.Translate("Alias template must be defined.");
					throw new Exception(msg);
				}

				AlfaMSAliasManager am = new();
				if (!string.IsNullOrWhiteSpace(aliasesFile))
				{
					if (!File.Exists(aliasesFile))
					{
						try
						{
							msg = "Creating briritorms.xml file. " + aliasesFile;
							this.logWriter.WriteInfo(msg);
							Console.WriteLine(msg);
							am.CreateNewAliasFile(aliasesFile);
						}
						catch (Exception e)
						{
							msg = Tr.Translate("Unable to create briritorms.xml file " + e.Message);
							throw new Exception(msg);
						}
					}

					am.ReadXml(aliasesFile);
				}
				else
				{
					if (!File.Exists(AlfaMSAliasManager.FileFullName))
					{
						try
						{
							msg = "Creating MS alias file. " + AlfaMSAliasManager.FileFullName;
							this.logWriter.WriteInfo(msg);
							Console.WriteLine(msg);
							am.CreateNewAliasFile();
						}
						catch (Exception e)
						{
							msg = Tr.Translate("Unable to create briritorms.xml file " + e.Message);
							throw new Exception(msg);
						}
					}

					am.ReadXml();
				}

				msg = "Reading briritorms.xml file. " + aliasesFile;
				this.logWriter.WriteInfo(msg);
				Console.WriteLine(msg);


				// Name lookup runs after the file is read, so an alias already in the file blocks
				// creation and nothing is written.
				if (am.Aliases.FindByName(targetAlias) != null)
				{
					msg = string.Format(Tr.Translate("Alias with the name {0} already exists."), targetAlias);
					throw new Exception(msg);
				}

				// Template names are matched exactly and case-sensitively; "Remote" and any
				// unknown name print a message and throw, which the catch below reports, so
				// nothing is written.
				switch (aliasTemplate)
				{
					case "ServerEnterprise":
						NewServerEnterpriseAlias(am, targetAlias);
						break;

					case "Remote":
						msg = Tr.Translate("Creation of remote MS alias is not supported.");
						this.logWriter.WriteInfo(msg);
						Console.WriteLine(msg);
						throw new Exception(msg);

					case "System":
						NewSystemAlias(am, targetAlias);
						break;
					case "ServerFastlane":
						NewServerFastlaneAlias(am, targetAlias);
						break;

					default:
						msg = Tr.Translate("Unknown MS alias template.");
						this.logWriter.WriteInfo(msg);
						Console.WriteLine(msg);
						throw new Exception(msg);

				}

				msg = "Updating MS alias " + targetAlias + ".";
				this.logWriter.WriteInfo(msg);
				Console.WriteLine(msg);

				am.WriteXml();
			}
			catch (Exception e)
			{
				this.logWriter.WriteError(e.Message);
				Console.WriteLine(e.Message);
			}

			msg = "create_msalias operation completed.";
			this.logWriter.WriteInfo(msg);
			Console.WriteLine(msg);
		}

		#region Alias templates
		/// <summary>
		/// Builds a complete alias from fixed values and appends it to the manager; nothing is
		/// saved until the caller runs WriteXml. Compared with the other templates, it uses the
		/// AppServer jobs queue, grants a long list of REST API permissions, allows anonymous users
		/// and sets help, suggestion and support URLs.
		/// </summary>
		private static void NewServerFastlaneAlias(AlfaMSAliasManager man, string msAliasName)
		{
			AlfaMSAlias newAlias = new()
			{
				Name = msAliasName,
				SolutionCaption = "BRIRITOR",
				Protocol = "tcp",
				EnsureSecurity = true,
				FavoriteMenuMaxCount = 20, MaxDataSetSize = 100, IDocChunk = 4,
				ServerOptions = {
				IgnoreUserDomain = false, StackedWizards = true
				, HelpServer = "https://documentation.product.example/"
				, WebServer= "CUSTOMER_WEBSERVER_PLACEHOLDER"
				, RestServer= "CUSTOMER_WEBSERVER_PLACEHOLDER"
				, SuggestionUrl = "https://ideas.product.example/"
				, SupportUrl = "https://product.example/support/"
				, EmailMode  = EmailModes.EmailModesEnum.SMTP
				, DefaultExecutionTimeout = 60
				, ReportExecutionTimeout = 60
				, ADIFExecutionTimeout = 3600
				, RESTExecutionTimeout = 10
				, ExpandAdminExecutionTimeout = 600
				, RebuildIndicesOnServerStart = true
				, SendEMailTimeout = 100000
				, SendEMailMaxPerMinute = 30
				, ADIFQueueManagerSleepTime = 5000
				, EventQueueManagerSleepTime = 5000
				, FailoverMailAccount = "feedback.cloud.example@vendor.example"
				, SystemMailAccount = "no-reply-cloud@hosted.example"
				, MaxFailedLogins = -1
				, MaxPwdRegenerations = 5
				, SolutionCertPath = ""
				, SendWebMessageDirect = false
				, AllowRuntimeFonts = true
				, AllowRelogin = true
				, ExternalAccess = ExternalAccess.AllowedAsVisitor
				, AllowAnonymousUser = true
				, UseRecipientsProfileForExpressViews =true
				, UserPOConfiguration = false
				, ControlClientAliases = false
				, TransferBufferSize = 10
				, ProductLogoUrl = ""
				, CustomLogoUrl = ""
				, ProductLogoToolTip = ""
				, CustomLogoToolTip = ""
				, UseReadOnlyUserForReportExecution = false
				, ValidateADIFParametersForSQLInjection = true
				, EnableChangesToOwnAuthorization = false
				, AllowEditObjectColors = false
				, EnforcePasswordCriteria = true
				, RandomPasswordPerBlock = false
				, EnableForgotPass = true
				, MinimumPasswordLength = 12
				, RecentPasswordsNumber = 5
				, PWDMinLowerCaseLetters = 1
				, PWDMinUpperCaseLetters = 1
				, PWDMinDigits= 1
				, PWDMinSpecialCharacters = 1
				, PasswordInterval = 180
				, SMTPConfig = { Host = "127.0.0.1" }
				, AzureApp = new AzureAppConfig ()
				}
				, UserTrackingName = "USER_NAME"
				, Audit = true
				, Collaboration = false
				, TeamsWebhookNoAuth = false
				, JobsQueue = JobsQueueTypes.AppServer
				, SearchIndexDir = "D:\\Program Files (x86)\\ZensaZo\\Briritor\\Programs\\Help\\IndexDir"
				, GuiMode = AlfaGuiMode.Gui_30
				, EnableUserActivityTracking = true
				, TrackUsageDir = "D:\\_UsageTracking"
				, TrackPresentationUsage = PresentationUsageManager.StorageTypes.None
				, TrackPresentationUsageConnection = ""
				, TrackPresentaitonUsageUserID = true
				, ArchiveRestorePresentationUsage = false
				, TrackMMChanges = false, TrackMMChangesPeriod = 1
				, TrackUserLogin = true
				, MasterAlias = ""
				, MasterUpdateMode = MasterUpdateModes.CompleteUpdates
				, MasterUpdateFileBasedPermitted = true
				, MasterDatabasePermitted = false
				, ScanUploadedFilesForMalware = true
				, GenerateMMInfo = true
				, Enable_REST_API_v2 = true
				, TestEmdeddedWebServer = true
				, TestWebServer = "CUSTOMER_WEBSERVER_PLACEHOLDER"
				, Broadcasting = true
				, DocStorageType = DocStorageType.ExternalFileSystem
				, DocStoragePath = "AttachmentFileStorage"
				, CustomLogoLocation = CustomLogoLocation.ClientBrowser
				, LicenseKey = "expand_web_placeholder"
				, RestAPIPermissions = new RestPermissions()
				{
					  MMAccess = true
					, GetObjectsByRefs = true
					, GetObjectsByReport = true
					, CreateObjects = true
					, UpdateObjects = true
					, DeleteObjects = true
					, AnonymizeUser = true
					, ADIFAPI = true
					, WorkflowAPI = true
					, MonitoringAPI = true
					, PasswordAPI = true
					, IDocUpload = true
					, IDocDownload = true
					, IDocFileList = true
					, BatchUtilities = true
					, UpdateMM = true
					, VarAccess = true
					, ViewSnapshot = true
					, GetObjectsByFilter = true
				}
				, ApplicationServer = {
					ServerAlias = ""
					, FullTextSearch = false
					, RunAdif = false
					, UpdateWFT = true
				}
				, AuthConfiguration = { AuthenticationMode = AuthenticationModes.Standard
				, AuthenticationSite = ExecutionSites.None
				, AuthenticationExternalSource = ""
				, CertificateAttribute = ""
				, CertificatePrefix = ""
				, CertificateSuffix = ""
				, CertificateFormat = AuthConfiguration.CertFormat.CommonName
				, HttpVariable = ""
				, AuthenticationMethod = ""
				, ActualizationMode = ActualizationModes.None
				, ActualizationSite = ExecutionSites.None
				, ActualizationExternalSource = ""
				, CompoundIDProperty = ""
				, ActualizationMethod = ""
				, AuthorizationXmlObject = ""
				, AuthorizationMethod = ""
					, LogFileName = ""
				}
				, DatabasePort = "1521"
				, EncryptConnection = true
				, DatabaseUserName  ="Briritor"
				, DatabaseUserPassword = "Briritor"
				, DatabaseName = "LOCALHOST\\SQL2016\\PRODUCTION"
				, DBCleanInvalidChars = false
				, DatabaseAccess = DatabaseAccessMode.ReadWrite
				, UseRequestBasedConnection = false
				, LogConfig = new LogConfig("Briritor") {
				Active = true
				, TraceDirectory = "D:\\_Logs\\Application"
				, LogEventId = 50000
				, LogMaxSize = 50, LogMaxTime = 24
				, LogSuffix = "Timestamp"
				, SeqServerUrl = ""
				, SeqApiKey = ""
				, RunningEnvironment = ""
				, AnalyzeDllDependenciesOnLoad = false}
			};

			// Every log item logs at Debug level and never to external or event targets; File
			// decides whether the subject is written to a file.
			newAlias.LogConfig.Items.Add(new LogItem(QuanoLix.LogSubjects.All) { Subject = QuanoLix.LogSubjects.All, Level = QuanoLix.LogLevelDepth.Debug, File = true, External = false, Event = false });
			newAlias.LogConfig.Items.Add(new LogItem(QuanoLix.LogSubjects.All) { Subject = LogSubjects.Database, Level = QuanoLix.LogLevelDepth.Debug, File = true, External = false, Event = false });
			newAlias.LogConfig.Items.Add(new LogItem(QuanoLix.LogSubjects.All) { Subject = LogSubjects.Settings, Level = QuanoLix.LogLevelDepth.Debug, File = false, External = false, Event = false });
			newAlias.LogConfig.Items.Add(new LogItem(QuanoLix.LogSubjects.All) { Subject = LogSubjects.ADIF, Level = QuanoLix.LogLevelDepth.Debug, File = true, External = false, Event = false });
			newAlias.LogConfig.Items.Add(new LogItem(QuanoLix.LogSubjects.All) { Subject = LogSubjects.Data, Level = QuanoLix.LogLevelDepth.Debug, File = true, External = false, Event = false });
			newAlias.LogConfig.Items.Add(new LogItem(QuanoLix.LogSubjects.All) { Subject = LogSubjects.ResetPassword, Level = QuanoLix.LogLevelDepth.Debug, File = true, External = false, Event = false });
			newAlias.LogConfig.Items.Add(new LogItem(QuanoLix.LogSubjects.All) { Subject = LogSubjects.Query, Level = QuanoLix.LogLevelDepth.Debug, File = true, External = false, Event = false });
			newAlias.LogConfig.Items.Add(new LogItem(QuanoLix.LogSubjects.All) { Subject = LogSubjects.Presentation, Level = QuanoLix.LogLevelDepth.Debug, File = true, External = false, Event = false });
			newAlias.LogConfig.Items.Add(new LogItem(QuanoLix.LogSubjects.All) { Subject = LogSubjects.Presentation, Level = QuanoLix.LogLevelDepth.Debug, File = false, External = false, Event = false });
			newAlias.LogConfig.Items.Add(new LogItem(QuanoLix.LogSubjects.All) { Subject = LogSubjects.Report, Level = QuanoLix.LogLevelDepth.Debug, File = true, External = false, Event = false });
			newAlias.LogConfig.Items.Add(new LogItem(QuanoLix.LogSubjects.All) { Subject = LogSubjects.REST, Level = QuanoLix.LogLevelDepth.Debug, File = false, External = false, Event = false });
			newAlias.LogConfig.Items.Add(new LogItem(QuanoLix.LogSubjects.All) { Subject = LogSubjects.Application, Level = QuanoLix.LogLevelDepth.Debug, File = true, External = false, Event = false });
			newAlias.LogConfig.Items.Add(new LogItem(QuanoLix.LogSubjects.All) { Subject = LogSubjects.Audit, Level = QuanoLix.LogLevelDepth.Debug, File = true, External = false, Event = false });
			newAlias.LogConfig.Items.Add(new LogItem(QuanoLix.LogSubjects.All) { Subject = LogSubjects.Security, Level = QuanoLix.LogLevelDepth.Debug, File = true, External = false, Event = false });
			newAlias.LogConfig.Items.Add(new LogItem(QuanoLix.LogSubjects.All) { Subject = LogSubjects.Security, Level = QuanoLix.LogLevelDepth.Debug, File = true, External = false, Event = false });
			newAlias.LogConfig.Items.Add(new LogItem(QuanoLix.LogSubjects.All) { Subject = LogSubjects.REST, Level = QuanoLix.LogLevelDepth.Debug, File = true, External = false, Event = false });
			newAlias.LogConfig.Items.Add(new LogItem(QuanoLix.LogSubjects.All) { Subject = (LogSubjects)32768L, Level = QuanoLix.LogLevelDepth.Debug, File = true, External = false, Event = false });
			newAlias.LogConfig.Items.Add(new LogItem(QuanoLix.LogSubjects.All) { Subject = (LogSubjects)64L, Level = QuanoLix.LogLevelDepth.Debug, File = true, External = false, Event = false });

			// The alias is only added to the in-memory list; CreateAlias writes the file
			// afterwards.
			man.Aliases.Add(newAlias);
		}

		/// <summary>
		/// Builds an alias with the EventBus jobs queue, an application server that runs full text
		/// search and ADIF, no REST methods allowed, and logging configured but inactive; like the
		/// other templates it is only added to the manager's list.
		/// </summary>
		private static void NewSystemAlias(AlfaMSAliasManager man, string msAliasName)
		{
			AlfaMSAlias newAlias = new()
			{
				Name = msAliasName,
				SolutionCaption = "BRIRITOR",
				Protocol = "tcp",
				EnsureSecurity = true,
				FavoriteMenuMaxCount = 20, MaxDataSetSize = 100, IDocChunk = 4,
				ServerOptions = {
				IgnoreUserDomain = false, StackedWizards = true
				, HelpServer = "CUSTOMER_HELPSERVER_PLACEHOLDER"
				, WebServer= "CUSTOMER_WEBSERVER_PLACEHOLDER"
				, EmailMode  = EmailModes.EmailModesEnum.SMTP
				, DefaultExecutionTimeout = 0
				, ReportExecutionTimeout = 120
				, RebuildIndicesOnServerStart = false
				, SendEMailTimeout = 100000
				, SendEMailMaxPerMinute = 30
				, ADIFQueueManagerSleepTime = 3000
				, EventQueueManagerSleepTime = 3000
				, SystemMailAccount = "no-reply-prod-instance@hosted.example"
				, MaxFailedLogins = -1
				, MaxPwdRegenerations = 3
				, SolutionCertPath = ""
				, SendWebMessageDirect = true
				, AllowRuntimeFonts = true
				, AllowRelogin = false
				, ExternalAccess = ExternalAccess.AllowedAsVisitor
				, AllowAnonymousUser = false
				, UseRecipientsProfileForExpressViews =true
				, UserPOConfiguration = false
				, ControlClientAliases = false
				, TransferBufferSize = 10
				, ProductLogoUrl = ""
				, CustomLogoUrl = ""
				, ProductLogoToolTip = ""
				, CustomLogoToolTip = ""
				, UseReadOnlyUserForReportExecution = true
				, ValidateADIFParametersForSQLInjection = true
				, EnableChangesToOwnAuthorization = false
				, AllowEditObjectColors = false
				, EnforcePasswordCriteria = true
				, RandomPasswordPerBlock = false
				, EnableForgotPass = true
				, MinimumPasswordLength = 12
				, RecentPasswordsNumber = 5
				, PWDMinLowerCaseLetters = 1
				, PWDMinUpperCaseLetters = 1
				, PWDMinDigits= 1
				, PWDMinSpecialCharacters = 1
				, PasswordInterval = 180
				, SMTPConfig = { Host = "localhost" }
				, AzureApp = new AzureAppConfig ()
				}
				, UserTrackingName = "USER_NAME"
				, Audit = true
				, Collaboration = true
				, TeamsWebhookNoAuth = false
				, JobsQueue = JobsQueueTypes.EventBus
				, SearchIndexDir = "D:\\Program Files (x86)\\ZensaZo\\Briritor\\Programs\\Help\\IndexDir"
				, GuiMode = AlfaGuiMode.Gui_30
				, EnableUserActivityTracking = true
				, TrackUsageDir = "D:\\_UsageTracking"
				, TrackPresentationUsage = PresentationUsageManager.StorageTypes.None
				, TrackPresentationUsageConnection = ""
				, TrackPresentaitonUsageUserID = true
				, ArchiveRestorePresentationUsage = false
				, TrackMMChanges = false, TrackMMChangesPeriod = 1
				, TrackUserLogin = true
				, MasterAlias = ""
				, MasterUpdateMode = MasterUpdateModes.CompleteUpdates
				, MasterUpdateFileBasedPermitted = false
				, MasterDatabasePermitted = false
				, ScanUploadedFilesForMalware = true
				, GenerateMMInfo = true
				, Enable_REST_API_v2 = true
				, TestEmdeddedWebServer = true
				, TestWebServer = ""
				, Broadcasting = true
				, CustomLogoLocation = CustomLogoLocation.ClientBrowser
				, LicenseKey = "expand_web_placeholder"
				, RestAPIPermissions = new RestPermissions() { AllowedMethods = RestEndPointMethods.None }
				, ApplicationServer = {
					ServerAlias = ""
					, FullTextSearch = true
					, RunAdif = true
					, UpdateWFT = true
				}
				, AuthConfiguration = { AuthenticationMode = AuthenticationModes.Standard
				, AuthenticationSite = ExecutionSites.None
				, AuthenticationExternalSource = ""
				, CertificateAttribute = ""
				, CertificatePrefix = ""
				, CertificateSuffix = ""
				, CertificateFormat = AuthConfiguration.CertFormat.CommonName
				, HttpVariable = ""
				, AuthenticationMethod = ""
				, ActualizationMode = ActualizationModes.None
				, ActualizationSite = ExecutionSites.None
				, ActualizationExternalSource = ""
				, CompoundIDProperty = ""
				, ActualizationMethod = ""
				, AuthorizationXmlObject = ""
				, AuthorizationMethod = ""
					, LogFileName = ""
				}
				, DatabasePort = "1521"
				, EncryptConnection = true
				, DatabaseUserName  ="Briritor"
				, DatabaseUserPassword = "Briritor"
				, DatabaseName = "database_placeholder"
				, DBCleanInvalidChars = false
				, DatabaseAccess = DatabaseAccessMode.ReadWrite
				, UseRequestBasedConnection = false
				, LogConfig = new LogConfig("Briritor-Server") {
				Active = false
				, TraceDirectory = "D:\\_Logs\\briritor"
				, LogEventId = 50000
				, LogMaxSize = 50, LogMaxTime = 24
				, LogSuffix = "Timestamp"
				, SeqServerUrl = ""
				, SeqApiKey = ""
				, RunningEnvironment = ""
				, AnalyzeDllDependenciesOnLoad = false}
			};
			// All items here write to file at Debug level, with external and event output off.
			newAlias.LogConfig.Items.Add(new LogItem(QuanoLix.LogSubjects.All) { Subject = LogSubjects.Database, Level = QuanoLix.LogLevelDepth.Debug, File = true, External = false, Event = false });
			newAlias.LogConfig.Items.Add(new LogItem(QuanoLix.LogSubjects.All) { Subject = LogSubjects.Settings, Level = QuanoLix.LogLevelDepth.Debug, File = true, External = false, Event = false });
			newAlias.LogConfig.Items.Add(new LogItem(QuanoLix.LogSubjects.All) { Subject = LogSubjects.ADIF, Level = QuanoLix.LogLevelDepth.Debug, File = true, External = false, Event = false });
			newAlias.LogConfig.Items.Add(new LogItem(QuanoLix.LogSubjects.All) { Subject = LogSubjects.Data, Level = QuanoLix.LogLevelDepth.Debug, File = true, External = false, Event = false });
			newAlias.LogConfig.Items.Add(new LogItem(QuanoLix.LogSubjects.All) { Subject = LogSubjects.ResetPassword, Level = QuanoLix.LogLevelDepth.Debug, File = true, External = false, Event = false });
			newAlias.LogConfig.Items.Add(new LogItem(QuanoLix.LogSubjects.All) { Subject = LogSubjects.Query, Level = QuanoLix.LogLevelDepth.Debug, File = true, External = false, Event = false });
			newAlias.LogConfig.Items.Add(new LogItem(QuanoLix.LogSubjects.All) { Subject = LogSubjects.Presentation, Level = QuanoLix.LogLevelDepth.Debug, File = true, External = false, Event = false });
			newAlias.LogConfig.Items.Add(new LogItem(QuanoLix.LogSubjects.All) { Subject = LogSubjects.Presentation, Level = QuanoLix.LogLevelDepth.Debug, File = true, External = false, Event = false });
			newAlias.LogConfig.Items.Add(new LogItem(QuanoLix.LogSubjects.All) { Subject = LogSubjects.Report, Level = QuanoLix.LogLevelDepth.Debug, File = true, External = false, Event = false });
			newAlias.LogConfig.Items.Add(new LogItem(QuanoLix.LogSubjects.All) { Subject = LogSubjects.REST, Level = QuanoLix.LogLevelDepth.Debug, File = true, External = false, Event = false });
			newAlias.LogConfig.Items.Add(new LogItem(QuanoLix.LogSubjects.All) { Subject = LogSubjects.Application, Level = QuanoLix.LogLevelDepth.Debug, File = true, External = false, Event = false });
			newAlias.LogConfig.Items.Add(new LogItem(QuanoLix.LogSubjects.All) { Subject = LogSubjects.Audit, Level = QuanoLix.LogLevelDepth.Debug, File = true, External = false, Event = false });
			newAlias.LogConfig.Items.Add(new LogItem(QuanoLix.LogSubjects.All) { Subject = LogSubjects.Security, Level = QuanoLix.LogLevelDepth.Debug, File = true, External = false, Event = false });
			man.Aliases.Add(newAlias);
		}

		/// <summary>
		/// Builds an alias with no database settings, new empty server variables and SMTP config
		/// objects, a reduced REST permission set, and logging inactive with no items.
		/// </summary>
		private static void NewRemoteAlias(AlfaMSAliasManager man, string msAliasName)
		{
			AlfaMSAlias newAlias = new()
			{
				Name = msAliasName,
				SolutionCaption = "BRIRITOR",
				Protocol = "tcp",
				EnsureSecurity = true,
				FavoriteMenuMaxCount = 20, MaxDataSetSize = 100, IDocChunk = 4,
				ServerOptions = {
				IgnoreUserDomain = false, StackedWizards = false
				, EmailMode  = EmailModes.EmailModesEnum.SMTP
				, DefaultExecutionTimeout = 0
				, RebuildIndicesOnServerStart = false
				, SendEMailTimeout = 100000
				, SendEMailMaxPerMinute = 30
				, ADIFQueueManagerSleepTime = 3000
				, EventQueueManagerSleepTime = 500
				, MaxFailedLogins = -1
				, MaxPwdRegenerations = 3
				, SolutionCertPath = ""
				, SendWebMessageDirect = false
				, AllowRuntimeFonts = false
				, AllowRelogin = true
				, ExternalAccess = ExternalAccess.AllowedAsVisitor
				, AllowAnonymousUser = false
				, UseRecipientsProfileForExpressViews = false
				, UserPOConfiguration = false
				, ControlClientAliases = false
				, TransferBufferSize = 10
				, ProductLogoUrl = ""
				, CustomLogoUrl = ""
				, ProductLogoToolTip = ""
				, CustomLogoToolTip = ""
				, UseReadOnlyUserForReportExecution = false
				, ValidateADIFParametersForSQLInjection = true
				, EnableChangesToOwnAuthorization = false
				, AllowEditObjectColors = true
				, EnforcePasswordCriteria = false
				, RandomPasswordPerBlock = false
				, EnableForgotPass = false
				, ServerVars = new AlfaServerVars()
				, AzureApp = new AzureAppConfig ()
				, SMTPConfig = new SMTPConfig()
				}
				, UserTrackingName = "USER_NAME"
				, Audit = false
				, Collaboration = true
				, TeamsWebhookNoAuth = false
				, JobsQueue = JobsQueueTypes.EventBus
				, GuiMode = AlfaGuiMode.Gui_30
				, EnableUserActivityTracking = false
				, TrackUsageDir = ""
				, TrackPresentationUsage = PresentationUsageManager.StorageTypes.None
				, TrackPresentationUsageConnection = ""
				, TrackPresentaitonUsageUserID = true
				, ArchiveRestorePresentationUsage = false
				, TrackMMChanges = false, TrackMMChangesPeriod = 1
				, TrackUserLogin = false
				, MasterAlias = ""
				, MasterUpdateMode = MasterUpdateModes.CompleteUpdates
				, MasterUpdateFileBasedPermitted = true
				, MasterDatabasePermitted = false
				, ScanUploadedFilesForMalware = true
				, GenerateMMInfo = true
				, Enable_REST_API_v2 = false
				, TestEmdeddedWebServer = true
				, TestWebServer = ""
				, Broadcasting = false
				, CustomLogoLocation = CustomLogoLocation.ClientBrowser
				, LicenseKey = ""
				, RestAPIPermissions = new RestPermissions()
				{
					  GetObjectsByRefs = true
					, GetObjectsByReport = true
					, CreateObjects = true
					, UpdateObjects = true
					, AnonymizeUser = true
					, ADIFAPI = true
					, WorkflowAPI = true
					, PasswordAPI = true
					, GetObjectsByFilter = true
				}
				, ApplicationServer = {
					ServerAlias = ""
					, FullTextSearch = false
					, RunAdif = false
					, UpdateWFT = true
				}
				, AuthConfiguration = { AuthenticationMode = AuthenticationModes.Standard
				, AuthenticationSite = ExecutionSites.None
				, AuthenticationExternalSource = ""
				, CertificateAttribute = ""
				, CertificatePrefix = ""
				, CertificateSuffix = ""
				, CertificateFormat = AuthConfiguration.CertFormat.CommonName
				, HttpVariable = ""
				, AuthenticationMethod = ""
				, ActualizationMode = ActualizationModes.None
				, ActualizationSite = ExecutionSites.None
				, ActualizationExternalSource = ""
				, CompoundIDProperty = ""
				, ActualizationMethod = ""
				, AuthorizationXmlObject = ""
				, AuthorizationMethod = ""
					, LogFileName = ""
				}
				, LogConfig = new LogConfig("Briritor") { Active = false }
			};
			man.Aliases.Add(newAlias);
		}

		/// <summary>
		/// Builds an alias with the EventBus jobs queue, TransferBufferSize -1, an application
		/// server pointing at a fixed server alias name, no REST methods allowed, and active
		/// logging; it also adds one server variable before being added to the manager.
		/// </summary>
		private static void NewServerEnterpriseAlias(AlfaMSAliasManager man, string msAliasName)
		{
			AlfaMSAlias newAlias = new()
			{
				Name = msAliasName,
				SolutionCaption = "BRIRITOR",
				Protocol = "tcp",
				EnsureSecurity = true,
				FavoriteMenuMaxCount = 20, MaxDataSetSize = 100, IDocChunk = 4,
				ServerOptions = {
				IgnoreUserDomain = false, StackedWizards = true
				, HelpServer = "CUSTOMER_HELPSERVER_PLACEHOLDER"
				, WebServer= "CUSTOMER_WEBSERVER_PLACEHOLDER"
				, EmailMode  = EmailModes.EmailModesEnum.SMTP
				, DefaultExecutionTimeout = 60
				, ReportExecutionTimeout = 120
				, ADIFExecutionTimeout = 3600
				, RESTExecutionTimeout = 10
				, ExpandAdminExecutionTimeout = 600
				, RebuildIndicesOnServerStart = false
				, SendEMailTimeout = 100000
				, SendEMailMaxPerMinute = 30
				, ADIFQueueManagerSleepTime = 5000
				, EventQueueManagerSleepTime = 5000
				, SystemMailAccount = "no-reply-prod-instance@hosted.example"
				, MaxFailedLogins = -1, MaxPwdRegenerations = 3
				, SolutionCertPath = ""
				, SendWebMessageDirect = true
				, AllowRuntimeFonts = true
				, AllowRelogin = false
				, ExternalAccess = ExternalAccess.AllowedAsVisitor
				, AllowAnonymousUser = false
				, UseRecipientsProfileForExpressViews =true
				, UserPOConfiguration = false
				, ControlClientAliases = false
				, TransferBufferSize = -1
				, ProductLogoUrl = ""
				, CustomLogoUrl = ""
				, ProductLogoToolTip = ""
				, CustomLogoToolTip = ""
				, UseReadOnlyUserForReportExecution = false
				, ValidateADIFParametersForSQLInjection = true
				, EnableChangesToOwnAuthorization = false
				, AllowEditObjectColors = false
				, EnforcePasswordCriteria = false
				, RandomPasswordPerBlock = false
				, EnableForgotPass = true
				, MinimumPasswordLength = 12
				, RecentPasswordsNumber = 5
				, PWDMinLowerCaseLetters = 1
				, PWDMinUpperCaseLetters = 1
				, PWDMinDigits= 1
				, PWDMinSpecialCharacters = 1
				, PasswordInterval = 180
				, SMTPConfig = { Host = "127.0.0.1" }
				, AzureApp = new AzureAppConfig ()
				}
				, UserTrackingName = "USER_NAME"
				, Audit = true
				, Collaboration = true
				, TeamsWebhookNoAuth = false
				, JobsQueue = JobsQueueTypes.EventBus
				, SearchIndexDir = "D:\\Program Files (x86)\\ZensaZo\\Briritor\\Programs\\Help\\IndexDir"
				, GuiMode = AlfaGuiMode.Gui_30
				, EnableUserActivityTracking = true
				, TrackUsageDir = "D:\\_UsageTracking"
				, TrackPresentationUsage = PresentationUsageManager.StorageTypes.None
				, TrackPresentationUsageConnection = ""
				, TrackPresentaitonUsageUserID = true
				, ArchiveRestorePresentationUsage = false
				, TrackMMChanges = false, TrackMMChangesPeriod = 1
				, TrackUserLogin = true
				, MasterAlias = ""
				, MasterUpdateMode = MasterUpdateModes.CompleteUpdates
				, MasterUpdateFileBasedPermitted = false
				, MasterDatabasePermitted = false
				, ScanUploadedFilesForMalware = true
				, GenerateMMInfo = true
				, Enable_REST_API_v2 = false
				, TestEmdeddedWebServer = true
				, TestWebServer = ""
				, Broadcasting = true
				, CustomLogoLocation = CustomLogoLocation.ClientBrowser
				, LicenseKey = "expand_web_placeholder"
				, RestAPIPermissions = new RestPermissions() { AllowedMethods = RestEndPointMethods.None}
				, ApplicationServer = {
					ServerAlias = "Production-Remote"
					, FullTextSearch = false
					, RunAdif = true
					, UpdateWFT = true
				}
				
				, AuthConfiguration = { AuthenticationMode = AuthenticationModes.Standard
				, AuthenticationSite = ExecutionSites.None
				, AuthenticationExternalSource = ""
				, CertificateAttribute = ""
				, CertificatePrefix = ""
				, CertificateSuffix = ""
				, CertificateFormat = AuthConfiguration.CertFormat.CommonName
				, HttpVariable = ""
				, AuthenticationMethod = ""
				, ActualizationMode = ActualizationModes.None
				, ActualizationSite = ExecutionSites.None
				, ActualizationExternalSource = ""
				, CompoundIDProperty = ""
				, ActualizationMethod = ""
				, AuthorizationXmlObject = ""
				, AuthorizationMethod = ""
					, LogFileName = ""
				}
				, DatabasePort = "1521"
				, EncryptConnection = true
				, DatabaseUserName  ="Briritor"
				, DatabaseUserPassword = "Briritor"
				, DatabaseName = "LOCALHOST\\SQL2016\\PRODUCTION"
				, DBCleanInvalidChars = false
				, DatabaseAccess = DatabaseAccessMode.ReadWrite
				, UseRequestBasedConnection = false
				, LogConfig = new LogConfig("Briritor-Server") {
				Active = true
				, TraceDirectory = "D:\\_Logs\\briritor"
				, LogEventId = 50000
				, LogMaxSize = 50, LogMaxTime = 24
				, LogSuffix = "Timestamp"
				, SeqServerUrl = ""
				, SeqApiKey = ""
				, RunningEnvironment = ""
				, AnalyzeDllDependenciesOnLoad = false}
			};

			// The server variable is added after construction through ServerOptions.ServerVars, on
			// the collection the initializer left in place.
			newAlias.ServerOptions.ServerVars.Add("LOCALSERVER", "https://customer.cloud.example");

			newAlias.LogConfig.Items.Add(new LogItem(QuanoLix.LogSubjects.All) { Subject = LogSubjects.Database, Level = QuanoLix.LogLevelDepth.Debug, File = true, External = false, Event = false });
			newAlias.LogConfig.Items.Add(new LogItem(QuanoLix.LogSubjects.All) { Subject = LogSubjects.Settings, Level = QuanoLix.LogLevelDepth.Debug, File = true, External = false, Event = false });
			newAlias.LogConfig.Items.Add(new LogItem(QuanoLix.LogSubjects.All) { Subject = LogSubjects.ADIF, Level = QuanoLix.LogLevelDepth.Debug, File = true, External = false, Event = false });
			newAlias.LogConfig.Items.Add(new LogItem(QuanoLix.LogSubjects.All) { Subject = LogSubjects.Data, Level = QuanoLix.LogLevelDepth.Debug, File = true, External = false, Event = false });
			newAlias.LogConfig.Items.Add(new LogItem(QuanoLix.LogSubjects.All) { Subject = LogSubjects.ResetPassword, Level = QuanoLix.LogLevelDepth.Debug, File = true, External = false, Event = false });
			newAlias.LogConfig.Items.Add(new LogItem(QuanoLix.LogSubjects.All) { Subject = LogSubjects.Query, Level = QuanoLix.LogLevelDepth.Debug, File = true, External = false, Event = false });
			newAlias.LogConfig.Items.Add(new LogItem(QuanoLix.LogSubjects.All) { Subject = LogSubjects.Presentation, Level = QuanoLix.LogLevelDepth.Debug, File = true, External = false, Event = false });
			newAlias.LogConfig.Items.Add(new LogItem(QuanoLix.LogSubjects.All) { Subject = LogSubjects.Presentation, Level = QuanoLix.LogLevelDepth.Debug, File = true, External = false, Event = false });
			newAlias.LogConfig.Items.Add(new LogItem(QuanoLix.LogSubjects.All) { Subject = LogSubjects.Report, Level = QuanoLix.LogLevelDepth.Debug, File = true, External = false, Event = false });
			newAlias.LogConfig.Items.Add(new LogItem(QuanoLix.LogSubjects.All) { Subject = LogSubjects.REST, Level = QuanoLix.LogLevelDepth.Debug, File = true, External = false, Event = false });
			newAlias.LogConfig.Items.Add(new LogItem(QuanoLix.LogSubjects.All) { Subject = LogSubjects.Application, Level = QuanoLix.LogLevelDepth.Debug, File = true, External = false, Event = false });
			newAlias.LogConfig.Items.Add(new LogItem(QuanoLix.LogSubjects.All) { Subject = LogSubjects.Audit, Level = QuanoLix.LogLevelDepth.Debug, File = true, External = false, Event = false });
			newAlias.LogConfig.Items.Add(new LogItem(QuanoLix.LogSubjects.All) { Subject = LogSubjects.Security, Level = QuanoLix.LogLevelDepth.Debug, File = true, External = false, Event = false });
			man.Aliases.Add(newAlias);
		}
		#endregion
		/// <summary>
		/// Changes server URLs of one alias in the alias XML file: reads the file, finds the alias,
		/// applies the set_ flags and writes the file back. A blank msaliasesfile selects the
		/// default file; errors are logged and printed here, so ExecuteMain still returns 0.
		/// </summary>
		private void SetAliasOptions(AlfaInterfaceArguments args)
		{
			if (this.logWriter == null)
			{
				this.logWriter = new AlfaLogWriter();
			}

			if (!this.logWriter.IsOpen)
			{
				this.logWriter.Open();
			}

			this.logWriter.WriteInfo("edit_msalias_options operation started.");
			string msg;
			try
			{
				string targetAlias = args.ResultArguments["msalias"];
				string aliasesFile = args.ResultArguments["msaliasesfile"];

				if (string.IsNullOrWhiteSpace(targetAlias))
				{
					msg = Tr.Translate("MS alias must be defined.");
					throw new Exception(msg);
				}

				AlfaMSAliasManager am = new();
				if (!string.IsNullOrWhiteSpace(aliasesFile))
				{
					am.ReadXml(aliasesFile);
				}
				else
				{
					am.ReadXml();
				}

				msg = "Reading MS alias file. " + aliasesFile;
				this.logWriter.WriteInfo(msg);
				Console.WriteLine(msg);
				AlfaMSAlias targetMsAlias = am.Aliases.FindByName(targetAlias);

				if (targetMsAlias == null)
				{
					msg = string.Format(Tr.Translate("MS alias {0} not found."), targetAlias);
					throw new Exception(msg);
				}

				// With no set_ flag given, ApplyAliasArguments changes nothing, yet the file is
				// still written.
				ApplyAliasArguments(args, targetMsAlias);

				msg = "Updating MS alias " + targetAlias + ".";
				this.logWriter.WriteInfo(msg);
				Console.WriteLine(msg);

				am.WriteXml();
			}
			catch (Exception e)
			{
				this.logWriter.WriteError(e.Message);
				Console.WriteLine(e.Message);
			}

			msg = "edit_msalias_options operation completed.";
			this.logWriter.WriteInfo(msg);
			Console.WriteLine(msg);
		}

		/// <summary>
		/// Only non-blank values replace stored ones; example: "-set_WebServer X" changes WebServer
		/// and leaves the other three as they were. HelpServer, WebServer and RestServer live in
		/// ServerOptions, while TestWebServer is set on the alias itself.
		/// </summary>
		private static void ApplyAliasArguments(AlfaInterfaceArguments arguments, AlfaMSAlias msAlias)
		{
			string helpServerValue = arguments.GetArgument("set_HelpServer");
			string webServerValue = arguments.GetArgument("set_WebServer");
			string restServerValue = arguments.GetArgument("set_RestServer");
			string testWebServerValue = arguments.GetArgument("set_TestWebServer");

			if (!string.IsNullOrWhiteSpace(helpServerValue))
			{
				msAlias.ServerOptions.HelpServer = helpServerValue;
			}

			if (!string.IsNullOrWhiteSpace(webServerValue))
			{
				msAlias.ServerOptions.WebServer = webServerValue;
			}

			if (!string.IsNullOrWhiteSpace(restServerValue))
			{
				msAlias.ServerOptions.RestServer = restServerValue;
			}

			if (!string.IsNullOrWhiteSpace(testWebServerValue))
			{
				msAlias.TestWebServer = testWebServerValue;
			}
		}

		/// <summary>
		/// Builds the login for archive, restore and license rescan. A credential pair counts only
		/// when both of its parts are non-blank. If there is neither a full DB pair nor a full
		/// Briritor pair, this logs an error and returns null, and every caller treats null as
		/// "stop".
		/// </summary>
		private AlfaLoginInfo PrepareLoginInfo(ref AlfaMSAlias aLoginAlias, string executeOperation)
		{
			// Worked cases: DbUser "u" and DbPassword "p" alone give a sysadmin login with u and p
			// written into the alias; alfaLoginName "n" and alfaLoginPassword "w" alone give a
			// login built from n and w with the alias untouched; both pairs log a warning and take
			// the DB path; DbUser "u" with a blank DbPassword and no login pair returns null.
			string dbUserArgument = this.arguments.GetArgument("DbUser");
			string dbPasswordArgument = this.arguments.GetArgument("DbPassword");
			string alfaLoginNameArgument = this.arguments.GetArgument("alfaLoginName");
			string alfaLoginPasswordArgument = this.arguments.GetArgument("alfaLoginPassword");
			bool dbAuth = false;
			if (!string.IsNullOrWhiteSpace(dbUserArgument) && !string.IsNullOrWhiteSpace(dbPasswordArgument))
			{
				dbAuth = true;
			}

			AlfaLoginInfo login;
			if (!string.IsNullOrWhiteSpace(alfaLoginNameArgument) && !string.IsNullOrWhiteSpace(alfaLoginPasswordArgument))
			{
				if (dbAuth)
				{
					string message = "Db User and Briritor credentials found at the same time\n DB credentials will be used for the " + executeOperation + " operation";
					this.logWriter.WriteWarning(message);
				}
			}
			else if (!dbAuth)
			{
				string message = "No credentials found for authentication\nPlease provide either Briritor or DB credentials for restore operation";
				this.logWriter.WriteError(message);
				return null;
			}

			if (dbAuth)
			{
				aLoginAlias.DatabaseUserName = dbUserArgument;
				aLoginAlias.DatabaseUserPassword = dbPasswordArgument;
				// Database credentials win over Briritor credentials when both pairs are given. The
				// DB path writes user and password into the alias passed by ref, so the caller's
				// alias object is changed. The Briritor path leaves the alias as it is.
				login = AlfaLoginInfo.CreateSysAdminLoginInfo(aLoginAlias);
			}
			else
			{
				login = new AlfaLoginInfo(aLoginAlias, alfaLoginNameArgument, alfaLoginPasswordArgument);
			}

			return login;
		}

		#endregion Private Methods
	}
}
