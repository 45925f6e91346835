/*
 * Runs a command-line interface executable in a fixed order: ExecuteMain calls Init to load
 * translations and set the culture, ParseCommandLineArguments to turn the argument array into a
 * name/value collection, Open to open the log writer and build a model source from a named alias,
 * then the overridable Execute, and Close on every path. Argument parsing also has side modes that
 * return false after doing their work: it can encode the whole command line into one encrypted
 * token, or write name/value pairs into an encrypted XML file. In normal mode it can decode such a
 * token, merge pairs from such a file, pick the culture and check mandatory arguments. The parsed
 * collection in arguments.ResultArguments is the state that Open, OpenMS and GetModelSorceAlias
 * read for the alias, login and log settings, so parsing has to run before Open.
 */
using QuanoLix;
using QuanoLix.Cryptography;
using AlfaCore;
using AlfaCore.Design;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;

namespace AlfaInterfaceCommon
{
    public abstract partial class AlfaInterface
    {
        /// <summary>
        /// LCID applied by SetCurrentCulture; it is reset to 1033 whenever the requested or thread
        /// culture is not in the list returned by Tr.GetAllCultures.
        /// </summary>
        private int currentCulture = 1033;
        /// <summary>
        /// Replaced by ExecuteMain with the thread UI culture at start; its LCID is the default
        /// when no culture argument is given, and ExecuteMain puts it back as the UI culture on
        /// exit.
        /// </summary>
        private CultureInfo oldCI = System.Threading.Thread.CurrentThread.CurrentCulture;

        #region Members

        // Base structures
        protected AlfaLogWriter logWriter = new AlfaLogWriter();
        /// <summary>
        /// Holds the help definitions, the mandatory argument names, the argument start character
        /// and, after parsing, the parsed ResultArguments.
        /// </summary>
        protected AlfaInterfaceArguments arguments = new AlfaInterfaceArguments();
        // Model source alias for the executable
        private AlfaMSAliasManager aliasManager;
        /// <summary>
        /// While non-null, SetCurrentCulture sends the culture to the model source instead of the
        /// current thread; it is set only once an alias is assigned or the model source has
        /// started.
        /// </summary>
        private AlfaMSAlias connectedAlias;

        // Interface Model Source
        protected AlfaModelSource ms;      // Standard Briritor Model Source (BriritorMS.exe)
        /// <summary>
        /// Copied onto every model source that Open creates or that the ModelSource setter
        /// receives.
        /// </summary>
        protected IServiceProvider serviceProvider = null;

        /// <summary>
        /// GetArgumentCollection lower-cases every argument name when this is true, which is why
        /// lookups use lower-case keys such as "msalias"; with false, lookups must match the case
        /// typed on the command line.
        /// </summary>
        protected bool bArgsToLower = true; // true means argument names convert to lower case
        #endregion

        #region Constructors
        public AlfaInterface(IServiceProvider serviceProvider)
        {
            this.serviceProvider = serviceProvider;
        }
        #endregion

        #region External methods

        #region Properties

        public AlfaLogWriter LogWriter
        {
            get { return logWriter; }
            set { logWriter = value; }
        }
        /// <summary>
        /// Returns or initialize the interface Model Source object
        /// </summary>
        public AlfaModelSource ModelSource
        {
            get { return ms; }
            // The setter also pushes the service provider onto the new model source, so assigning
            // null throws a NullReferenceException.
            set { ms = value; ms.ServiceProvider = serviceProvider; }
        }
        /// <summary>
        /// Get interface arguments object
        /// </summary>
        public AlfaInterfaceArguments Arguments
        {
            get { return arguments; }
            set { arguments = value; }
        }

        #endregion

        #region Init, open and close methods

        /// <summary>
        /// Called from Init before any argument is parsed, so messages and help shown during
        /// parsing already use the loaded translations.
        /// </summary>
        private void InitCultures()
        {
            Tr.InitRuntimeTranslationFromFile();
            SetCurrentCulture();
        }

