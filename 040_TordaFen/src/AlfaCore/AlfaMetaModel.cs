using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;

using QuanoLix;
using AlfaCore.Events;
using AlfaCore.ReferenceData;
using AlfaCore.DataWorkbench;

namespace AlfaCore {
    /// <summary>
    /// The design-time model of one model source seen as a single XML document. The class model,
    /// presentation model, reports, publications and workflow templates live in the model source
    /// and its managers; ADIF schemes, reference data and the vocabularies are held here, because
    /// the model source keeps them only in the database.
    /// </summary>
    public partial class AlfaMetaModel {

        public const string XMLTAG = "BriritorMetaModel";

        #region Fields

        protected AlfaModelSource ms;
        protected AlfaReportManager reportManager;
        protected AlfaWorkflowManager wfManager;
        protected AlfaPublicationManager publicationManager;

        /// <summary>
        /// Null until schemes are set or read: a meta model without this container neither reads
        /// nor writes ADIF schemes.
        /// </summary>
        protected ADIF_SchemeArray adifSchemes;
        /// <summary>
        /// Null until set or read, like the ADIF schemes.
        /// </summary>
        protected ReferenceDataManager referenceDataManager;
        protected AlfaVocabularyArray vocabularies = new AlfaVocabularyArray();
        protected AlfaVocUpdateHistoryInfoArray vocHistory = new AlfaVocUpdateHistoryInfoArray();
        protected AlfaDesignTemplateOriginals designTemplateOriginals = new AlfaDesignTemplateOriginals();

        #endregion

        #region Constructors

        /// <summary>
        /// A meta model over a new, empty model source, for example to read a model file into.
        /// </summary>
        public AlfaMetaModel() : this(new AlfaModelSource(true)) {
        }

        /// <summary>
        /// Reading fills the given model source and its managers; writing takes its content from
        /// them.
        /// </summary>
        public AlfaMetaModel(AlfaModelSource aMS) {
            this.ms = aMS;
            this.reportManager = aMS.ReportManager;
            this.wfManager = aMS.WorkflowManager;
            this.publicationManager = aMS.PublicationManager;
        }

        #endregion

        #region Properties

        public AlfaModelSource ModelSource {
            get { return this.ms; }
        }
        public AlfaReportManager ReportManager {
            get { return this.reportManager; }
        }
        public AlfaWorkflowManager WorkflowManager {
            get { return this.wfManager; }
        }
        public AlfaPublicationManager PublicationManager {
            get { return this.publicationManager; }
        }
        public EventManager EventManager {
            get { return this.ms.EventManager; }
        }
        public DataWorkbenchManager DataWorkbenchManager {
            get { return this.ms.DataWorkbenchManager; }
        }
        public ADIF_SchemeArray ADIFSchemes {
            get { return this.adifSchemes; }
            set { this.adifSchemes = value; }
        }
        public ReferenceDataManager ReferenceDataManager {
            get { return this.referenceDataManager; }
            set { this.referenceDataManager = value; }
        }
        public AlfaVocabularyArray Vocabularies {
            get { return this.vocabularies; }
        }
        public AlfaVocUpdateHistoryInfoArray VocHistory {
            get { return this.vocHistory; }
        }
        public AlfaDesignTemplateOriginals DesignTemplateOriginals {
            get { return this.designTemplateOriginals; }
        }

        #endregion

        /// <summary>
        /// Tags may be set only on objects that are visible and accessible in the designer:
        /// hidden objects, objects nobody may access and individual (per-installation) objects
        /// carry no tags.
        /// </summary>
        public static bool IsTagsAllowed(IAlfaDesignLightInfo anInfo) {
            if (anInfo == null) {
                return false;
            }
            switch (anInfo.Accessibility) {
                case AlfaAccessibility.Hidden:
                case AlfaAccessibility.HiddenFromGUI:
                case AlfaAccessibility.NotAccessible:
                case AlfaAccessibility.ACCESS_INDIVIDUAL:
                    return false;
            }
            return anInfo.Visibility != Visibility.Hidden;
        }

        #region Containers

