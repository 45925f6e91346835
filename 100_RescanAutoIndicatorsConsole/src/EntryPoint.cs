/*
 * Starts a recalculation of indicators, either by queuing an offline import event or by running a
 * remote procedure call in this process or on a server. Main builds a standalone service scope,
 * resolves the console class from it and passes the command line to ExecuteMain. Execute reads the
 * parsed arguments and swaps the configFile path for that file's contents. It then takes one of
 * two paths: it registers an event and returns 0 at once, or it runs the call. After a run it
 * drops the job log table when remote and rebuilds table indices only if the run succeeded.
 */
using System;
using AlfaInterfaceCommon;
using AlfaInterfaceCommon.StandardServerJobs;
using Microsoft.Extensions.DependencyInjection;
using PrideRen.Infrastructure;
using System.Reflection;

namespace RescanAutoIndicatorsConsole
{
	/// <summary>
	/// Entry point of the console program.
	/// </summary>
	class EntryPoint : AlfaInterface
	{
      public EntryPoint(IServiceProvider serviceProvider) : base(serviceProvider)
      {
      }

      static int Main(string[] args)
      {
         // The scope is disposed once ExecuteMain returns, so the resolved console object and its
         // services are only valid inside this block.
         using (IServiceScope scope = PresentationServicesBuilder.CreateStandaloneWindowsAppScope<RescanAutoIndicatorsConsole>(Assembly.GetExecutingAssembly().GetName().Name))
         {
             RescanAutoIndicatorsConsole com = scope.ServiceProvider.GetRequiredService<RescanAutoIndicatorsConsole>();
             return com.ExecuteMain(args);
         }
      }
	}

   public class RescanAutoIndicatorsConsole : AlfaServerExecutable_Console {
      public RescanAutoIndicatorsConsole(IServiceProvider serviceProvider) : base(serviceProvider)
      {
      }

      
      public override int ExecuteMain(string[] args)
      {
         // Argument values such as class names and file paths keep their case. The flag is set
         // before delegating so the base run sees it.
         this.bArgsToLower = false;
         return base.ExecuteMain(args);
      }

      public  override void Init() {
         base.Init();
         this.arguments.AddHelpArgument("className", "<class name of instances whos indicators are to calculate>", false);
         this.arguments.AddHelpArgument("evaluationType", "<evaluationType name whos indicators are to calculate>", false);
         this.arguments.AddHelpArgument("configFile", "<configFile name where rescan indicators configuration is defined>", false);
         this.arguments.AddHelpArgument("idletime", "how long to wait (in seconds) for server response before abort the batch", false);
         this.arguments.AddHelpArgument("readtables", "<read tables comma-separated read table names>", false);
         this.arguments.AddHelpArgument("writetables", "<write tables comma-separated write table names>", false);
         this.arguments.AddHelpArgument("indextables", "<index tables comma-separated table names to rebuild indices on Completion>", false);
      }

