namespace AlfaCore
{
    using System;
    using System.IO;
    using System.Text;
    using QuanoLix;
    using QuanoLix.Cryptography;

    /// <summary>
    /// The XML calls of the server that the web services of 069_LandeVan hand on (query and hand
    /// shake). Each call works in a model source of its own, made from the server's main source
    /// the way the batch server makes one for a job (AlfaBatchJobExecutor): the database connection
    /// is opened with the caller's user name and password (CreateDBConnectionForWebService, so the
    /// database checks the credentials), the source is started as a batch source, and a profile
    /// name, when one is given, becomes the user's current profile. The source is closed again at
    /// the end of the call.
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
    }
}