        private void SetCurrentCulture()
        {
            // Before Open assigns an alias, and again after Close clears it, the culture is
            // applied to the thread's format and UI cultures.
            if (this.connectedAlias != null)
            {
                ms.SetMMCulture(currentCulture);
            }
            else
            {
                CultureInfo cultureInfo = new CultureInfo(this.currentCulture);
                System.Threading.Thread.CurrentThread.CurrentCulture = cultureInfo;
                System.Threading.Thread.CurrentThread.CurrentUICulture = cultureInfo;
            }
            // Translations are reloaded and the environment translation is registered after every
            // culture change, so later Tr.Translate calls follow the new culture.
            Tr.InitRuntimeTranslationFromFile();
            Tr.RegisterEnvTranslation();
        }

        /// <summary>
        /// Main entry point for the Briritor Interface execution
        /// </summary>
        /// <param name="args">Command line arguments</param>
        /// <returns>Returns the exit code 1(error),0(ok)</returns>
        public virtual int ExecuteMain(string[] args)
        {
            // The format culture and the UI culture are saved here, so the finally block
            // restores each of them.
            CultureInfo oldFormatCI = System.Threading.Thread.CurrentThread.CurrentCulture;
            try
            {
                // Stored in the field rather than a local, because ParseCommandLineArguments falls
                // back to its LCID when no culture argument is given.
                oldCI = System.Threading.Thread.CurrentThread.CurrentUICulture;

                // Init runs first so the help argument definitions exist before parsing may print
                // help.
                this.Init();

                // parse the interface arguments
                if (!ParseCommandLineArguments(args))
                {
                    // A false result covers help, the encode mode and the encrypt-file generation
                    // mode as well as real errors, so each of them exits with code 1 and never
                    // opens a model source.
                    return 1;
                }

                this.Open();

                // The subclass's Execute result becomes the process exit code.
                return Execute();

            }
            catch (Exception ex)
            {
                // Only one level of wrapping is removed, so for an exception wrapped by a
                // reflection call, the message of the exception thrown inside is reported.
                if (ex.InnerException != null)
                {
                    ex = ex.InnerException;
                }
                // Before Open the log writer is usually not open yet, so early failures go to the
                // console instead.
                if (this.logWriter != null && logWriter.IsOpen)
                {
                    logWriter.WriteError(ex);
                }
                else
                {
                    Console.WriteLine(ex.Message);
                }
                return 1;
            }
            finally
            {
                // Collected warnings are printed whether or not the run succeeded; a failure to
                // print is only debug-logged, so Close and the culture restore still run.
                if (this.logWriter != null && this.logWriter.Warnings != "")
                {
                    try
                    {
                        Console.WriteLine(this.logWriter.Warnings);
                    }
                    catch (Exception ex)
                    {
                        LogHelper.WriteDebug(LogSubjects.Application, ex.Message, ex);
                    }
                }

                // Close also runs when parsing failed and no model source exists; it checks ms for
                // null itself.
                this.Close();
                if (oldCI != null)
                {
                    System.Threading.Thread.CurrentThread.CurrentCulture = oldFormatCI;
                    System.Threading.Thread.CurrentThread.CurrentUICulture = oldCI;
                }
            }
        }

        /// <summary>
        /// Initializes the cultures and the help arguments
        /// </summary>
        public virtual void Init()
        {
            InitCultures();
            arguments.InitHelpArguments();
        }

