using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

using QuanoLix;
using AlfaCore.Licensing.V3;

namespace AlfaCore {
    /// <summary>
    /// The meta model as a file, and the parts of an update package besides the definitions: the
    /// solution assemblies, the per-object update instructions, the licence templates and the
    /// guide pages.
    /// </summary>
    public partial class AlfaMetaModel {

        /// <summary>Element under which AlfaLicenseTemplateManager.WriteXml writes the templates.</summary>
        private const string LicenseTemplatesXmlTag = "AlfaLicTemplateManager";

        protected AlfaMetaModelAssemblyInfoArray assemblies = new AlfaMetaModelAssemblyInfoArray();
        protected AlfaMMUpdateObjectInfoArray updateObjectInfos = new AlfaMMUpdateObjectInfoArray();

        /// <summary>The solution assemblies the meta model carries.</summary>
        public AlfaMetaModelAssemblyInfoArray Assemblies {
            get { return this.assemblies; }
            set { this.assemblies = value; }
        }

        /// <summary>What an update does with single objects (merge, replace, delete...), by type and name.</summary>
        public AlfaMMUpdateObjectInfoArray UpdateObjectInfos {
            get { return this.updateObjectInfos; }
        }

        /// <summary>The licence templates: those of the model source, like its other managers.</summary>
        public AlfaLicenseTemplateManager anLicTemplateMgr {
            get { return this.ms.anLicenseTemplateManager; }
        }

        /// <summary>The guide-page project the meta model carries, if any.</summary>
        public GPProject GuidePageProject { get; set; }

        /// <summary>The names of the guide pages of that project that the meta model carries.</summary>
        public AlfaStrArray GuidePages { get; set; } = new AlfaStrArray();

        /// <summary>The names of the guide views (guide-page data sets) that the meta model carries.</summary>
        public AlfaStrArray GuideViews { get; set; } = new AlfaStrArray();

        /// <summary>Reads a meta model from a stream (e.g. an uploaded file), DTDs refused.</summary>
        public void ReadXml(System.IO.Stream aStream) {
            XmlReaderSettings settings = new XmlReaderSettings { XmlResolver = null, DtdProcessing = DtdProcessing.Prohibit };
            using (XmlReader reader = XmlReader.Create(aStream, settings)) {
                ReadXml(reader);
            }
        }

        /// <summary>
        /// Checks an uploaded XML stream before it is read: a document with a DTD is refused (the
        /// XmlException of the prohibited DTD). Returns a stream positioned at its start that
        /// holds the same content.
        /// </summary>
        public static System.IO.Stream CheckXmlDtdProcessing(System.IO.Stream aStream) {
            System.IO.MemoryStream copy = new System.IO.MemoryStream();
            aStream.CopyTo(copy);
            copy.Position = 0;
            XmlReaderSettings settings = new XmlReaderSettings { XmlResolver = null, DtdProcessing = DtdProcessing.Prohibit, CloseInput = false };
            using (XmlReader reader = XmlReader.Create(copy, settings)) {
                while (reader.Read()) { }
            }
            copy.Position = 0;
            return copy;
        }

        /// <summary>Reads a meta-model file written by WriteXml(string, AlfaMetaModelInfo).</summary>
        public void ReadXml(string aFileName) {
            XmlReaderSettings settings = new XmlReaderSettings { XmlResolver = null, DtdProcessing = DtdProcessing.Prohibit };
            using (XmlReader reader = XmlReader.Create(aFileName, settings)) {
                ReadXml(reader);
            }
        }

        /// <summary>
        /// Writes the meta model as one document to the file (replaced when it exists); with a file
        /// mode other than Single the presentation model goes into files beside it.
        /// </summary>
        public void WriteXml(string aFileName, AlfaMetaModelInfo anInfo) {
            using (AlfaXmlWriter xmlWriter = new AlfaXmlWriter(aFileName, System.Text.Encoding.UTF8)) {
                WriteStartDocument(xmlWriter);
                WriteXml(xmlWriter, anInfo, Path.GetDirectoryName(Path.GetFullPath(aFileName)));
                WriteEndDocument(xmlWriter);
            }
        }

        /// <summary>
        /// Writes the meta model as one document held in memory, for an export: the text under the
        /// name of the meta-model file.
        /// </summary>
        public Dictionary<string, string> WriteXml(AlfaMetaModelInfo anInfo) {
            using (StringWriter sw = new StringWriter()) {
                using (AlfaXmlWriter xmlWriter = new AlfaXmlWriter(sw)) {
                    WriteStartDocument(xmlWriter);
                    WriteXml(xmlWriter, anInfo);
                    WriteEndDocument(xmlWriter);
                }
                return new Dictionary<string, string> { { XMLTAG + ".xml", sw.ToString() } };
            }
        }
    }
}
