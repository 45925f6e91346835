/*
 * Runs a console delete utility that collects an msalias, class names, a where filter and a query,
 * then passes them to a method loaded from an assembly. Init registers help entries, lets base
 * setup run, then drops msalias from the mandatory arguments. ParseCommandLineArguments fills
 * ResultArguments in one of three ways: from positional entries after "s", from a named statement
 * that ReadXML finds in an XML definition file, or from named arguments. It refuses to run without
 * msalias and classes. Execute looks up the configured method through AlfaScriptCodeHandler and
 * calls it with the log writer and the collected strings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AlfaInterfaceCommon;
using ZendeLin;
using QuanoLix;
using System.Collections.Specialized;
using System.IO;
using System.Reflection;
using System.Xml;
using AlfaCore;

namespace AlfaDeleteConsole
{
    class DeleteConsoleManager : AlfaInterface
    {
        /// <summary>
        /// Used when no deffile argument is given.
        /// </summary>
        protected string defFile = "AlfaDeleteConsoleConf.xml";
        /// <summary>
        /// Together with the next three fields, this names the assembly, the class, and the method
        /// name and type that Execute looks up.
        /// </summary>
        protected string assemblyName = "ITPlan";
        protected string assemblyClassName = "ITPlanSolution.DeleteConsoleManager";
        protected string assemblyMethodName = "Execute";
        protected string assemblyMethodType = "OnExecuteScript";

        /// <summary>
        /// Set from the debugmode argument. Init derives bReadAssembliesFromDB from this value as
        /// it stands when Init runs.
        /// </summary>
        protected bool bDebug = false;

        public DeleteConsoleManager(IServiceProvider serviceProvider) : base(serviceProvider)
        {
        }

        public override void Init()
        {
            arguments.AddHelpArgument("statementName", "<statement name from AlfaDeleteUtilConf.xml>", false);
            arguments.AddHelpArgument("defFile", "<definition file, default:AlfaDeleteConsoleConf.xml>", false);
            arguments.AddHelpArgument("classes", "<Briritor classes>", false);
            arguments.AddHelpArgument("whereStatement", "<Briritor where statement>", false);
            arguments.AddHelpArgument("query", "<Briritor query statement>", false);

            base.Init();

            // msalias is parsed from a delete statement as well.
            arguments.MandatoryArguments.Remove("msalias");

            // The login name and password are removed from the help listing.
            arguments.DeleteHelpArgument("alfaLoginName");
            arguments.DeleteHelpArgument("alfaLoginPassword");
            // In debug mode assemblies are not read from the database; Execute instead reloads
            // each path in EnvOptions.Assemblies from disk.
            bReadAssembliesFromDB = !bDebug;
        }

        /// <summary>
        /// Parse console arguments to inner class NameValueCollection
        /// </summary>
        /// <param name="args">Strig array of arguments of executable file</param>
        /// <returns>Parsed successfully or not</returns>
        public override bool ParseCommandLineArguments(string[] args)
        {
            if (!base.ParseCommandLineArguments(args))
                return false;

            // read the debug mode first
            string debug = arguments.ResultArguments["debugmode"];
            if (debug != "")
            {
                try
                {
                    // A value that is not a boolean, such as "yes", throws a FormatException. It
                    // is logged, and bDebug keeps its previous value.
                    bDebug = Convert.ToBoolean(debug);
                }
                catch (Exception exc)
                {
                    LogHelper.WriteDebug(LogSubjects.Exception, exc.Message, exc, false);
                }
            }

            // Opened only after base parsing succeeds. Execute later writes errors to it and hands
            // it to the script method as its first parameter.
            logWriter.Open();

            if (arguments.ResultArguments["s"] != null)
            {
                // Positional form: entries 1, 2 and 3 become msalias, classes and where, so fewer
                // than four entries cannot supply them and help is shown.
                if (arguments.ResultArguments.Count < 4)
                {
                    arguments.ShowCommandLineHelp();
                    return false;
                }
                else
                {
                    arguments.ResultArguments.Add("msalias", arguments.ResultArguments[1]);
                    arguments.ResultArguments.Add("classes", arguments.ResultArguments[2]);
                    arguments.ResultArguments.Add("where", arguments.ResultArguments[3]);
                }
            }
            else if (arguments.ResultArguments["n"] != null || arguments.ResultArguments["statementname"] != null)
            {
                // "n" takes precedence over "statementname". If the statement is not found,
                // ReadXML throws and the exception leaves this method.
                string sNameStatement = arguments.ResultArguments["n"];
                if (sNameStatement == null)
                    sNameStatement = arguments.ResultArguments["statementname"];
                string sDefFile = arguments.ResultArguments["deffile"];
                if (sDefFile != null)
                    ReadXML(sNameStatement, sDefFile);
                else
                    ReadXML(sNameStatement, defFile);
            }
            
            // Verify the minimal set of arguments required to run utility
            if (arguments.ResultArguments["msalias"] == null ||
                (arguments.ResultArguments["classes"] == null))
            {
                // Where and query stay optional. Only msalias and classes are required, whichever
                // of the three paths supplied them.
                arguments.ShowCommandLineHelp();
                return false;
            }
            
            return true;
        }

        public override int Execute()
        {
            if (bDebug)
            {
                // Every listed assembly must exist on disk or the run stops with its path. Each
                // one is reloaded through the assembly manager before the process blocks so a
                // debugger can attach.
                AlfaStrArray list = ms.EnvOptions.Assemblies;
                for (int i = 0; i < list.Count; i++)
                {
                    FileInfo fi = new FileInfo(list[i]);
                    if (!fi.Exists)
                        throw new Exception(Tr.Translate("Assembly does not exist: ") + list[i]);

                    AlfaAssemblyEventArgs e = new AlfaAssemblyEventArgs(list[i]);
			        ms.AssemblyManager.OnAssemblyReload(ms, e);			
                }

                Console.WriteLine(Tr.Translate("Please attach this process for debugging and press any key."));
                Console.ReadLine();
            }

            AlfaScriptCodeHandler scriptCodeHandler = new AlfaScriptCodeHandler();

            // The handler is pointed at the target assembly and class, its methods are loaded, and
            // its executor is tied to ms.AssemblyManager; only then is the method looked up.
            scriptCodeHandler.AssemblyName = assemblyName;
            scriptCodeHandler.AssemblyClass = assemblyClassName;
            scriptCodeHandler.LoadMethods();
            scriptCodeHandler.InitCodeExecutor(ms.AssemblyManager);

            AlfaMethod method = scriptCodeHandler.FindMethod(assemblyMethodName, assemblyMethodType);
            // A missing method, or one without MethodInfo, is logged and gives exit code 1 instead
            // of an exception.
            if ((method == null) || (method.MethodInfo == null))
            {
                logWriter.WriteError(string.Format(Tr.Translate("Method '{0}' has not been found!"), assemblyMethodName));
                return 1;
            }
            // The order here is the parameter order of the called method: log writer, classes,
            // where filter, query. Any of the last three may be null.
            object[] oParams = new Object[4];
            oParams[0] = logWriter;
            oParams[1] = arguments.ResultArguments["classes"];
            // A where value from "s" or from the XML statement wins over a named whereStatement
            // argument.
            oParams[2] = arguments.ResultArguments["where"] ?? arguments.ResultArguments["whereStatement"];
            oParams[3] = arguments.ResultArguments["query"];

            scriptCodeHandler.Execute(ms.Context, method.MethodInfo, oParams, null);
            // Exit code 0 once the script method returns. Exceptions it throws are not caught
            // here.
            return 0;
        }

        /// <summary>
        /// Read parameters of delete statement from file
        /// </summary>
        /// <param name="statementName">Statement name to delete</param>
        /// <param name="defFileName">Name of our definition file</param>
        protected void ReadXML(string statementName, string defFileName)
        {
            XmlTextReader xmlReader = null;
            try
            {
                xmlReader = new XmlTextReader(defFileName);
                // External resources referenced by the definition file are not resolved.
                xmlReader.XmlResolver = null;
                string MSAlias = "";
                string ClassNames = "";
                string Where = "";
                string Query = "";
                bool fIsFound = false;
                // The scan stops at the first AlfaDeleteStatement whose StatementName equals the
                // requested name. All attributes of that element are read before the break. For
                // example, <AlfaDeleteStatement StatementName="X" MSAlias="A" ClassNames="C"/>
                // requested as "X" gives MSAlias "A" and ClassNames "C".
                while (xmlReader.Read())
                {
                    if (xmlReader.NodeType == XmlNodeType.Element)
                    {
                        if (xmlReader.Name == "AlfaDeleteStatement")
                        {
                            for (int count = 0; count < xmlReader.AttributeCount; count++)
                            {
                                xmlReader.MoveToAttribute(count);
                                if (xmlReader.Name == "MSAlias")
                                {
                                    MSAlias = xmlReader.Value;
                                }
                                if (xmlReader.Name == "StatementName")
                                    if (statementName == xmlReader.Value)
                                        fIsFound = true;
                                if (xmlReader.Name == "ClassNames")
                                {
                                    ClassNames = xmlReader.Value;
                                }
                                if (xmlReader.Name == "Where")
                                {
                                    Where = xmlReader.Value;
                                }
                                if (xmlReader.Name == "Query")
                                {
                                    Query = xmlReader.Value;
                                }	
                            }
                            if (fIsFound)
                            {
                                break;
                            }; // if
                        };// if
                    }; // if
                }; // while

                if (fIsFound)
                {
                    // Msalias, where and query replace or add an argument only when the statement
                    // supplied a non-empty value. Classes is always set, even to an empty string.
                    if (MSAlias != "")
                    {
                        if (arguments.ResultArguments["msalias"] != null)
                            arguments.ResultArguments["msalias"] = MSAlias;
                        else
                            arguments.ResultArguments.Add("msalias", MSAlias);
                    };
                    if (arguments.ResultArguments["classes"] != null)
                        arguments.ResultArguments["classes"] = ClassNames;
                    else
                        arguments.ResultArguments.Add("classes", ClassNames);
                    if (Where != "")
                    {
                        if (arguments.ResultArguments["where"] != null)
                            arguments.ResultArguments["where"] = Where;
                        else
                            arguments.ResultArguments.Add("where", Where);
                    };
                    if (Query != "")
                    {
                        if (arguments.ResultArguments["query"] != null)
                            arguments.ResultArguments["query"] = Query;
                        else
                            arguments.ResultArguments.Add("query", Query);
                    };
                }
                else
                {
                    // An unknown statement name aborts argument parsing with this message rather
                    // than falling back to command-line values.
                    throw new Exception(string.Format(Tr.Translate("Statement with name {0} is not found in {1}. No operation is performed."), statementName, defFileName));
                };
            }
            finally
            {
                // The reader is closed whether the statement was found, missing, or the file
                // failed to open or parse.
                if(xmlReader != null)
                    xmlReader.Close();
            };
        }
    }
}