        /// <summary>
        /// Parses the command line arguments
        /// </summary>
        /// <param name="origArgs"></param>
        /// <returns></returns>
        public virtual bool ParseCommandLineArguments(string[] origArgs)
        {
            // args may be replaced by the decoded token below, while origArgs keeps the raw array
            // for the encode mode.
            string[] args = origArgs;

            //Checks arguments-encode keys
            AlfaNameValueCollection arguments = GetArgumentCollection(args);
            string argVal;

            // Encode mode: for example `app -msalias X -encodeparams` prints a command using
            // -encodedparams with one encrypted token holding "-msalias X", and then stops the
            // run.
            if (arguments.ContainsKey("encodeparams"))
            {
                try
                {
                    // Encode all params
                    string apppath = AppDomain.CurrentDomain.FriendlyName;
                    string encodeValue = EncodeValues(origArgs);
                    Console.WriteLine("Please use: " + apppath + " -encodedparams " + encodeValue);
                    return false;
                }
                catch
                {
                    Console.WriteLine("Unable to decode parameters");
                    return false;
                }
            }

            // Decoding is attempted only when the command line is exactly two items, the flag and
            // its token, as in `app -encodedparams TOKEN`; with any other argument count the flag
            // is parsed as an ordinary argument.
            if (args.Length == 2)
            {
                if (arguments.ContainsKey("encodedparams"))
                {
                    //Called JobManager from command line.
                    string encodeValue = arguments["encodedparams"];
                    if (encodeValue != null)
                    {
                        try
                        {
                            //get the params
                            args = DecodeValues(encodeValue);
                        }
                        catch
                        {
                            Console.WriteLine("Unable to decode parameters");
                            return false;
                        }
                    }
                    else
                    {
                        Console.WriteLine("missing encoded parameters");
                        return false;
                    }
                }
            }

            // get command line argument list to collection

            this.arguments.ResultArguments = GetArgumentCollection(args);
            // An empty command line, including a decoded token that yields no items, prints help
            // and fails.
            if (args.Length < 1)
            {
                // show command line help
                this.arguments.ShowCommandLineHelp();
                return false;
            }
            // Check help
            argVal = this.arguments.ResultArguments["help"];
            // A bare -help is stored with an empty value, not null, so the flag matches whether or
            // not a value follows it.
            if (argVal != null)
            {
                // show command line help
                this.arguments.ShowCommandLineHelp();
                return false;
            }
            // check h
            argVal = this.arguments.ResultArguments["h"];
            if (argVal != null)
            {
                // show command line help
                this.arguments.ShowCommandLineHelp();
                return false;
            }
            // check generateEncryptFile param
            argVal = this.arguments.ResultArguments["generateencryptfile"];
            // Generation mode, for example `-generateEncryptFile -namesToEncrypt user,pwd
            // -valuesToEncrypt a,b -encryptFile f.xml`, writes the file and returns false, so the
            // process exits with code 1 without opening a model source.
            if (argVal != null)
            {
                //Check namestoencrypt argument, is it set?
                AlfaStrArray namesToEncrypt;
                argVal = this.arguments.ResultArguments["namestoencrypt"];
                if (argVal == null)
                {
                    throw new Exception(Tr.Translate("Invalid arguments in encrypted key generation mode. namesToEncrypt is not set. (-namesToEncrypt [comma-separated key names] -valuesToEncrypt [comma-separated values] -encryptFile filepath)"));
                }
                // Both lists are split on commas and must have the same count, since name i is
                // paired with value i.
                namesToEncrypt = new AlfaStrArray(argVal, ',');

                //Check valuestoencrypt argument, is it set?
                argVal = this.arguments.ResultArguments["valuestoencrypt"];
                if (argVal == null)
                {
                    throw new Exception(Tr.Translate("Invalid arguments in encrypted key generation mode. valuesToEncrypt is not set. (-namesToEncrypt [comma-separated key names] -valuesToEncrypt [comma-separated values] -encryptFile filepath)"));
                }
                AlfaStrArray valuesToEncrypt = new AlfaStrArray(argVal, ',');

                //Check encryptfile argument, is it set?
                string encryptFile = this.arguments.ResultArguments["encryptfile"];
                if (encryptFile == null)
                {
                    throw new Exception(Tr.Translate("Invalid arguments in encrypted key generation mode. encryptFile is not set. (-namesToEncrypt [comma-separated key names] -valuesToEncrypt [comma-separated values] -encryptFile filepath)"));
                }

                //Check matching amound of valuestoencrypt and namestoencrypt
                if (namesToEncrypt.Count != valuesToEncrypt.Count)
                {
                    throw new Exception(Tr.Translate("Invalid arguments in encrypted key generation mode. namesToEncrypt is not equal to valuesToEncrypt. (-namesToEncrypt [comma-separated key names] -valuesToEncrypt [comma-separated values] -encryptFile filepath)"));
                }

                EncryptValues(namesToEncrypt, valuesToEncrypt, encryptFile);

                return false;
            }

            // Check if encryptFile parameter is set
            argVal = this.arguments.ResultArguments["encryptfile"];
            // In normal mode, pairs from the encrypted file are merged into the parsed arguments,
            // and a name already given on the command line takes the value from the file.
            if (argVal != null)
            {
                DecryptValues(argVal, this.arguments.ResultArguments);
            }

            // The culture is given as a numeric LCID, for example -culture 1031; an LCID not in
            // the translation list falls back to 1033, and a non-numeric value prints help and
            // fails.
            argVal = this.arguments.ResultArguments["culture"];
            if (argVal != null)
            {
                try
                {
                    this.currentCulture = int.Parse(argVal);
                    List<CultureInfo> allCultures = Tr.GetAllCultures();
                    bool bFoundCulture = false;
                    // The loop only tests whether the requested LCID is in the list; the
                    // NamedTObject it builds is not kept.
                    for (int i = 0; i < allCultures.Count; i++)
                    {
                        CultureInfo ci = allCultures[i];
                        NamedTObject<CultureInfo> culture = new NamedTObject<CultureInfo>(ci.DisplayName, ci);
                        if (this.currentCulture == ci.LCID) { bFoundCulture = true; }
                    }
                    if (!bFoundCulture)
                    {
                        this.currentCulture = 1033;
                    }
                    // No alias is connected yet at this point, so the culture goes to the current
                    // thread.
                    this.SetCurrentCulture();
                }
                catch (Exception ex)
                {
                    LogHelper.WriteDebug(LogSubjects.Application, ex.Message, ex);
                    Console.WriteLine(string.Format(Tr.Translate("Argument {0} is not valid. Please check value '{1}'."), "culture", argVal));
                    Console.WriteLine("");
                    this.arguments.ShowCommandLineHelp();
                    return false;
                }
            }
            else
            {
                try
                {
                    // Without a culture argument, the UI culture captured in ExecuteMain is used,
                    // with the same 1033 fallback.
                    this.currentCulture = this.oldCI.LCID;
                    List<CultureInfo> allCultures = Tr.GetAllCultures();
                    bool bFoundCulture = false;
                    for (int i = 0; i < allCultures.Count; i++)
                    {
                        CultureInfo ci = allCultures[i];
                        NamedTObject<CultureInfo> culture = new NamedTObject<CultureInfo>(ci.DisplayName, ci);
                        if (this.currentCulture == ci.LCID) { bFoundCulture = true; }
                    }
                    if (!bFoundCulture)
                    {
                        this.currentCulture = 1033;
                    }
                    this.SetCurrentCulture();
                }
                catch (Exception ex)
                {
                    LogHelper.WriteDebug(LogSubjects.Application, ex.Message, ex);
                    // On failure the field is reset but SetCurrentCulture is not called again, so
                    // the thread keeps its current culture.
                    this.currentCulture = 1033;
                }
            }

            // check mandatory flags
            for (int i = 0; i < this.arguments.MandatoryArguments.Count; i++)
            {
                string argName = this.arguments.MandatoryArguments[i];
                argVal = this.arguments.ResultArguments[argName];
                if (argVal == null)
                {
                    Console.WriteLine(string.Format(Tr.Translate("Argument {0} is mandatory. Please set value."), argName));
                    Console.WriteLine("");
                    this.arguments.ShowCommandLineHelp();
                    return false;
                }
            }

            // Make brief initialization from arguments
            this.logWriter.SetFromCommandLineArguments(this.arguments.ResultArguments);


            return true;
        }

