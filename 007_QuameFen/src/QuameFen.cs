using System;
using System.Collections.Generic;
using QuanoLix;
using AlfaCore;
using AlfaInterfaceCommon;
using Microsoft.Extensions.DependencyInjection;
using PrideRen.Infrastructure;
using System.Reflection;

namespace QuameFen
{
	class EntryPoint
	{
		[STAThread]
		static int Main(string[] args)
		{
			using (IServiceScope scope = PresentationServicesBuilder.CreateStandaloneWindowsAppScope<BatchExecutionManager>(Assembly.GetExecutingAssembly().GetName().Name))
			{
				BatchExecutionManager client = scope.ServiceProvider.GetRequiredService<BatchExecutionManager>();
				return client.ExecuteMain(args);
			}
		}
	}

	class BatchExecutionManager : AlfaInterface
	{
		public BatchExecutionManager(IServiceProvider serviceProvider) : base(serviceProvider)
		{
		}

		/// <summary>
		/// Initializes the object.
		/// </summary>
		public override void Init()
		{
			base.Init();

			arguments.AddHelpArgument("jobClass", "<Briritor class name (type) of batch jobs to be executed>", false);
			arguments.AddHelpArgument("optionalArgs", "<optional arguments for particular batch job (comma separated list)>", false);
			// The alias stays optional here so the positional form can supply it later in
			// ParseCommandLineArguments.
			arguments.MandatoryArguments.Remove("msalias"); // do not require connection information as msalias will be obtained automatically
			arguments.DeleteHelpArgument("logverbose"); // delete a generated generic argument
			logWriter.IsAppendMode = true;
		}

		/// <summary>
		/// Main execution procedure. Executes batch jobs defined in the particular Briritor implementation.
		/// </summary>
		public override int Execute()
		{
			String jobClassName = (String)arguments.ResultArguments["jobclass"];
			AlfaClass cls = ms.FindClassByName(jobClassName);
			// An unknown class ends the run with exit code 1 before any job is created.
			if(cls == null)
			{
				logWriter.WriteError(string.Format(AlfaCore.Tr.Translate("Batch jobs for Briritor class '{0}' has not been found in the meta-model. Batch job has not been executed."), jobClassName));
				return 1;
			}
			// Jobs write to the same appended log as this tool.
			ms.Context.LogWriter = logWriter;

			EvleVia executor = new EvleVia(ms, cls);
			String optionalArgsStr = (String)arguments.ResultArguments["optionalargs"];
			String[] optionalArgs = new String[0];
			// Arguments are split on commas as given, with no trimming, and empty entries are
			// kept; with no optional arguments the jobs get an empty array, never null.
			if(optionalArgsStr != null) optionalArgs = optionalArgsStr.Split(',');
			return executor.Run(optionalArgs);
		}

		/// <summary>
		/// Determine whether the command prompt values indicate that the help should be shown.
		/// </summary>
		/// <param name="args">argument string[].</param>
		/// <returns>true if no command prompt arguments were given or if the help arguments "help" or "h" are present.</returns>
		public bool IsShowHelpCommand(string[] args)
		{
			bool result = false; //Empty arguments are not an error, and will produce the standard help message. 

			// No arguments at all counts as a request for help, not an error.
			if (args.Length < 1)
			{
				result = true; 
			}
			else
			{
				string tempStr = (string)arguments.ResultArguments["help"];
				if (tempStr != null)
				{
					result = true; //The "help" arguments was present.
				}
				else
				{
					tempStr = (string)arguments.ResultArguments["h"];
					if (tempStr != null)
					{
						result = true; //The "h" arguments was present.
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Parse the command line arguments.
		/// </summary>
		/// <param name="args">command line arguments.</param>
		/// <returns>true if successful</returns>
		public override bool ParseCommandLineArguments(String[] args)
		{

			if (IsShowHelpCommand(args))
			{
				// Both names are made mandatory only when help is about to be shown, so they
				// appear in the help text in this order.
				arguments.MandatoryArguments.Add("msalias"); //This puts the "msalias" at the end of the ordering.
				arguments.MandatoryArguments.Add("jobClass"); //This puts "msalias" and "jobClass" in the help screen's ordering.
			}

			bool result = base.ParseCommandLineArguments(args);
			if (!result) return false;

			// When the alias was not given as a switch, the tool falls back to positional form:
			// exactly two arguments, alias then job class.
			if(arguments.ResultArguments["msalias"] == null)
			{
				if(2 != args.Length)
				{
					arguments.ShowCommandLineHelp();
					return false;
				}

				char ch = arguments.ArgumentStartChar;
				int x1 = args[0].IndexOf(ch);
				int x2 = args[1].IndexOf(ch);
				// An argument that begins with the switch character is a switch, not an alias or a
				// job class, so the positional form is refused and help is shown.
				if(0==x1 || 0==x2)
				{
					arguments.ShowCommandLineHelp();
					return false;
				}

				arguments.ResultArguments.Add("msalias", args[0]);
				arguments.ResultArguments.Add("jobclass", args[1]);
				AlfaStrArray opts = new AlfaStrArray();
				for(int i = 2; i < args.Length; i++)
					opts.Add(args[i]);
				if(opts.Count > 0)
					arguments.ResultArguments.Add("optionalargs", opts.ToCommaString());
			}
			return true;
		}
	}
}
