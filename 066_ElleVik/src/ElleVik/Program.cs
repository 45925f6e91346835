/*
 * Command-line health check that probes an application server or a web server from direct
 * arguments, or runs web, server and database checks from a JSON config file. It returns an
 * ErrorCodes value as the process exit code. Main hands the arguments to MonitorConsole.Run. Run
 * first handles the encode and decode modes, parses "-key value" pairs with GetArgumentCollection,
 * and then either runs config mode or picks one check. CheckAlfaServer and CheckWebServer probe
 * through DnsUtils and CheckServerPort. LogMessage reports every outcome to the Windows
 * Application event log and the console, using the error code as event ID.
 */
using QuanoLix;
using QuanoLix.Cryptography;
using AlfaCore;
using IxleLix.Utils;
using ElleVik.Configuration;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;

namespace ElleVik
{
    internal class Program
    {
        /// <summary>
        /// The int returned here becomes the process exit code, so scripts can branch on the
        /// ErrorCodes values.
        /// </summary>
        private static int Main(string[] args)
        {
            // Process-wide ServicePointManager setting. It also covers the HttpWebRequest-based
            // WebClient that DnsUtils.CheckWebSite uses later, so those requests skip the
            // 100-Continue handshake.
            ServicePointManager.Expect100Continue = false;

            MonitorConsole monConsole = new MonitorConsole();


            return monConsole.Run(args);
        }
    }