        /// <summary>
        /// Joins the arguments with single spaces and leaves out the encode flag with or without
        /// its dash; blank items are written as a literal pair of double quotes. For example [-a,
        /// x, -encodeparams] becomes "-a x", which is then encrypted into one string.
        /// </summary>
        private string EncodeValues(string[] paramValue)
        {
            //Get all params into one line of text
            string param = "";
            foreach (string value in paramValue)
            {
                if (string.Compare(value, "encodeparams", StringComparison.Ordinal) != 0 && string.Compare(value, "-encodeparams", StringComparison.Ordinal) != 0)
                {
                    if (string.IsNullOrEmpty(value) || string.IsNullOrWhiteSpace(value))
                    {
                        param += "\"\" ";
                    }
                    else
                    {
                        param += value + " ";
                    }
                }
            }
            param = param.TrimEnd();

            string encodedStr = AlfaSymmetricCryptographyManager.EncryptDataToString(param, "", false);
            return encodedStr;
        }

        /// <summary>
        /// Decrypts the token and splits it at each single space, so each space-separated piece
        /// becomes one argument; a value that contained spaces comes back as several items.
        /// </summary>
        private string[] DecodeValues(string paramValue)
        {
            string decodeStr = AlfaSymmetricCryptographyManager.DecryptDataFromString(paramValue, "");
            char[] sep = new char[] { ' ' };
            string[] paramValues = decodeStr.Split(sep);

            return paramValues;
        }