        /// <summary>
        /// The view manager's containers plus the definitions of the report, workflow and
        /// publication managers, keyed by container name.
        /// </summary>
        public virtual AlfaNameObjectCollection GetAllContainers() {
            AlfaNameObjectCollection aHash = this.ms.ViewManager.GetAllContainers();
            aHash.Add("WorkflowTemplates", this.wfManager.DesignTimeTemplates);
            aHash.Add("Reports", this.reportManager.Reports);
            aHash.Add("ReportFolders", this.reportManager.ReportFolders);
            aHash.Add("Publications", this.publicationManager.Publications);
            return aHash;
        }

        /// <summary>
        /// Every definition object of the model in one list: the classes, the objects of all
        /// containers, then the ADIF schemes, event templates, diagram definitions and data
        /// workbenches. Null slots and objects that are no definitions are left out.
        /// </summary>
        public List<IDefAttributes> GetAllObjectsInSingleArray() {
            List<IDefAttributes> result = new List<IDefAttributes>();
            AddDefObjects(result, this.ms.Classes);
            AlfaNameObjectCollection containers = GetAllContainers();
            for (int i = 0; i < containers.Count; i++) {
                AddDefObjects(result, containers[i] as IEnumerable);
            }
            AddDefObjects(result, this.adifSchemes);
            AddDefObjects(result, this.ms.EventManager.EventTemplates);
            AddDefObjects(result, this.ms.DiagramManager.DiagramDefs);
            AddDefObjects(result, this.ms.DataWorkbenchManager.DataWorkbenches);
            return result;
        }

        private static void AddDefObjects(List<IDefAttributes> aList, IEnumerable anArray) {
            if (anArray == null) {
                return;
            }
            foreach (object anObj in anArray) {
                if (anObj is IDefAttributes def) {
                    aList.Add(def);
                }
            }
        }

        #endregion

        #region Write XML

        /// <summary>
        /// Starts the document and opens the root element that WriteXml fills.
        /// </summary>
        public void WriteStartDocument(AlfaXmlWriter xmlWriter) {
            xmlWriter.WriteStartDocument();
            xmlWriter.WriteBriritorComment();
            xmlWriter.WriteStartElement(XMLTAG);
        }

        /// <summary>
        /// Closes the root element opened by WriteStartDocument and ends the document.
        /// </summary>
        public void WriteEndDocument(AlfaXmlWriter xmlWriter) {
            xmlWriter.WriteEndElement();
            xmlWriter.WriteEndDocument();
        }

        /// <summary>
        /// Writes the info, then each section the info asks for. Definitions are written flat,
        /// one element each, so ReadXml can file them by element name. With a path and a file
        /// mode other than Single, the presentation model goes into files under that path
        /// instead (one per container for MultipleByType, one per object otherwise).
        /// </summary>
        public virtual void WriteXml(AlfaXmlWriter xmlWriter, AlfaMetaModelInfo anInfo, String aPath = "") {
            anInfo.WriteXml(xmlWriter);

            if (anInfo.ContainsMultiCultures || anInfo.ContainsAPICultures) {
                this.ms.MultiCultureManager.WriteXml(xmlWriter);
            }
            if (anInfo.ContainsClassModel) {
                WriteObjects(xmlWriter, this.ms.Classes);
                WriteObjects(xmlWriter, this.ms.EnumManager.Enums);
                WriteObjects(xmlWriter, this.ms.ClassModelManager.PropertyGroups);
            }
            if (anInfo.ContainsPresentationModel) {
                if (!String.IsNullOrEmpty(aPath) && anInfo.FileMode != AlfaMetaModelInfo.FileModes.Single) {
                    this.ms.ViewManager.WriteXmlMultipleFiles(aPath, anInfo.FileMode == AlfaMetaModelInfo.FileModes.MultipleByType);
                }
                else {
                    AlfaNameObjectCollection containers = this.ms.ViewManager.GetAllContainers();
                    for (int i = 0; i < containers.Count; i++) {
                        WriteObjects(xmlWriter, containers[i] as IEnumerable);
                    }
                }
            }
            if (anInfo.ContainsReports) {
                WriteObjects(xmlWriter, this.reportManager.ReportFolders);
                WriteObjects(xmlWriter, this.reportManager.Reports);
            }
            if (anInfo.ContainsPublications) {
                WriteObjects(xmlWriter, this.publicationManager.Publications);
            }
            if (anInfo.ContainsWorkflows) {
                WriteObjects(xmlWriter, this.wfManager.DesignTimeTemplates);
            }
            if (anInfo.ContainsADIFSchemes && this.adifSchemes != null) {
                WriteObjects(xmlWriter, this.adifSchemes);
            }
            if (anInfo.ContainsReferenceData && this.referenceDataManager != null) {
                this.referenceDataManager.WriteXml(xmlWriter);
            }
            if (anInfo.ContainsVocabularies) {
                for (int i = 0; i < this.vocabularies.Count; i++) {
                    this.vocabularies[i].WriteXml(xmlWriter);
                }
                for (int i = 0; i < this.vocHistory.Count; i++) {
                    this.vocHistory[i].WriteXml(xmlWriter);
                }
                this.designTemplateOriginals.WriteXml(xmlWriter);
            }
            if (anInfo.ContainsDataWorkbenches) {
                WriteObjects(xmlWriter, this.ms.DataWorkbenchManager.DataWorkbenches);
            }
            if (anInfo.ContainsLicTemplates) {
                this.anLicTemplateMgr.WriteXml(xmlWriter);
            }
            WriteObjects(xmlWriter, this.assemblies);
            WriteObjects(xmlWriter, this.updateObjectInfos.GetInfos());
        }

