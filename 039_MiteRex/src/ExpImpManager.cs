/*
 * Command-line tool that exports or imports instances through the Alfa export/import API. Init
 * registers the e, exportdef and i arguments and makes msalias optional. ParseCommandLineArguments
 * then accepts either named arguments or the positional forms "-e alias def file" and "-i alias
 * file". Execute sends control to Export or Import, and each returns 0 on success or 1 on failure.
 * Export first looks up its definition by name in the ALFA_INSTANCE_EXPORT_DEF table through
 * GetExportDef.
 */
using System; // System.Console
using MiteRex;
using QuanoLix;
using System.Collections.Generic;
using AlfaInterfaceCommon;
using AlfaCore;
using PrideRen;

namespace MiteRex {
    class ExpImpManager : AlfaInterface {

        public ExpImpManager(IServiceProvider serviceProvider) : base(serviceProvider) {
        }

        public override bool ParseCommandLineArguments(string[] args) {

            if (!base.ParseCommandLineArguments(args))
                return false;

            // The positional form is only read when base parsing left msalias unset. For example,
            // "-e A D out" gives msalias=A, exportdef=D and e=out.
            if (arguments.ResultArguments["msalias"] == null) { 

                if (args.Length < 1) {
                    arguments.ShowCommandLineHelp();
                    return false;
                }

                string whereToGo = args[0];


                if (whereToGo == "-e") {
                    // Export needs the flag, alias, definition name and output file, so four
                    // values in all.
                    if (args.Length < 4) {
                        arguments.ShowCommandLineHelp();
                        return false;
                    }
                    arguments.ResultArguments.Add("msalias", args[1]);
                    arguments.ResultArguments.Add("exportdef", args[2]);
                    arguments.ResultArguments["e"] = args[3];

                }
                else if (whereToGo == "-i") {
                    // Import needs the flag, alias and input file, so three values.
                    if (args.Length < 3) {
                        arguments.ShowCommandLineHelp();
                        return false;
                    }
                    arguments.ResultArguments.Add("msalias", args[1]);
                    arguments.ResultArguments["i"] = args[2];
                }
                else {
                    arguments.ShowCommandLineHelp();
                    return false;
                }
            }


            return true;
        }

        public override void Init() {
            base.Init();

            arguments.AddHelpArgument("e", "export_file_name - exports instances.", false);
            arguments.AddHelpArgument("exportdef", "export_definition.", false);

            arguments.AddHelpArgument("i", "import_file_name - imports instances.", false);

            // msalias is no longer mandatory because the positional form can supply it after base
            // parsing.
            arguments.MandatoryArguments.Remove("msalias");

            arguments.DeleteHelpArgument("logverbose");
            arguments.DeleteHelpArgument("alfaLoginName");
            arguments.DeleteHelpArgument("alfaLoginPassword");

        }

        public override int Execute() {
            // Export is checked first, so it wins when both e and i are set. When neither is set,
            // nothing runs and the result is 0.
            if (arguments.ResultArguments["e"] != null) { // export 
                return Export();
            }
            else if (arguments.ResultArguments["i"] != null) { // import
                return Import();
            }
            
            return 0;
        }
        
        protected int Import() {

            string filename = arguments.ResultArguments["i"];


            AlfaExportHeader header = null;
            int prevAccCulture;

            // A header that cannot be read ends the import with exit code 1 before the data
            // culture is changed.
            try {
                header = AlfaExportImport.ReadHeaderFromFile(filename);
            }
            catch (Exception ex) {
                logWriter.WriteError(ex);
                return 1;
            }

            // This is a command line interface we can not 
            // import all definitions and configurations
            // even if file contains them
            header.FullDatabase = false;

            // We want to import only instances
            header.InstImportType = AlfaInstImportType.eSubstitute;

            // Set system culture for this thread for all calculations.
            // Change culture back to the one that was prev. set.
            // This way we prevent users from setting different culture then
            // the system one.
            // This is done so that all db operations are executed
            // in same culture settings.
            prevAccCulture = ms.SetDataCulture(-1);
            // SetDataCulture returned the previous culture. The finally block puts that value back
            // on success and on failure alike.
            try {
                AlfaExportImport aei = new AlfaExportImport(ms);

                aei.ImportInstancesFromFile(header, filename);
                logWriter.WriteInfo("Import completed.");

                return 0;
            }
            catch (Exception ex) {
                logWriter.WriteError(ex);
                return 1;
            }
            finally {
                ms.SetDataCulture(prevAccCulture);
            }

        }

        protected int Export() {
            // GetExportDef has already printed the reason when it returns null, so this method
            // only returns 1.
            AlfaExportDef aed = GetExportDef(ms, arguments.ResultArguments["exportdef"]);

            if (aed == null)
                return 1;

            // The output file is set on the header before Init, which runs on the definition with
            // this value already in place.
            aed.Header.OutputFile = arguments.ResultArguments["e"];

            // Failures from Init or ExportToFile are logged and give exit code 1.
            try {
                aed.Init(ms);

                AlfaExportImport aei = new AlfaExportImport(ms);
                try {
                    aei.ExportToFile(aed);

                    logWriter.WriteInfo("Export completed");

                    return 0;
                }
                finally {

                }
            }
            catch (Exception ex) {
                logWriter.WriteError(ex);
                return 1;
            }

        }

        
        protected AlfaExportDef GetExportDef(AlfaModelSource aMs, string aDefName)
        {
            AlfaSql sql = new AlfaSql("ALFA_INSTANCE_EXPORT_DEF", "");
            // A null name becomes an empty string, and each single quote is doubled, so O'Brien
            // becomes NAME = 'O''Brien'.
            sql.Where = "NAME = '" + (aDefName ?? "").Replace("'", "''") + "'";

            AlfaRefArray refArray = new AlfaRefArray();
            try
            {
                AlfaDataSet ds = ms.GetDataSet(sql);
                refArray.Add(ds.GetRowsReferences());
            }
            catch (Exception ex)
            {
                System.Console.WriteLine("Can't find export definition having name: " + aDefName);
                System.Console.WriteLine(ex.Message);
                return null;
            }

            // No matching row means the name is unknown. When several rows match, only the first
            // one is used.
            if (refArray.Count < 1)
            {
                System.Console.WriteLine("Can't find export definition having name: " + aDefName);
                return null;
            }


            AlfaInstance instExpDef = aMs.GetInstance(refArray[0]);

            if (instExpDef == null){
                System.Console.WriteLine("Can't load export definition having name: " + aDefName);
                return null;
            }

            AlfaExportDef expDef = new AlfaExportDef();

            try
            {
                // Rescan runs only when GetFromInstance reports success. A false result is treated
                // the same as a load failure.
                if (expDef.GetFromInstance(instExpDef))
                {
                    expDef.Rescan(aMs);
                }
                else
                {
                    System.Console.WriteLine("Can't load export definition having name: " + aDefName);
                    return null;
                }
            }
            catch (Exception ex)
            {
                System.Console.WriteLine("Can't load export definition having name: " + aDefName);
                System.Console.WriteLine(ex.Message);
                return null;
            }


            // Every failure path above prints a console message and returns null, so a non-null
            // result is always a loaded, rescanned definition.
            return expDef;
        }
    }
}