        #region Briritor Model Source open

        /// <summary>
        /// The parameterless overload opens the model source as well.
        /// </summary>
        public virtual void Open()
        {
            Open(true);
        }

        /// <summary>
        /// Each call builds a new model source; with bOpenMS false, the alias and server alias are
        /// resolved but no database login happens, and OpenMS can be called later.
        /// </summary>
        public virtual void Open(bool bOpenMS)
        {
            if (this.logWriter == null)
            {
                this.logWriter = new AlfaLogWriter();
            }
            if (!this.logWriter.IsOpen)
            {
                this.logWriter.Open();
            }

            // Initialize the interface Model Source
            this.ms = new AlfaModelSource(true)
            {
                AlfaProduct = AlfaProducts.BatchJob,
                Context =
                {
                    LogWriter = logWriter
                },
                ServiceProvider = serviceProvider
            };

            // Cleared first so that, if the alias lookup throws, SetCurrentCulture still targets
            // the thread.
            this.connectedAlias = null;
            this.ms.Alias = GetModelSorceAlias();
            this.connectedAlias = ms.Alias;

            // A non-empty server alias name must exist in the same alias file that
            // GetModelSorceAlias loaded into aliasManager, otherwise Open throws.
            if (!string.IsNullOrEmpty(ms.Alias.ApplicationServer.ServerAlias))
            {
                // Model source alias is valid
                // Get the Application Server Alias object
                // Use it for the current Model Source
                ms.ServerAlias = aliasManager.Aliases.FindByName(ms.Alias.ApplicationServer.ServerAlias);
                if (ms.ServerAlias == null)
                {
                    throw new Exception(string.Format(Tr.Translate("Application Server Alias '{0}' has not been found in briritorms.xml"), ms.Alias.ApplicationServer.ServerAlias));
                }
            }

            if (bOpenMS)
            {
                try
                {
                    // Open Briritor Model Source
                    OpenMS();
                }
                catch (Exception ex)
                {
                    // Clearing the alias before rethrowing makes the later Close apply the culture
                    // to the thread rather than to a model source that failed to start.
                    this.connectedAlias = null;
                    throw ex;
                }
            }
        }

