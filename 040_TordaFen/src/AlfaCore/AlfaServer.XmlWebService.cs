namespace AlfaCore
{
    using System;
    using System.IO;
    using System.Reflection;
    using System.Text;
    using System.Xml;
    using QuanoLix;
    using QuanoLix.Cryptography;

    /// <summary>
    /// The XML calls of the server that the web services of 069_LandeVan hand on (query, hand
    /// shake, and the ADIF and code import/export of XmlImportExport). Each call works in a model
    /// source of its own, made from the server's main source the way the batch server makes one
    /// for a job (AlfaBatchJobExecutor): the database connection is opened with the caller's user
    /// name and password (CreateDBConnectionForWebService, so the database checks the
    /// credentials), the source is started as a batch source, and a profile name, when one is
    /// given, becomes the user's current profile. The source is closed again at the end of the
    /// call.
    /// </summary>
    public partial class AlfaServer
    {
        /// <summary>
        /// Opens the model source of one web-service call. Throws when the server is not ready.
        /// </summary>
        private AlfaModelSource OpenWebServiceSource(string aUserName, string aPassword, string aProfileName)
        {
            if (!IsServerReady)
            {
                throw new AlfaCoreException(Tr.Translate("The server is not ready. It may be currently starting or shutting down."));
            }

            AlfaModelSource ms = new AlfaModelSource(mainSource);
            try
            {
                CreateDBConnectionForWebService(ms, aUserName, aPassword);
                ms.StartAsBatchServer();
                if (!string.IsNullOrWhiteSpace(aProfileName))
                {
                    ms.UserManager.SetUserCurrentProfile(ms.User, aProfileName);
                }
            }
            catch (Exception)
            {
                CloseWebServiceSource(ms);
                throw;
            }

            return ms;
        }

        private static void CloseWebServiceSource(AlfaModelSource ms)
        {
            try
            {
                if (ms.DB != null)
                {
                    ms.DB.Close();
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteDebug(LogSubjects.Application, ex.Message, ex);
            }
            ms.Clear();
        }

        /// <summary>
        /// Writes the instances as an AlfaInstances element holding one AlfaInstance element each
        /// (the instance's own XML form).
        /// </summary>
        private static string InstancesToXml(AlfaInstArray instances)
        {
            using (MemoryStream memStream = new MemoryStream(1024))
            {
                AlfaXmlWriter w = new AlfaXmlWriter(memStream, Encoding.UTF8);
                w.WriteStartElement("AlfaInstances");
                for (int i = 0; i < instances.Count; i++)
                {
                    instances[i].WriteXml(w);
                }
                w.WriteEndElement();
                w.Flush();
                return Encoding.UTF8.GetString(memStream.ToArray()).TrimStart('\uFEFF');
            }
        }

        private static AlfaInstArray ReadInstances(AlfaModelSource ms, AlfaRefArray refs)
        {
            AlfaInstArray instances = new AlfaInstArray();
            foreach (AlfaReference aRef in refs)
            {
                if (aRef == null || aRef.IsEmpty)
                {
                    continue;
                }
                AlfaInstance inst = ms.Context.GetInstance(aRef);
                if (inst != null)
                {
                    instances.Add(inst);
                }
            }
            return instances;
        }

        private static string[] SplitList(string aCommaSeparated)
        {
            return (aCommaSeparated ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>
        /// Returns "" when the server is ready, the versions match and the user can log in; else
        /// the reason. The password comes encrypted (069 encrypts it before the call).
        /// </summary>
        public string XmlHandShake(string aUserName, string aPassword)
        {
            AlfaServerMessage msg = new AlfaServerMessage();
            HandShake(ref msg, AlfaRunTimeEnv.version);
            if (!string.IsNullOrEmpty(msg.message))
            {
                return msg.message;
            }

            try
            {
                AlfaModelSource ms = OpenWebServiceSource(aUserName, AlfaSymmetricCryptographyManager.DecryptDataFromString(aPassword), "");
                CloseWebServiceSource(ms);
                return "";
            }
            catch (Exception ex)
            {
                LogHelper.WriteError(LogSubjects.Application, "XmlHandShake", ex);
                return GetExceptionText(ex, false);
            }
        }

        /// <summary>
        /// All instances of the class, as XML.
        /// </summary>
        public string XmlGetClassInstances(string aUserName, string aPassword, string aProfileName, string aClassName)
        {
            AlfaModelSource ms = OpenWebServiceSource(aUserName, aPassword, aProfileName);
            try
            {
                return InstancesToXml(ms.Context.GetAllInstances(aClassName));
            }
            finally
            {
                CloseWebServiceSource(ms);
            }
        }

        /// <summary>
        /// The data set of a Briritor query, as XML (AlfaDataSet.ToXmlString).
        /// </summary>
        public string XmlGetDataSet(string aUserName, string aPassword, string aProfileName, string aQuery)
        {
            AlfaModelSource ms = OpenWebServiceSource(aUserName, aPassword, aProfileName);
            try
            {
                return ms.GetDataSet(aQuery).ToXmlString();
            }
            finally
            {
                CloseWebServiceSource(ms);
            }
        }

        /// <summary>
        /// The data set of a native SQL statement, as XML.
        /// </summary>
        public string XmlGetDataSetNativeSql(string aUserName, string aPassword, string aProfileName, string aQuery)
        {
            AlfaModelSource ms = OpenWebServiceSource(aUserName, aPassword, aProfileName);
            try
            {
                return ms.GetDataSetSql(aQuery).ToXmlString();
            }
            finally
            {
                CloseWebServiceSource(ms);
            }
        }

        /// <summary>
        /// The instances of the rows a Briritor query finds, as XML.
        /// </summary>
        public string XmlGetInstancesByQuery(string aUserName, string aPassword, string aProfileName, string aQuery)
        {
            AlfaModelSource ms = OpenWebServiceSource(aUserName, aPassword, aProfileName);
            try
            {
                AlfaDataSet ds = ms.GetDataSet(aQuery);
                AlfaRefArray refs = new AlfaRefArray();
                if (ds != null)
                {
                    foreach (AlfaDataSetRow row in ds.Rows)
                    {
                        refs.Add(row.Reference);
                    }
                }
                return InstancesToXml(ReadInstances(ms, refs));
            }
            finally
            {
                CloseWebServiceSource(ms);
            }
        }

        /// <summary>
        /// The instances of the class with the given comma-separated GUIDs, as XML; unknown GUIDs
        /// are left out.
        /// </summary>
        public string XmlGetInstancesByGuid(string aUserName, string aPassword, string aProfileName, string aClassName, string guids)
        {
            AlfaModelSource ms = OpenWebServiceSource(aUserName, aPassword, aProfileName);
            try
            {
                AlfaClass aClass = ms.FindClassByName(aClassName);
                if (aClass == null)
                {
                    throw new AlfaCoreException(Tr.Translate("Class ") + aClassName + Tr.Translate(" has not been found."));
                }
                AlfaInstanceGuidManager guidManager = new AlfaInstanceGuidManager(ms);
                AlfaRefArray refs = new AlfaRefArray();
                foreach (string guid in SplitList(guids))
                {
                    refs.Add(guidManager.GetReferenceByGuid(aClass, guid.Trim()));
                }
                return InstancesToXml(ReadInstances(ms, refs));
            }
            finally
            {
                CloseWebServiceSource(ms);
            }
        }

        /// <summary>
        /// The instances of the given comma-separated references, as XML.
        /// </summary>
        public string XmlGetInstancesByReference(string aUserName, string aPassword, string aProfileName, string refs)
        {
            AlfaModelSource ms = OpenWebServiceSource(aUserName, aPassword, aProfileName);
            try
            {
                AlfaRefArray aRefs = new AlfaRefArray();
                foreach (string aRefStr in SplitList(refs))
                {
                    aRefs.Add(new AlfaReference(aRefStr.Trim()));
                }
                return InstancesToXml(ReadInstances(ms, aRefs));
            }
            finally
            {
                CloseWebServiceSource(ms);
            }
        }

        /// <summary>
        /// Takes the update XML into the repository as AlfaDataUpdate reads it (CreateInstance,
        /// UpdateInstance, DeleteInstance, CreateRelation, DeleteRelation) in one transaction;
        /// returns its result, the counts of instances and relations changed, as XML.
        /// </summary>
        public string XmlUpdateData(string aUserName, string aPassword, string aProfileName, string anXml)
        {
            AlfaModelSource ms = OpenWebServiceSource(aUserName, aPassword, aProfileName);
            try
            {
                AlfaDataUpdate update = new AlfaDataUpdate(ms);
                update.Init();
                update.ReadXml(new XmlTextReader(new StringReader(anXml)) { XmlResolver = null });
                ms.ExecuteTransaction(update.GetTransaction());
                return update.GetResult();
            }
            finally
            {
                CloseWebServiceSource(ms);
            }
        }

        /// <summary>
        /// Runs the ADIF export scheme the request names (ADIF_Export, as the ADIF console and the
        /// REST API run it) with the request's Verbose and WithoutCommit and its Args as the
        /// scheme's user arguments (name=value, comma-separated). The XML files of the export
        /// come back in XmlData, one after the other; the run's log in LogString; a failure in
        /// Error. The password comes encrypted (069 encrypts it before the call).
        /// </summary>
        public AlfaServerImpExpRequest XmlExportADIF(AlfaServerImpExpRequest aRequest)
        {
            return RunImpExpRequest(aRequest, (ms, rpc) =>
            {
                ADIF_Arguments args = CreateADIFArguments(aRequest);
                rpc.Assembly = "AlfaCore";
                rpc.Class = "AlfaCore.ADIF_Export";
                rpc.Method = "DoExport";
                rpc.Arg = args.GetXml();

                ADIF_Export export = new ADIF_Export();
                export.Arguments = args;
                export.SetContext(ms.Context);
                export.DoExport(rpc);

                string zipFile = rpc.ReturnValue;
                if (rpc.Exception == null && !string.IsNullOrEmpty(zipFile) && File.Exists(zipFile))
                {
                    aRequest.XmlData = ReadXmlFilesOfZip(zipFile);
                    File.Delete(zipFile);
                }
            });
        }

        /// <summary>
        /// Runs the ADIF import scheme the request names on the request's XmlData: the data is
        /// handed to the import as the file its XML import set reads (ADIF_Import's local import
        /// file, in place of a document of the repository).
        /// </summary>
        public AlfaServerImpExpRequest XmlImportADIF(AlfaServerImpExpRequest aRequest)
        {
            return RunImpExpRequest(aRequest, (ms, rpc) =>
            {
                ADIF_Arguments args = CreateADIFArguments(aRequest);
                ADIF_ImportScheme scheme = ADIF_SchemeManager.ReadScheme(ms.Context, args.Scheme) as ADIF_ImportScheme;
                if (scheme == null)
                {
                    throw new AlfaCoreException(string.Format(Tr.Translate("The ADIF scheme {0} has not been found."), args.Scheme));
                }

                ADIF_XmlImportSet xmlSet = null;
                for (int i = 0; i < scheme.Items.Count && xmlSet == null; i++)
                {
                    xmlSet = scheme.Items[i] as ADIF_XmlImportSet;
                }
                if (xmlSet == null)
                {
                    throw new AlfaCoreException(string.Format(Tr.Translate("The ADIF scheme {0} does not import XML data."), args.Scheme));
                }

                string dataDir = Path.Combine(Path.GetTempPath(), AlfaGuid.New());
                Directory.CreateDirectory(dataDir);
                try
                {
                    string fileName = Path.GetFileName(ADIF_Util.ReplaceParameters(xmlSet.ImportFile, args.UserArgs).Replace('\\', Path.DirectorySeparatorChar));
                    string dataFile = Path.Combine(dataDir, fileName);
                    File.WriteAllText(dataFile, aRequest.XmlData, Encoding.UTF8);

                    rpc.Assembly = "AlfaCore";
                    rpc.Class = "AlfaCore.ADIF_Import";
                    rpc.Method = "DoImport";
                    rpc.Arg = args.GetXml();

                    ADIF_Import import = new ADIF_Import();
                    import.Arguments = args;
                    import.DebugImportZipFile = dataFile;
                    import.SetContext(ms.Context);
                    import.DoImport(rpc);
                }
                finally
                {
                    Directory.Delete(dataDir, true);
                }
            });
        }

        /// <summary>
        /// Runs the export code the request names (Assembly, AsmClass, AsmMethod) as the server
        /// runs a remote procedure call: an instance of the class gets the call's context
        /// (SetContext) and the method gets the call, whose argument is the request's Args. What
        /// the method returns in the call's ReturnValue is the request's XmlData.
        /// </summary>
        public AlfaServerImpExpRequest XmlExportCode(AlfaServerImpExpRequest aRequest)
        {
            return RunImpExpRequest(aRequest, (ms, rpc) =>
            {
                rpc.Arg = aRequest.Args;
                RunRequestCode(ms, aRequest, rpc);
                aRequest.XmlData = rpc.ReturnValue;
            });
        }

        /// <summary>
        /// Runs the import code the request names, as XmlExportCode does; the call's argument is
        /// the request's XmlData, the data to import.
        /// </summary>
        public AlfaServerImpExpRequest XmlImportCode(AlfaServerImpExpRequest aRequest)
        {
            return RunImpExpRequest(aRequest, (ms, rpc) =>
            {
                rpc.Arg = aRequest.XmlData;
                RunRequestCode(ms, aRequest, rpc);
            });
        }

        /// <summary>
        /// The common frame of the import/export requests: the call's own model source for the
        /// request's user, a remote procedure call for the run, and the answer: Error (the
        /// failure, else empty) and LogString (the run's log).
        /// </summary>
        private AlfaServerImpExpRequest RunImpExpRequest(AlfaServerImpExpRequest aRequest, Action<AlfaModelSource, RemoteProcedureCall> aRun)
        {
            aRequest.Error = "";
            aRequest.LogString = "";
            AlfaModelSource ms = null;
            try
            {
                ms = OpenWebServiceSource(aRequest.UserName, AlfaSymmetricCryptographyManager.DecryptDataFromString(aRequest.Password), "");
                RemoteProcedureCall rpc = new RemoteProcedureCall("", true, "Web Service", ms.User.Reference);
                rpc.GenerateUid();
                aRun(ms, rpc);

                aRequest.LogString = rpc.Log;
                if (rpc.Exception != null)
                {
                    aRequest.Error = GetExceptionText(rpc.Exception, false);
                }
                else if (!string.IsNullOrEmpty(rpc.Error))
                {
                    aRequest.Error = rpc.Error;
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteError(LogSubjects.Application, "XmlImportExport", ex);
                aRequest.Error = GetExceptionText(ex, false);
            }
            finally
            {
                if (ms != null)
                {
                    CloseWebServiceSource(ms);
                }
            }
            // The password goes back as it came, encrypted.
            return aRequest;
        }

        private static ADIF_Arguments CreateADIFArguments(AlfaServerImpExpRequest aRequest)
        {
            ADIF_Arguments args = new ADIF_Arguments();
            args.Guid = AlfaGuid.New();
            args.Scheme = aRequest.ADIFScheme;
            args.Verbose = aRequest.Verbose;
            args.WithoutCommit = aRequest.WithoutCommit;
            args.Synchron = true;
            args.SetUserArgsFromString(aRequest.Args);
            return args;
        }

        /// <summary>
        /// Creates the class of the request's code in the call's model source and runs its method,
        /// as the queued remote procedure calls of the server run (CheckRPC's checks first).
        /// </summary>
        private void RunRequestCode(AlfaModelSource ms, AlfaServerImpExpRequest aRequest, RemoteProcedureCall rpc)
        {
            rpc.Assembly = aRequest.Assembly;
            rpc.Class = aRequest.AsmClass;
            rpc.Method = aRequest.AsmMethod;
            CheckRPC(rpc);

            Type type = ms.AssemblyManager.GetClass(rpc.Assembly, rpc.Class);
            object instance = type.InvokeMember("", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.CreateInstance, null, null, null);
            instance.GetType().GetMethod("SetContext", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance).Invoke(instance, new object[] { ms.Context });
            try
            {
                type.GetMethod(rpc.Method).Invoke(instance, new object[] { rpc });
            }
            catch (TargetInvocationException ex) when (ex.InnerException != null)
            {
                rpc.Exception = ex.InnerException;
            }
        }

        /// <summary>
        /// The XML files of an export archive, each without its XML declaration, one after the
        /// other.
        /// </summary>
        private static string ReadXmlFilesOfZip(string aZipFile)
        {
            string dir = Path.Combine(Path.GetTempPath(), AlfaGuid.New());
            Directory.CreateDirectory(dir);
            try
            {
                ZipUtils.ExtractZipFile(aZipFile, dir, false, "");
                StringBuilder sb = new StringBuilder();
                string[] files = Directory.GetFiles(dir, "*", SearchOption.AllDirectories);
                Array.Sort(files, StringComparer.OrdinalIgnoreCase);
                foreach (string file in files)
                {
                    if (!file.EndsWith(".xml", StringComparison.OrdinalIgnoreCase))
                    {
                        continue;
                    }
                    XmlDocument doc = new XmlDocument { XmlResolver = null };
                    doc.Load(file);
                    if (doc.DocumentElement != null)
                    {
                        sb.Append(doc.DocumentElement.OuterXml);
                    }
                }
                return sb.ToString();
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }
    }
}