        /// <summary>
        /// Writes every serializable item; null slots and other objects produce no element.
        /// </summary>
        private static void WriteObjects(AlfaXmlWriter xmlWriter, IEnumerable anArray) {
            if (anArray == null) {
                return;
            }
            foreach (object anObj in anArray) {
                if (anObj is IAlfaXmlSerializable item) {
                    item.WriteXml(xmlWriter);
                }
            }
        }

        #endregion

        #region Read XML

        /// <summary>
        /// Reads a document written by WriteXml. Each element below the root (whatever its name)
        /// is handed to ReadElement; an element that ReadElement leaves untouched is skipped with
        /// its content.
        /// </summary>
        public virtual void ReadXml(XmlReader reader) {
            reader.MoveToContent();
            while (!reader.EOF) {
                if (reader.NodeType == XmlNodeType.Element && reader.Depth > 0) {
                    string name = reader.Name;
                    int depth = reader.Depth;
                    if (name == AlfaMetaModelInfo.XMLTAG) {
                        new AlfaMetaModelInfo().ReadXml(reader);
                    }
                    else {
                        ReadElement(reader);
                    }
                    if (reader.NodeType == XmlNodeType.Element && reader.Depth == depth && reader.Name == name) {
                        reader.Skip();
                        continue;
                    }
                }
                reader.Read();
            }
        }