        /// <summary>
        /// Does nothing if the model source database is already open, so a second call after
        /// Open(true) has no effect.
        /// </summary>
        public void OpenMS()
        {
            if (this.ms.DB != null && this.ms.DB.IsOpen())
            {
                return;
            }
            // Get model source alias
            AlfaMSAlias msA = ms.Alias;

            // Log in to alias database using the specified arguments
            AlfaLoginInfo alfaLogin;
            // A login name switches to an explicit login, and a missing password becomes an empty
            // string; without a name the system administrator login for the alias is used.
            string loginName = this.arguments.ResultArguments["alfaloginname"];
            if (loginName != null)
            {
                string loginPassword = this.arguments.ResultArguments["alfaloginpassword"];
                if (loginPassword == null)
                {
                    loginPassword = "";
                }
                // Create login object - use the specified name and password
                alfaLogin = new AlfaLoginInfo(msA, loginName, loginPassword);
            }
            else
            {
                // Creates a login info object with sysadmin name and password
                alfaLogin = AlfaLoginInfo.CreateSysAdminLoginInfo(msA);
            }

            // Open the execution context
            ms.AlfaProduct = AlfaProducts.BatchJob;
            ms.ServiceProvider = serviceProvider;
            AlfaRunTimeEnv.AlfaMode = AlfaMode.Service;// The use of BATCH mode instead of NORMAL was introduced to skip the license checking of the AlfaUserLicense.xml               
            // The environment setup, the temporary directory and the expand manager are created
            // only after Start, since InitFenlaNex receives the started model source.
            ms.Start(alfaLogin, true, true, false);
            AlfaRunTimeEnv.InitFenlaNex(ms);
            AlfaRunTimeEnv.CreateTmpDir();
            ms.CreateExpandManager(DeveloperMode.Expand);
            // Setting the alias only now means SetCurrentCulture below applies the culture to the
            // started model source.
            this.connectedAlias = msA;

            this.SetCurrentCulture();

            logWriter.WriteInfo(string.Format(Tr.Translate("The model source alias {0} has been started."), msA.Name));

            // The batch permission is checked after the start, so a refused user still causes
            // Close to clear the model source; the system administrator login bypasses the check.
            if (!ms.User.HasBatchAccess && !alfaLogin.IsSysAdmin)
            {
                throw new Exception(Tr.Translate("The specified user does not have permissions to execute the job."));
            }
        }

        #endregion

        /// <summary>
        /// Virtual method for specific executable execution
        /// </summary>
        /// <returns>Returns the exit code in case of error everything it's OK it is 0.</returns>
        public virtual int Execute()
        {
            // The base implementation does nothing and reports success; subclasses put their work
            // here.
            return 0;
        }

        /// <summary>
        /// Clears the model source, switches the culture back to the thread, and writes the closing
        /// message before the log writer closes, since the message needs an open writer.
        /// </summary>
        public virtual void Close()
        {
            string log = "";

            // close Briritor MS
            if (this.ms != null)
            {
                // Open may stop before an alias is assigned, so ms.Alias is checked before its
                // name is logged.
                this.ms.Clear();
                // connectedAlias is cleared before SetCurrentCulture so the culture is applied to
                // the thread and not to the cleared model source.
                this.connectedAlias = null;
                Tr.InitRuntimeTranslationFromFile();
                this.SetCurrentCulture();
                if (this.ms.Alias != null)
                {
                    log = string.Format(Tr.Translate("The model source alias {0} has been closed."), this.ms.Alias.Name);
                }
            }

            // close log writer
            if (this.logWriter != null && this.logWriter.IsOpen)
            {
                if (log != "")
                {
                    logWriter.WriteInfo(log);
                }
                logWriter.Close();
            }
        }