    class MonitorConsole
    {
        public int Run(string[] args)
        {
            int retCode = 0;

            // A port of -1 means "not given", and the server check below needs a real value. The
            // web port and scheme default to 443 and https when their keys are absent.
            string briritorServerHost = "";
            int briritorServerPort = -1;
            string briritorServer = "";
            string webServerHost = "";
            int webServerPort = 443;
            string webSite = "";
            string webServerScheme = "https";

            // Keys are stored lower-case with leading dashes removed, so "-EncodeParams" and
            // "encodeparams" both match the tests below.
            AlfaNameValueCollection argumentCollection = GetArgumentCollection(args);
            // Encode mode runs no checks. It encrypts the remaining arguments and prints a
            // ready-made command line, then returns 0 or -1.
            if (argumentCollection.ContainsKey("encodeparams"))
            {
                try
                {
                    string aExe = AppDomain.CurrentDomain.FriendlyName;
                    List<string> newArgs = new List<string>();
                    foreach (string aArg in args)
                    {
                        // Only the exact text "-encodeparams" is dropped here. EncodeValues also
                        // drops "encodeparams" without a dash.
                        if (aArg != "-encodeparams")
                        {
                            newArgs.Add(aArg);
                        }
                    }
                    string aEncodedParams = EncodeValues(newArgs.ToArray());
                    // The printed command uses -encodedparams, which the two-argument branch below
                    // accepts. For example, it might print "<exe> -encodedparams <token>".
                    Console.WriteLine("Please use: " + aExe + " -encodedparams " + aEncodedParams);
                    retCode = 0;
                }
                catch
                {
                    Console.WriteLine("Unable to decode parameters");
                    retCode = -1;
                }
                return retCode;
            }
            else if (args.Length == 2)
            {
                // Decode mode only prints the decrypted arguments and returns. It runs no checks.
                if (argumentCollection.ContainsKey("decodeparams"))
                {
                    string encodedParams = argumentCollection["decodeparams"];
                    if (encodedParams != null)
                    {
                        try
                        {
                            args = DecodeValues(encodedParams);
                            Console.Write("Decoded cmd parameters:");
                            foreach (string aArg in args)
                            {
                                Console.Write(" " + aArg);
                            }
                            Console.WriteLine();
                            retCode = 0;
                        }
                        catch
                        {
                            Console.WriteLine("Unable to decode parameters");
                            retCode = -1;
                        }
                    }
                    else
                    {
                        Console.WriteLine("missing encoded parameters");
                        retCode = -1;
                    }
                    return retCode;
                }
                else if (argumentCollection.ContainsKey("encodedparams"))
                {
                    // The decrypted arguments replace both args and the parsed collection, and
                    // processing continues below as if they had been typed. For example, a token
                    // holding "-briritorserverhost localhost -briritorserverport 1880
                    // -briritorserver planningIT" becomes six arguments and three keys.
                    string encodedParams = argumentCollection["encodedparams"];
                    if (encodedParams != null)
                    {
                        try
                        {
                            args = DecodeValues(encodedParams);
                            argumentCollection = GetArgumentCollection(args);
                        }
                        catch
                        {
                            Console.WriteLine("Unable to decode parameters");
                            retCode = -1;
                            return retCode;
                        }
                    }
                    else
                    {
                        Console.WriteLine("missing encoded parameters");
                        retCode = -1;
                        return retCode;
                    }
                }
            }

            // At most three keys are accepted. For example, "-webserverhost h -webserverport 8443"
            // gives two keys and passes, and the scheme and path keep their defaults of https and
            // an empty path.
            if (argumentCollection.Count == 0 || argumentCollection.Count > 3)
            {
                ShowHelp();
                retCode = (int)ErrorCodes.WrongParameters;
                Console.WriteLine("Code {0}", retCode.ToString());
                return retCode;
            }

            // Keys are read in collection order. The switch ignores any key it does not name.
            for (int i = 0; i < argumentCollection.Count; i++)
            {
                string aKey = argumentCollection.GetKey(i);
                switch (aKey)
                {
                    case "briritorserverhost":
                        {
                            briritorServerHost = argumentCollection.Get(i);
                            break;

                        }
                    case "briritorserverport":
                        {
                            // A non-numeric value makes Convert.ToInt32 throw FormatException, and
                            // nothing in Run catches it.
                            briritorServerPort = Convert.ToInt32(argumentCollection.Get(i));
                            break;

                        }
                    case "briritorserver":
                        {
                            briritorServer = argumentCollection.Get(i);
                            break;

                        }

                    case "webserverhost":
                        {
                            webServerHost = argumentCollection.Get(i);
                            break;

                        }
                    case "webserverport":
                        {
                            webServerPort = Convert.ToInt32(argumentCollection.Get(i));
                            break;

                        }
                    case "webserverpath":
                        {
                            webSite = argumentCollection.Get(i);
                            break;

                        }
                    case "webserverscheme":
                        {
                            webServerScheme = argumentCollection.Get(i);
                            break;

                        }
                    // Config mode runs the web, server and database checks in that order and
                    // returns from Run inside this case. Keys that have not been handled yet are
                    // never acted on, and the final "Code" line at the end of Run is not printed.
                    case "config":
                        {
                            string configFile = argumentCollection.Get(i);
                            FileInfo configFileInfo = new FileInfo(configFile);
                            // A missing file is reported and returned as
                            // UnableToFindConfigurationFile before any reading is attempted.
                            if (!configFileInfo.Exists)
                            {
                                LogMessage("Check with config file " + configFile + " - unable to find the file", EventLogEntryType.Error, ErrorCodes.UnableToFindConfigurationFile);
                                retCode = (int)ErrorCodes.UnableToFindConfigurationFile;
                                return retCode;
                            }
                            try
                            {
                                var filetext = File.ReadAllText(configFileInfo.FullName);
                                // The JSON property names map onto CheckConfig's properties. A
                                // file whose JSON is null yields null and is handled in the else
                                // branch further down.
                                CheckConfig checkConfig = JsonConvert.DeserializeObject<CheckConfig>(filetext);

                                if (checkConfig != null)
                                {
                                    // These copies are used only to fill in the web log messages.
                                    // GetPort gives 0 for a non-numeric port.
                                    if (checkConfig.WebServer != null)
                                    {
                                        webServerHost = checkConfig.WebServer.Host;
                                        webServerPort = checkConfig.WebServer.GetPort();
                                    }
                                    // The web check runs only for a valid section. An invalid or
                                    // missing section is logged as WebDefinitionMisconfigured but
                                    // does not set retCode.
                                    if (checkConfig.WebServer != null && checkConfig.WebServer.IsValid())
                                    {
                                        // CheckWebServer returns Success, WebPortNotOpened or
                                        // WebSiteNotAccessible and writes no log itself, so
                                        // logging happens here.
                                        retCode = CheckWebServer(checkConfig.WebServer.Scheme, checkConfig.WebServer.Host, checkConfig.WebServer.GetPort(), checkConfig.WebServer.Path);
                                        switch (retCode)
                                        {
                                            case (int)ErrorCodes.WebPortNotOpened:
                                                LogMessage(string.Format("CheckWebServer: Host: {0} Port: {1} - port not opened", webServerHost, webServerPort),
                                                    EventLogEntryType.Error, ErrorCodes.WebPortNotOpened);
                                                break;
                                            case (int)ErrorCodes.WebSiteNotAccessible:
                                                LogMessage(string.Format("CheckWebServer: Host: {0} Port: {1} - site not accessible", webServerHost, webServerPort),
                                                   EventLogEntryType.Error, ErrorCodes.WebSiteNotAccessible);
                                                break;
                                            case (int)ErrorCodes.Success:
                                                LogMessage(string.Format("CheckWebServer: Host: {0} Port: {1} - success", webServerHost, webServerPort),
                                                    EventLogEntryType.Information, ErrorCodes.Success);
                                                break;
                                            default:
                                                LogMessage(string.Format("CheckWebServer: Host: {0} Port: {1} - unknown error", webServerHost, webServerPort),
                                                    EventLogEntryType.Warning, ErrorCodes.Error);
                                                retCode = 1;
                                                break;
                                        }
                                    }
                                    else
                                    {
                                        LogMessage("Check with config file " + configFile + " - misconfigured briritor web definition", EventLogEntryType.Error, ErrorCodes.WebDefinitionMisconfigured);
                                    }

                                    // The server check's code replaces whatever the web check
                                    // stored in retCode. CheckAlfaServer logs its own outcome.
                                    if (checkConfig.AlfaServer != null && checkConfig.AlfaServer.IsValid())
                                    {
                                        retCode = CheckAlfaServer(checkConfig.AlfaServer.Host, checkConfig.AlfaServer.GetPort(), checkConfig.AlfaServer.ServicePath);
                                    }
                                    else
                                    {
                                        LogMessage("Check with config file " + configFile + " - misconfigured briritor server definition", EventLogEntryType.Warning, ErrorCodes.ServerDefinitionMisconfigured);
                                        retCode = (int)ErrorCodes.ServerDefinitionMisconfigured;
                                    }

                                    // Every branch of this database step assigns retCode. The
                                    // value returned from config mode therefore reflects the
                                    // database step, while the web and server outcomes appear only
                                    // in the log. An alias, when non-blank, takes precedence over
                                    // ConnectionString.
                                    if (checkConfig.Database != null && checkConfig.Database.IsValid())
                                    {
                                        if (!string.IsNullOrEmpty(checkConfig.Database.AliasName) &&
                                            !string.IsNullOrWhiteSpace(checkConfig.Database.AliasName))
                                        {
                                            // ReadXml loads the alias definitions into the
                                            // manager, and FindByName then looks up the configured
                                            // name. A null result means no alias has that name.
                                            AlfaMSAliasManager aliasManager = new AlfaMSAliasManager();
                                            aliasManager.ReadXml();
                                            var foundAlias = aliasManager.Aliases.FindByName(checkConfig.Database.AliasName);
                                            if (foundAlias == null)
                                            {
                                                LogMessage("Check with config file " + configFile + " - misconfigured briritor database definition, incorrect alias", EventLogEntryType.Warning, ErrorCodes.DatabaseDefinitionMisconfigured);
                                                retCode = (int)ErrorCodes.DatabaseDefinitionMisconfigured;
                                            }
                                            else
                                            {
                                                // The connection string is taken from the alias
                                                // definition, not from the config file.
                                                var alfaDB = AlfaDatabase.CreateDatabaseObject(foundAlias, "");
                                                var alfaConnectionString = alfaDB.GetConnectionString(foundAlias);

                                                // A blank connection string from the alias is
                                                // reported as DatabaseDefinitionMisconfigured
                                                // without attempting to connect.
                                                if (!string.IsNullOrEmpty(alfaConnectionString) && !string.IsNullOrWhiteSpace(alfaConnectionString))
                                                {
                                                    try
                                                    {
                                                        alfaDB.OpenConnection(alfaConnectionString);
                                                        LogMessage("CheckDatabase - connection to database from alias - Ok",
                                                            EventLogEntryType.Information, ErrorCodes.Success);
                                                        retCode = (int)ErrorCodes.Success;
                                                    }
                                                    catch (Exception err)
                                                    {
                                                        LogMessage("CheckDatabase - connection to database from alias - Failed: " + err.Message,
                                                            EventLogEntryType.Error, ErrorCodes.DatabaseConnectionNotPossible);
                                                        retCode = (int)ErrorCodes.DatabaseConnectionNotPossible;
                                                    }
                                                    finally
                                                    {
                                                        // CloseConnection runs whether OpenConnection
                                                        // succeeded or threw.
                                                        alfaDB.CloseConnection();
                                                    }
                                                }
                                                else
                                                {
                                                    LogMessage("CheckDatabase - connection string invalid",
                                                       EventLogEntryType.Error, ErrorCodes.DatabaseDefinitionMisconfigured);
                                                    retCode = (int)ErrorCodes.DatabaseDefinitionMisconfigured;
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // Used when no alias is given. The using block
                                            // disposes the connection, which also closes it, and
                                            // any exception from Open becomes
                                            // DatabaseConnectionNotPossible.
                                            using (SqlConnection connection = new SqlConnection(checkConfig.Database.ConnectionString))
                                            {
                                                try
                                                {
                                                    connection.Open();
                                                    LogMessage("CheckDatabase - connection to database from connection string - Ok",
                                                        EventLogEntryType.Information, ErrorCodes.Success);
                                                    retCode = (int)ErrorCodes.Success;
                                                }
                                                catch (Exception err)
                                                {
                                                    LogMessage("CheckDatabase - connection to database from connection string - Failed: " + err.Message,
                                                        EventLogEntryType.Error, ErrorCodes.DatabaseConnectionNotPossible);
                                                    retCode = (int)ErrorCodes.DatabaseConnectionNotPossible;
                                                }

                                            }
                                        }

                                    }
                                    else
                                    {
                                        // Reached when the database section is missing or both of
                                        // its values are blank.
                                        LogMessage("Check with config file " + configFile + " - misconfigured database definition", EventLogEntryType.Error, ErrorCodes.DatabaseDefinitionMisconfigured);
                                        retCode = (int)ErrorCodes.DatabaseDefinitionMisconfigured;
                                    }

                                }
                                else
                                {
                                    // Reached when deserialization produced no object.
                                    LogMessage("Check with config file " + configFile + " - unable to find the file", EventLogEntryType.Error, ErrorCodes.UnableToFindConfigurationFile);
                                    retCode = (int)ErrorCodes.UnableToFindConfigurationFile;
                                }

                            }
                            catch (Exception err)
                            {
                                // Catches exceptions from reading or parsing the file and from any
                                // of the checks above. They are logged under the generic Error
                                // event ID, and the run returns UnableToFindConfigurationFile.
                                LogMessage("Check with config file " + configFile + " - Exception in execution " + err.Message, EventLogEntryType.Error, ErrorCodes.Error);
                                retCode = (int)ErrorCodes.UnableToFindConfigurationFile;
                            }

                            return retCode;

                        }
                }
            }

            // The server check needs a host, a server name and a port. It takes precedence when
            // web keys are also present. For example, host and port without -briritorserver fall
            // through to the web check if -webserverhost is set, and otherwise to help.
            if (!string.IsNullOrWhiteSpace(briritorServerHost) && !string.IsNullOrWhiteSpace(briritorServer) && briritorServerPort != -1)
            {
                retCode = CheckAlfaServer(briritorServerHost, briritorServerPort, briritorServer);
            }
            else if (!string.IsNullOrWhiteSpace(webServerHost))
            {
                // Only these three codes can come back from CheckWebServer, so each one is logged
                // here.
                retCode = CheckWebServer(webServerScheme, webServerHost, webServerPort, webSite);
                if (retCode == (int)ErrorCodes.WebPortNotOpened)
                {
                    LogMessage(string.Format("CheckWebServer: Host: {0} Port: {1} - port not opened", webServerHost, webServerPort),
                            EventLogEntryType.Error, ErrorCodes.WebPortNotOpened);
                }
                if (retCode == (int)ErrorCodes.WebSiteNotAccessible)
                {
                    LogMessage(string.Format("CheckWebServer: Host: {0} Port: {1} - site not accessible", webServerHost, webServerPort),
                       EventLogEntryType.Error, ErrorCodes.WebSiteNotAccessible);
                }
                if ((int)ErrorCodes.Success == retCode)
                {
                    LogMessage(string.Format("CheckWebServer: Host: {0} Port: {1} - success", webServerHost, webServerPort),
                        EventLogEntryType.Information, ErrorCodes.Success);
                    retCode = 0;
                }
            }
            else
            {
                // No usable key combination was given. This path returns Error (1), not
                // WrongParameters.
                ShowHelp();
                LogMessage("Wrong Parameters Submitted", EventLogEntryType.Error, ErrorCodes.Error);
                retCode = (int)ErrorCodes.Error;
            }

            // Printed after the direct-argument checks. LogMessage has already printed each
            // individual code.
            Console.WriteLine("Code {0}", retCode.ToString());

            return retCode;
        }

        /// <summary>
        /// Joins the arguments with single spaces, writes a blank argument as two quote characters,
        /// trims the trailing space and encrypts the result. DecodeValues splits on spaces, so an
        /// argument containing a space comes back as several arguments. For example, "my host"
        /// decodes to "my" and "host".
        /// </summary>
        static string EncodeValues(string[] paramValue)
        {
            string aDecodedParameters = "";
            foreach (string aPv in paramValue)
            {
                if (string.Compare(aPv, @"encodeparams", StringComparison.Ordinal) != 0
                    && string.Compare(aPv, @"-encodeparams", StringComparison.Ordinal) != 0)
                {
                    if (string.IsNullOrEmpty(aPv) || string.IsNullOrWhiteSpace(aPv))
                    {
                        aDecodedParameters += @"""""" + " ";
                    }
                    else
                    {
                        aDecodedParameters = aDecodedParameters + aPv + " ";
                    }
                }
            }
            aDecodedParameters = aDecodedParameters.TrimEnd();

            string aEncodedParameters = AlfaSymmetricCryptographyManager.EncryptDataToString(aDecodedParameters);

            return aEncodedParameters;
        }
        /// <summary>
        /// Decrypts the token and splits it on each space. Two spaces in a row produce an empty
        /// entry; for example, "a  b" gives "a", "" and "b".
        /// </summary>
        static string[] DecodeValues(string paramValue)
        {
            string aDecodedParameters = AlfaSymmetricCryptographyManager.DecryptDataFromString(paramValue);
            var aParams = aDecodedParameters.Split(' ');

            return aParams;
        }
        /// <summary>
        /// The event log entry uses the error code as its event ID. The same code and message also
        /// go to the console as "Code N, message".
        /// </summary>
        private static void LogMessage(string message, EventLogEntryType logType, ErrorCodes errorCode)
        {
            WindowsApplicationEventLog.WriteToApplicationEventLog(message, logType, (int)errorCode);
            Console.WriteLine(string.Format("Code {0}, {1}", (int)errorCode, message));
        }

        /// <summary>
        /// Checks run in this order: TCP port, then connect, ping, database access and disconnect.
        /// Returns Success, ServerPortNotOpened, ServerConnectionNotPossible or
        /// ServerConnectionToDatabaseNotPossible.
        /// </summary>
        private static int CheckAlfaServer(string briritorServerHost, int briritorServerPort, string briritorServer)
        {
            int retCode = (int)ErrorCodes.Success;

            // The early return on a closed port means no monitor is created and no connection
            // attempt is made.
            if (!DnsUtils.CheckPort(briritorServerHost, briritorServerPort))
            {
                LogMessage(string.Format("CheckAlfaServer: Host: {0} Port: {1} - briritor server port not opened", briritorServerHost, briritorServerPort),
                    EventLogEntryType.Error, ErrorCodes.ServerPortNotOpened);
                retCode = (int)ErrorCodes.ServerPortNotOpened;
                return retCode;
            }


            var alfaServerMonitor = new CheckServerPort(briritorServerHost, briritorServerPort, briritorServer);
            if (alfaServerMonitor.TryConnect())
            {
                // A failed ping sets ServerConnectionNotPossible, but the database check still
                // runs. If that also fails, ServerConnectionToDatabaseNotPossible replaces the
                // earlier code.
                if (!alfaServerMonitor.Ping())
                {
                    LogMessage(string.Format("CheckAlfaServer: Host: {0} Port: {1} - connection to briritor server not possible", briritorServerHost, briritorServerPort),
                        EventLogEntryType.Error, ErrorCodes.ServerConnectionNotPossible);
                    retCode = (int)ErrorCodes.ServerConnectionNotPossible;
                }
                else
                {
                    LogMessage(string.Format("CheckAlfaServer: Host: {0} Port: {1} - connection to briritor server Ok", briritorServerHost, briritorServerPort),
                        EventLogEntryType.Error, ErrorCodes.Success);
                }

                if (!alfaServerMonitor.CheckIsDbOk())
                {
                    LogMessage(string.Format("CheckAlfaServer: Host: {0} Port: {1} - database not accessible", briritorServerHost, briritorServerPort),
                        EventLogEntryType.Error, ErrorCodes.ServerConnectionToDatabaseNotPossible);
                    retCode = (int)ErrorCodes.ServerConnectionToDatabaseNotPossible;
                }
                else
                {
                    LogMessage(string.Format("CheckAlfaServer: Host: {0} Port: {1} - database connection Ok", briritorServerHost, briritorServerPort),
                        EventLogEntryType.Error, ErrorCodes.Success);
                }

                // Disconnect is attempted only after a successful connect. The message it returns
                // is not used.
                alfaServerMonitor.TryDisconnect();
            }
            else
            {
                LogMessage(string.Format("CheckAlfaServer: Host: {0} Port: {1} - connection to briritor server port not possible", briritorServerHost, briritorServerPort),
                    EventLogEntryType.Error, ErrorCodes.ServerConnectionNotPossible);
                retCode = (int)ErrorCodes.ServerConnectionNotPossible;

            }

            // An extra summary entry is written only when every step passed.
            if ((int)ErrorCodes.Success == retCode)
            {
                LogMessage(string.Format("CheckAlfaServer: Host: {0} Port: {1} - success", briritorServerHost, briritorServerPort),
                    EventLogEntryType.Information, ErrorCodes.Success);
                retCode = (int)ErrorCodes.Success;
            }

            return retCode;
        }

        /// <summary>
        /// Returns a code without logging, so the callers log the outcome.
        /// </summary>
        private static int CheckWebServer(string webServerScheme, string webServerHost, int webServerPort, string webSite)
        {
            int retCode = (int)ErrorCodes.Success;

            // The port probe comes first, so a closed port skips the HTTP request entirely.
            if (!DnsUtils.CheckPort(webServerHost, webServerPort))
            {
                retCode = (int)ErrorCodes.WebPortNotOpened;
                return retCode;
            }

            // CheckWebSite also counts a 401 response as reachable, so a site that requires a
            // login still passes.
            if (!DnsUtils.CheckWebSite(webServerScheme, webServerHost, webServerPort, webSite))
            {
                retCode = (int)ErrorCodes.WebSiteNotAccessible;
            }

            return retCode;
        }

        /// <summary>
        /// The executable name shown is the process name plus ".exe". The code table printed below
        /// is a hand-kept copy of ErrorCodes and must be updated with it.
        /// </summary>
        private void ShowHelp()
        {
            var currentProcess = System.Diagnostics.Process.GetCurrentProcess();
            var exeName = currentProcess.ProcessName + ".exe";

            Console.WriteLine();
            Console.WriteLine("Help for : {0}", exeName);
            Console.WriteLine("Usage");
            Console.WriteLine("{0} -briritorserverhost hostname -briritorserverport port -briritorserver server", exeName);
            Console.WriteLine();
            Console.WriteLine("Example");
            Console.WriteLine("{0} -briritorserverhost localhost -briritorserverport 1880 -briritorserver planningIT", exeName);
            Console.WriteLine();
            Console.WriteLine("or");
            Console.WriteLine();
            Console.WriteLine("{0} -webserverscheme http[s] -webserverhost hostname -webserverport port -webserverpath path", exeName);
            Console.WriteLine();
            Console.WriteLine("Example");
            Console.WriteLine("{0} -webserverscheme http[s] -webserverhost localhost [-webserverport 443] [-webserverpath AlfaWebApplication]", exeName);
            Console.WriteLine();
            Console.WriteLine("or");
            Console.WriteLine();
            Console.WriteLine("{0} -config .\\CheckConfig.json", exeName);
            Console.WriteLine();

            Console.WriteLine("Codes : ");
            Console.WriteLine("0 :\tSuccess");
            Console.WriteLine("1 :\tError");
            Console.WriteLine("5500 :\tUnable to find configuration file");
            Console.WriteLine("5501 :\tWeb definition misconfigured");
            Console.WriteLine("5502 :\tWeb port not opened");
            Console.WriteLine("5503 :\tWeb site not accessible");
            Console.WriteLine("5504 :\tServer definition misconfigured");
            Console.WriteLine("5505 :\tServer port not opened");
            Console.WriteLine("5506 :\tServer connection not possible");
            Console.WriteLine("5507 :\tServer connection to database not possible");
            Console.WriteLine("5508 :\tDatabase definition misconfigured");
            Console.WriteLine("5509 :\tDatabase connection not possible");
            Console.WriteLine("5510 :\tWrong parameters");
        }

        /// <summary>
        /// Pairs each key with the argument after it. For example, "-A -b x y" gives a="", b="x"
        /// and y="". Keys are lower-cased with leading dashes removed, and the capacity is the raw
        /// argument count.
        /// </summary>
        protected AlfaNameValueCollection GetArgumentCollection(string[] args)
        {
            AlfaNameValueCollection dict = new AlfaNameValueCollection(args.Length);
            int i = 0;
            char trimmer = '-';

            while (i < args.Length)
            {
                // Parse "-key value" parameters.
                string key = args[i++].TrimStart(trimmer).ToLowerInvariant();
                string value = "";

                if (i < args.Length)
                {
                    string next = args[i];
                    // The next argument becomes the value unless it starts with '-'. An empty
                    // argument gives -1 here and is taken as a value. A negative number such as
                    // "-1" is read as a new key instead.
                    if (next.IndexOf(trimmer) != 0)
                    {
                        value = next;
                        i++;
                    }
                }

                dict.Add(key, value);
            }

            return dict;
        }
    }
}