      public override int Execute() {

         ReadBaseArguments();
         string sConfigFile = ((System.Collections.Specialized.NameValueCollection)this.arguments.ResultArguments)["configFile"];
         if (!string.IsNullOrEmpty(sConfigFile))
         {
            // Runs outside the try block, so a missing or unreadable file throws out of Execute
            // instead of giving exit code 1.
            string sConfigContent = ReadConfigFile(sConfigFile);
            ((System.Collections.Specialized.NameValueCollection)this.arguments.ResultArguments)["configFile"] = sConfigContent;
         }
         else
         {
            string sClassName = ((System.Collections.Specialized.NameValueCollection)this.arguments.ResultArguments)["className"];
            // Without a config file a class name is required. If both are empty, the program logs
            // an error and exits with 1 before any job is started.
            if (string.IsNullOrEmpty(sClassName))
            {
               this.logWriter.WriteError("Class name or configuration file must be defined.");
               return 1;
            }
         }

         // In event mode, 0 only means the event was registered. The rescan itself runs later, so
         // no index rebuild or log cleanup happens here.
         if (this.ms.Alias.ExecuteJobAsEvent)
         {
            AlfaCore.ADIF_Arguments adifArgs = new AlfaCore.ADIF_Arguments();
            adifArgs.Scheme = "RescanIndicators";
            adifArgs.UserArgs["@ClassName"] = ((System.Collections.Specialized.NameValueCollection)this.arguments.ResultArguments)["className"];
            adifArgs.UserArgs["@EvaluationType"] = ((System.Collections.Specialized.NameValueCollection)this.arguments.ResultArguments)["evaluationType"];
            adifArgs.UserArgs["@IndicatorType"] = ((System.Collections.Specialized.NameValueCollection)this.arguments.ResultArguments)["indicatorType"];
            adifArgs.UserArgs["@Report"] = ((System.Collections.Specialized.NameValueCollection)this.arguments.ResultArguments)["report"];
            adifArgs.ReadTables = ((System.Collections.Specialized.NameValueCollection)this.arguments.ResultArguments)["readtables"];
            adifArgs.WriteTables = ((System.Collections.Specialized.NameValueCollection)this.arguments.ResultArguments)["writetables"];
            adifArgs.IndexTables = ((System.Collections.Specialized.NameValueCollection)this.arguments.ResultArguments)["indextables"];
            // The file text is passed only when a config file was given; the null-or-empty test on
            // the path decides this.
            if (!string.IsNullOrEmpty(sConfigFile)) adifArgs.UserArgs["@ConfigContent"] = ((System.Collections.Specialized.NameValueCollection)this.arguments.ResultArguments)["configFile"];

            AlfaCore.ADIF_Scheme adifScheme = AlfaCore.ADIF_SchemeManager.ReadScheme(ms.Context, adifArgs.Scheme);
            // Also outside the try block, so an unknown scheme ends Execute with an exception
            // rather than exit code 1.
            if (adifScheme == null) throw new AlfaCore.AlfaSystemException(string.Format(AlfaCore.Tr.Translate("Provided ADIF scheme {0} does not exist."), adifArgs.Scheme));

            AlfaCore.Events.AEMF_AdifImportEventTemplate evTemplate = AlfaCore.ADIF_SchemeManager.CreateAdifImportEventTemplate(adifScheme, adifArgs);
            ms.EventManager.RegisterEvent(evTemplate, null, null, null, adifArgs.GetUserArgs(), "", default(DateTime), 0, AlfaCore.Events.EventTriggerTypes.OFFLINE_EXECUTION, "", "", false);
            this.logWriter.WriteInfo(AlfaCore.Tr.Translate("Import will be executed asynchronously."));

            return 0;
         }

         // ExitCode starts at 0. The catch below is the only place shown here that sets it to 1,
         // and the finally block reads it.
         this.rpc = new AlfaCore.RemoteProcedureCall("ITPlan", "ITPlanSolution.RescanIndicatorsJob", "Execute", GetUserCommandLineArguments(), false, "", null);
         this.rpc.ExitCode = 0;

         try
         {
           if (ms.IsRemote())
            ExecuteJobRemote();
           else
            ExecuteJobLocal();
         }
         catch(Exception x)
         {
            // The exception is logged and swallowed, so the caller only sees the exit code.
            rpc.ExitCode = 1;
            this.logWriter.WriteError(x);
         }
         finally
         {
            // Runs after both success and failure, so the remote job log table is dropped either
            // way.
            if (ms.IsRemote())
               DropJobLogTable();

            // Indices are rebuilt only when the exit code is still 0, so a failed run leaves the
            // tables' indices untouched.
            if (this.rpc.ExitCode == 0)
               RebuildTableIndices();

         }
         return this.rpc.ExitCode;
      }

      private string ReadConfigFile(string aConfigFile) {
         System.IO.FileInfo fileInfo = new System.IO.FileInfo(aConfigFile);
         System.IO.StreamReader reader = null;
         try
         {
            // OpenText reads the file as UTF-8 text. The whole file is returned as one string, and
            // the finally block closes the reader even if reading throws.
            reader = fileInfo.OpenText();
            return reader.ReadToEnd();
         }
         finally
         {
            if (reader != null) reader.Close();
         }
      }
   }
}