        #endregion

        #endregion

        #region Protected methods


        /// <summary>
        /// This method returns model source alias for Briritor Interface
        /// It reads the "--msalias" parameter from command line arguments
        /// and the briritorms.xml file
        /// </summary>
        /// <returns>Returns the model source alias object</returns>
        protected virtual AlfaMSAlias GetModelSorceAlias()
        {
            // The alias name is mandatory here even if it is not listed among the mandatory
            // arguments.
            string alias = this.arguments.ResultArguments["msalias"];
            if (alias == null)
            {
                throw new Exception(Tr.Translate("Model source alias name has not been provided. The operation has not been performed."));
            }

            // Read Briritor Model Source aliases from briritorms.xml file
            this.aliasManager = new AlfaMSAliasManager();

            // Check if MS aliases file has been defined through interface arguments
            string msAliasFile = this.arguments.ResultArguments["msaliasesfile"];
            // An explicit aliases file path from the arguments takes priority; otherwise the
            // manager reads its default file.
            if (msAliasFile != null)
            {
                aliasManager.ReadXml(msAliasFile);
            }
            else
            {
                aliasManager.ReadXml();
            }

            AlfaMSAlias msA = aliasManager.Aliases.FindByName(alias);
            if (msA == null)
            {
                throw new Exception(string.Format(Tr.Translate("The model source alias {0} has not been found. No operation is performed."), alias));
            }

            return msA;
        }
        /// <summary>
        /// Returns interface arguments in name/value string collection
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        protected AlfaNameValueCollection GetArgumentCollection(string[] args)
        {
            // Pairs each name with the next item when that item does not start with the start
            // character. For example [-Alias, MyMS, -verbose, -x, a-b] gives alias=MyMS,
            // verbose="" and x=a-b, because "-x" starts with the character while "a-b" only
            // contains it later. TrimStart removes every leading start character, so "--msalias"
            // and "-msalias" give the same name.
            AlfaNameValueCollection arguments = new AlfaNameValueCollection(args.Length);
            int i = 0; char argChar = this.arguments.ArgumentStartChar;
            while (i < args.Length)
            {
                string argName = args[i++].TrimStart(argChar);
                if (this.bArgsToLower)
                {
                    argName = argName.ToLowerInvariant();
                }
                string argVal = "";
                if (i < args.Length)
                {
                    string nextVal = args[i];
                    int argIndex = nextVal.IndexOf(argChar);
                    // A dash inside a value such as "a-b" (index 1) still counts as a value, but a
                    // value such as "-5" is read as the next argument name.
                    if (argIndex == -1 || argIndex > 0)
                    {
                        argVal = nextVal;
                        i++;
                    }
                }
                arguments.Add(argName, argVal);
            }

            return arguments;
        }