        /// <summary>
        /// Reads the element at the reader into its container and returns it when it is a
        /// definition object. Sections that are no definitions (cultures, property groups,
        /// reference data, vocabularies) are read as well but give null, as do unknown elements,
        /// which are left unread.
        /// </summary>
        protected virtual IDefAttributes ReadElement(XmlReader reader) {
            switch (reader.Name) {
                case "AlfaMultiCultureSettings":
                    this.ms.MultiCultureManager.ReadXml(reader);
                    return null;
                case AlfaEnum.XMLTAG: {
                    AlfaEnum anEnum = new AlfaEnum();
                    anEnum.ReadXml(reader);
                    this.ms.EnumManager.Enums.Add(anEnum);
                    return anEnum;
                }
                case AlfaPropertyGroup.XMLTAG: {
                    AlfaPropertyGroup aGroup = new AlfaPropertyGroup();
                    aGroup.ReadXml(reader);
                    this.ms.ClassModelManager.PropertyGroups.Add(aGroup);
                    return null;
                }
                case AlfaReportBase.XMLTAG_REPORT: {
                    AlfaReport aReport = new AlfaReport();
                    aReport.ReadXml(reader);
                    this.reportManager.Reports.Add(aReport);
                    return aReport as IDefAttributes;
                }
                case AlfaReportBase.XMLTAG_FOLDER: {
                    AlfaReportFolder aFolder = new AlfaReportFolder();
                    aFolder.ReadXml(reader);
                    this.reportManager.ReportFolders.Add(aFolder);
                    return aFolder as IDefAttributes;
                }
                case AlfaPublicationDef.XMLTAG: {
                    AlfaPublicationDef aPublication = new AlfaPublicationDef();
                    aPublication.ReadXml(reader);
                    this.publicationManager.Publications.Add(aPublication);
                    return aPublication;
                }
                case AlfaWorkflowTemplate.XMLTAG: {
                    AlfaWorkflowTemplate aTemplate = new AlfaWorkflowTemplate();
                    aTemplate.ReadXml(reader);
                    this.wfManager.DesignTimeTemplates.Add(aTemplate);
                    return aTemplate;
                }
                case ADIF_ImportScheme.XMLTAG:
                    return AddScheme(new ADIF_ImportScheme(), reader);
                case ADIF_ExportScheme.XMLTAG:
                    return AddScheme(new ADIF_ExportScheme(), reader);
                case ReferenceDataManager.XMLTAG:
                    if (this.referenceDataManager == null) {
                        this.referenceDataManager = new ReferenceDataManager(this.ms);
                    }
                    this.referenceDataManager.ReadXml(reader);
                    return null;
                case AlfaVocabulary.XMLTAG: {
                    AlfaVocabulary aVocabulary = new AlfaVocabulary();
                    aVocabulary.ReadXml(reader);
                    this.vocabularies.Add(aVocabulary);
                    return null;
                }
                case AlfaVocUpdateHistoryInfo.XMLTAG:
                    this.vocHistory.Add(ReadVocUpdateHistoryInfo(reader));
                    return null;
                case AlfaDesignTemplateOriginals.XMLTAG:
                    this.designTemplateOriginals.ReadXml(reader);
                    return null;
                case AlfaMetaModelAssemblyInfo.XMLTAG: {
                    AlfaMetaModelAssemblyInfo anAssembly = new AlfaMetaModelAssemblyInfo();
                    anAssembly.ReadXml(reader);
                    this.assemblies.Add(anAssembly);
                    return null;
                }
                case AlfaMMUpdateObjectInfo.XMLTAG: {
                    AlfaMMUpdateObjectInfo anUpdateInfo = new AlfaMMUpdateObjectInfo();
                    anUpdateInfo.ReadXml(reader);
                    this.updateObjectInfos.Add(anUpdateInfo);
                    return null;
                }
                case LicenseTemplatesXmlTag:
                    this.anLicTemplateMgr.ReadXml(reader);
                    return null;
                case DataWorkbenchDef.XMLTAG: {
                    DataWorkbenchDef aWorkbench = new DataWorkbenchDef();
                    aWorkbench.ReadXml(reader);
                    this.ms.DataWorkbenchManager.DataWorkbenches.Add(aWorkbench);
                    return aWorkbench;
                }
            }
            return this.ms.ViewManager.ReadXmlElement(reader, false, true);
        }

        /// <summary>
        /// Schemes read into a meta model without a scheme container create one.
        /// </summary>
        private IDefAttributes AddScheme(ADIF_Scheme aScheme, XmlReader reader) {
            aScheme.ReadXml(reader);
            if (this.adifSchemes == null) {
                this.adifSchemes = new ADIF_SchemeArray();
            }
            this.adifSchemes.Add(aScheme);
            return aScheme as IDefAttributes;
        }

        /// <summary>
        /// Reads the attributes that AlfaVocUpdateHistoryInfo.WriteXml writes; missing ones keep
        /// their defaults.
        /// </summary>
        private static AlfaVocUpdateHistoryInfo ReadVocUpdateHistoryInfo(XmlReader reader) {
            AlfaVocUpdateHistoryInfo info = new AlfaVocUpdateHistoryInfo();
            for (int i = 0; i < reader.AttributeCount; i++) {
                reader.MoveToAttribute(i);
                switch (reader.Name) {
                    case "Culture":
                        info.Culture = XmlConvert.ToInt32(reader.Value);
                        break;
                    case "Source":
                        info.Source = reader.Value;
                        break;
                    case "UpdateFile":
                        info.UpdateFile = reader.Value;
                        break;
                    case "UpdateTime":
                        info.UpdateTime = XmlConvert.ToDateTime(reader.Value, XmlDateTimeSerializationMode.Unspecified);
                        break;
                    case "StandardTransCount":
                        info.StandardTransCount = XmlConvert.ToInt32(reader.Value);
                        break;
                    case "CustomTransCount":
                        info.CustomTransCount = XmlConvert.ToInt32(reader.Value);
                        break;
                }
            }
            reader.MoveToElement();
            return info;
        }

        #endregion
    }
}
