/*
 * Command-line front end that parses option/value pairs into one shared generator instance and
 * prints usage on bad input. It requires an alias, then runs generation and reports the outcome.
 * ReadCommandLineArguments consumes the arguments in order, advancing a shared index, and may
 * raise the help flag that ends the loop.
 */
using System;


namespace AlfaServerServiceGenerator
{
    class EntryPoint
    {
        /// <summary>
        /// Static so ReadCommandLineArguments can set options on it and Main can run it afterward.
        /// </summary>
        private static AlfaSServiceGenerator servGen = new AlfaSServiceGenerator();

        static void ShowHelp()  {
            Console.ForegroundColor = ConsoleColor.Green;
            Console.WriteLine("Command line syntax:");
            Console.WriteLine("AlfaServerServiceGenerator.exe -server <alias> [-service <service name>] [-displayservice <\"Briritor Server Service \">] [-exe <application name>] [-startmode <Manual | Automatic>]");
            Console.WriteLine("-h, -help - shows this list.");
            Console.WriteLine("-server server_alias_name : ");
            Console.WriteLine("  server alias name (BriritorMS.xml).");
            Console.WriteLine("  default is the first server alias name (BriritorMS.xml).");
            
            Console.WriteLine("-service service_name : ");
            Console.WriteLine("  windows service name for given server");
            Console.WriteLine("  default is \"AlfaSrv\" + server alias name ");
            
            Console.WriteLine("-displayservice service_display_name - optional");
            Console.WriteLine("  windows service display name for given service (displayed in  Microsoft Management Console, Services etc.)");
            Console.WriteLine("  default is \"Briritor Server Service \" + server alias name ");
            
            Console.WriteLine("-exe service_exe_name - optional");
            Console.WriteLine("  service file name for given service");
            Console.WriteLine("  default is \"AlfaServerService\" + server alias name + \".exe\"");
        
            Console.WriteLine("-startmode Manual | Automatic - optional");
            Console.WriteLine("  service start mode for given service");
            Console.WriteLine("  default is Manual");
            
            Console.WriteLine("");
            Console.WriteLine("after generating of service :");

            Console.WriteLine("  install as windows service with InstallUtil.exe sevice_exe_name ");
            Console.WriteLine("  remove  windows service with InstallUtil.exe /u sevice_exe_name ");
                         
            Console.ResetColor();
        }
        
    
        /// <summary>
        /// Consumes one option and its value, moving idx past both: {"-server","prod"} moves idx
        /// from 0 to 2. -h and -help also advance by two, but raising the help flag ends parsing
        /// anyway. An option with no value after it raises help. Matching is case-sensitive, and a
        /// repeated option overwrites the earlier value.
        /// </summary>
        static void ReadCommandLineArguments(string[] args, ref int idx, ref bool bShowHelp)
        {	
             string curArg = args[idx];
            idx++;
            
            if (curArg.Equals("-help") || curArg.Equals("-h"))
                bShowHelp = true;
            
            else if (args.Length <= idx ) {
                    Console.WriteLine("Invalid parameters count.");
                    bShowHelp = true;
            }
            else  
                 
                if (curArg.Equals("-server")) servGen.AliasName = args[idx];
                else if (curArg.Equals("-service")) servGen.ServiceName = args[idx];
                else if (curArg.Equals("-displayservice")) servGen.ServiceDisplayName = args[idx];
                else if (curArg.Equals("-exe")) servGen.ServiceExeName = args[idx];
                else if (curArg.Equals("-startmode")) servGen.ServiceStartMode = args[idx];
                else { Console.WriteLine("Unknown parameter " + curArg + "."); bShowHelp = true; }
            idx = idx + 1;
            
        }
        
        [STAThread()]
        static void Main(string[] args)
        {
            // Running with no arguments shows help rather than an error.
            if (args.Length < 1) {
                ShowHelp();
                return;
            }

            bool bShowHelp = false;
            int idx = 0;
            while (idx < args.Length && !bShowHelp) {
                ReadCommandLineArguments(args, ref idx, ref bShowHelp); 
            }

            if (bShowHelp) {
                ShowHelp();
                return;
            }
            
            // Required here even though the generator would fall back to DEFAULT for an empty
            // alias; whitespace-only counts as missing.
            if (string.IsNullOrWhiteSpace(servGen.AliasName))
            {Console.ForegroundColor = ConsoleColor.Red;
            	Console.WriteLine("mandatory option -server <alias> is not defined");
            	Console.ResetColor();
            	Console.WriteLine("");
                ShowHelp();
                return;
            }
            
            try {
      		   Console.WriteLine("start generation of service...");

                servGen.Execute();
                
                Console.WriteLine("generation of service is completed");
                
            }
            catch (Exception e) {
                Console.WriteLine("Error during generation of service.");
                Console.WriteLine(e.Message);
            }
        }
    }
}