        /// <summary>
        /// Encrypts a given string by using Briritor's encryption methods and outputs it to an encrypted file.
        /// </summary>
        /// <param name="namesToEncrypt">AlfaStrArray containing the keys</param>
        /// <param name="valuesToEncrypt">AlfaStrArray containing the values</param>
        /// <param name="encryptedFile">File destination for the result</param>
        protected virtual void EncryptValues(AlfaStrArray namesToEncrypt, AlfaStrArray valuesToEncrypt, string encryptedFile)
        {
            // Write data to stream
            using (MemoryStream encryptedStream = new MemoryStream())
            {
                // Builds an EncryptedValues document with one Data element per pair, each holding
                // a Name and a Value.
                using (AlfaXmlWriter encryptedXmlWriter = new AlfaXmlWriter(encryptedStream, Encoding.UTF8))
                {
                    encryptedXmlWriter.WriteStartDocument();

                    // Element root
                    encryptedXmlWriter.WriteStartElement("EncryptedValues");
                    for (int i = 0; i < namesToEncrypt.Count; i++)
                    {
                        encryptedXmlWriter.WriteStartElement("Data");
                        {
                            encryptedXmlWriter.WriteStartElement("Name");
                            encryptedXmlWriter.WriteString(namesToEncrypt[i]);
                            encryptedXmlWriter.WriteEndElement();
                            encryptedXmlWriter.WriteStartElement("Value");
                            encryptedXmlWriter.WriteString(valuesToEncrypt[i]);
                            encryptedXmlWriter.WriteEndElement();
                        }
                        encryptedXmlWriter.WriteEndElement();
                    }
                    encryptedXmlWriter.WriteEndElement();
                    encryptedXmlWriter.WriteEndDocument();
                    encryptedXmlWriter.Flush();
                    // The stream is rewound so EncryptXML reads the document from its start; the
                    // flush above makes sure all XML has reached the stream.
                    encryptedStream.Position = 0;


                    // Only the Value elements are encrypted, so the names stay readable in the
                    // file.
                    AlfaSymmetricCryptographyManager.EncryptXML(encryptedStream, new AlfaStrArray("Value"));

                    // Write into output file
                    encryptedStream.Position = 0;
                    // FileMode.Create overwrites any existing file at the path.
                    using (FileStream encryptFileStream = new FileStream(encryptedFile, FileMode.Create))
                    {
                        // GetBuffer returns the whole internal buffer, which can be longer than
                        // the data, so the write is bounded by Length.
                        encryptFileStream.Write(encryptedStream.GetBuffer(), 0, (int)encryptedStream.Length);
                    }
                }
            }
        }

        /// <summary>
        /// Decrypts the values from the encrypted file and puts them into the argument collection
        /// </summary>
        /// <param name="encryptedFile">Path of the encrypted file</param>
        /// <param name="args">Argument collection where the values are supposed to go</param>
        protected virtual void DecryptValues(string encryptedFile, AlfaNameValueCollection args)
        {
            // Reads the file as text and re-encodes it as UTF-8, matching the encoding used by
            // EncryptValues, then decrypts the XML in place in the memory stream.
            string fileText;
            using (StreamReader encryptFileStream = new StreamReader(encryptedFile))
            {
                fileText = encryptFileStream.ReadToEnd();
            }

            using (MemoryStream decryptedStream = new MemoryStream(Encoding.UTF8.GetBytes(fileText)))
            {
                AlfaSymmetricCryptographyManager.DecryptXML(decryptedStream);

                // The stream is rewound after in-place decryption so the reader starts at the
                // first byte.
                decryptedStream.Position = 0;
                using (XmlTextReader r = new XmlTextReader(decryptedStream))
                {
                    // With no resolver, the reader does not load external DTDs or entities.
                    r.XmlResolver = null;
                    while (r.Read())
                    {
                        if (r.NodeType == XmlNodeType.Element)
                        {
                            if (r.Name == "Data")
                            {
                                string key = "";
                                string value = "";
                                // Scans inside one Data element until its end tag, keeping the
                                // last Name and Value seen; a Data element without a Name gives an
                                // empty key.
                                while (r.Read())
                                {
                                    if (r.NodeType == XmlNodeType.Element)
                                    {
                                        if (r.Name == "Name")
                                        {
                                            key = r.ReadElementContentAsString();
                                        }
                                        else if (r.Name == "Value")
                                        {
                                            value = r.ReadElementContentAsString();
                                        }
                                    }
                                    else if (r.NodeType == XmlNodeType.EndElement)
                                    {
                                        if (r.Name == "Data")
                                        {
                                            break;
                                        }
                                    }
                                }

                                // An existing argument is overwritten and a new one is added, so
                                // the file can both override command-line values and supply values
                                // that were missing.
                                if (args[key] != null)
                                {
                                    args[key] = value;
                                }
                                else
                                {
                                    args.Add(key, value);
                                }
                            }
                        }
                    }
                }
            }
        }

        #endregion

    }
}
