using System;
using System.Collections.Generic;
using System.Xml;
using QuanoLix;

namespace AlfaCore
{
    /// <summary>
    ///   Holds the external sources of a model source: the source pools and the single sources
    ///   defined in the XML object "ExternalSourceConfiguration". It also remembers, process-wide
    ///   and per source id, the last connection of a source that could be opened, so the
    ///   connectors try that one first next time.
    /// </summary>
    public class AlfaExternalSourceManager : IAlfaXmlSerializable
    {
        public const string XMLTAG = "ExternalSourceManager";

        /// <summary>
        /// Name of the XML object that holds the definition.
        /// </summary>
        public const string XMLOBJECT = "ExternalSourceConfiguration";

        /// <summary>
        /// Last succeeded connection per source id, shared by all model sources.
        /// </summary>
        private static readonly Dictionary<string, AlfaExternalSourceConnection> lastSucceedConnections = new Dictionary<string, AlfaExternalSourceConnection>();

        protected AlfaModelSource modelSource;
        protected AlfaExternalSourcePoolArray sourcePools = new AlfaExternalSourcePoolArray();
        protected AlfaExternalSourceArray sources = new AlfaExternalSourceArray();
        protected AlfaStrArray errorMessages = new AlfaStrArray();
        protected bool bInitialized;

        public AlfaExternalSourceManager(AlfaModelSource aModelSource)
        {
            modelSource = aModelSource;
        }

        public string XmlElementTag
        {
            get
            {
                return XMLTAG;
            }
        }

        /// <summary>
        /// Pools of named sources.
        /// </summary>
        public AlfaExternalSourcePoolArray SourcePools
        {
            get { return sourcePools; }
        }

        /// <summary>
        /// Sources defined outside any pool.
        /// </summary>
        public AlfaExternalSourceArray Sources
        {
            get { return sources; }
        }

        /// <summary>
        /// Errors met while reading the definition; the model source gathers them in GetErrors.
        /// </summary>
        public AlfaStrArray ErrorMessages
        {
            get { return errorMessages; }
        }

        /// <summary>
        /// True once the definition has been read without error.
        /// </summary>
        public bool IsInitialized
        {
            get { return bInitialized; }
        }

        /// <summary>
        /// A connector for the source: the LDAP connector for an LDAP source, the database
        /// connector for the others, bound to the source and the model source.
        /// </summary>
        public AlfaExternalSourceConnector CreateConnectorObject(AlfaExternalSource aSource, AlfaModelSource aMS)
        {
            AlfaExternalSourceConnector connector = aSource.Type == AlfaExternalSource.Types.LDAP
                ? new AlfaExtLDAPConnector()
                : (AlfaExternalSourceConnector)new AlfaExtDBConnector();
            connector.ModelSource = aMS;
            connector.Source = aSource;
            return connector;
        }

        /// <summary>
        /// Rereads the definition from the model; the old pools and sources are dropped first.
        /// </summary>
        public void Init()
        {
            bInitialized = ReadManagerDef();
        }

        /// <summary>
        /// Reads pools and sources from the XML object. A missing object gives an empty manager;
        /// a definition that cannot be read is recorded in ErrorMessages and gives false, as does
        /// a model source whose view manager is not loaded yet.
        /// </summary>
        public bool ReadManagerDef()
        {
            sourcePools.Clear();
            sources.Clear();
            if (modelSource == null || modelSource.ViewManager == null)
            {
                return false;
            }

            AlfaXmlObject aXml = modelSource.ViewManager.GetXmlObjectDef(XMLOBJECT);
            if (aXml == null || string.IsNullOrEmpty(aXml.XmlDef))
            {
                return true;
            }

            try
            {
                XmlSerializableUtils.ReadXml(this, XmlElementTag, aXml.XmlDef);
                return true;
            }
            catch (Exception ex)
            {
                sourcePools.Clear();
                sources.Clear();
                errorMessages.Add(string.Format(Tr.Translate("The external source configuration could not be read: {0}"), ex.Message));
                LogHelper.WriteDebug(LogSubjects.Core, ex.Message, ex);
                return false;
            }
        }

        public void ReadXml(XmlReader reader)
        {
            reader.MoveToElement();
            if (reader.IsEmptyElement)
            {
                return;
            }

            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    if (reader.Name == AlfaExternalSourcePool.XMLTAG)
                    {
                        AlfaExternalSourcePool pool = new AlfaExternalSourcePool();
                        pool.ReadXml(reader);
                        sourcePools.Add(pool);
                    }
                    else if (reader.Name == "ExternalSource")
                    {
                        // A single source is known by its own name; pooled sources get
                        // "<pool>_<name>" from the pool.
                        AlfaExternalSource source = new AlfaExternalSource();
                        source.ReadXml(reader);
                        source.SourceID = source.Name;
                        source.SourceSec = sources.Count + 1;
                        sources.Add(source);
                    }
                }
                else if (reader.NodeType == XmlNodeType.EndElement && reader.Name == XMLTAG)
                {
                    return;
                }
            }
        }

        public void WriteXml(AlfaXmlWriter writer)
        {
            for (int i = 0; i < sourcePools.Count; i++)
            {
                sourcePools[i].WriteXml(writer);
            }

            for (int i = 0; i < sources.Count; i++)
            {
                sources[i].WriteXml(writer);
            }
        }

        /// <summary>
        /// The connection of the source that was opened last, or null when none is known.
        /// </summary>
        public static AlfaExternalSourceConnection GetLastSucceedConnection(string aSourceID)
        {
            if (aSourceID == null)
            {
                return null;
            }

            lock (lastSucceedConnections)
            {
                AlfaExternalSourceConnection conn;
                return lastSucceedConnections.TryGetValue(aSourceID, out conn) ? conn : null;
            }
        }

        public static void SetLastSucceedConnection(string aSourceID, AlfaExternalSourceConnection aConn)
        {
            if (aSourceID == null)
            {
                return;
            }

            lock (lastSucceedConnections)
            {
                if (aConn == null)
                {
                    lastSucceedConnections.Remove(aSourceID);
                }
                else
                {
                    lastSucceedConnections[aSourceID] = aConn;
                }
            }
        }

        /// <summary>
        /// Forgets the last connection of the source, e.g. after it failed.
        /// </summary>
        public static void RemoveLastSucceedConnection(string aSourceID)
        {
            if (aSourceID == null)
            {
                return;
            }

            lock (lastSucceedConnections)
            {
                lastSucceedConnections.Remove(aSourceID);
            }
        }
    }
}
