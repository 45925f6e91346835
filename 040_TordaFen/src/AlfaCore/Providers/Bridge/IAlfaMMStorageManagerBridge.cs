/*
 * Moves the meta model between memory and storage, one section at a time or all at once. Each Read
 * method loads one section, such as classes, enumerations, icons or workflows, while
 * ReadAllMetaModel and ReadMetaModel cover the whole model or the one an AlfaMetaModelInfo
 * describes. Each Write method takes a section's data and a key; the generic writes accept any
 * type for the presentation model, diagrams and reports. Whole-model calls write, remove or update
 * everything, and UpdateMetaModel puts one value under a key inside a named container.
 */
using QuanoLix;
using AlfaCore.Events;

namespace AlfaCore.Providers.Bridge
{
    public interface IAlfaMMStorageManagerBridge
    {        
        #region Read meta model
        /// <summary>
        /// Loads every section; the single-section reads below let a caller load just one part.
        /// </summary>
        void ReadAllMetaModel();
        void ReadMetaModel(AlfaMetaModelInfo metaModelInfo);
        void ReadEnvOptions();
        void ReadClasses();
        void ReadEnumerations();
        void ReadPropertyGroups();
        void ReadMultiCulures();
        void ReadPresentationModel();
        void ReadIcons();
        void ReadDiagrams();
        void ReadPublications();
        void ReadReports();
        void ReadWorkflows();
        void ReadAdifScheme();
        void ReadDbExtensions();
        void ReadVocabularies();
        void ReadVocUpdateHistoryInfo();
        void ReadDesignTemplateOriginals();
        void ReadReferenceData();
        void ReadAEMF_Templates();
        void ReadDataWorkbenches();
        #endregion

        #region Write Methods
        /// <summary>
        /// Each section write takes its data together with the key it is written under.
        /// </summary>
        void WriteEnvOptions(AlfaEnvOptions envOptions, string key);
        void WriteClasses(AlfaClassArray classes, string key);
        void WriteEnumerations(AlfaEnumArray enumArray, string key);
        void WritePropertyGroups(AlfaPropertyGroupArray propertyGroups, string key);
        void WriteMultiCulures(AlfaMultiCultureManager multiCultures, string key);
        void WritePresentationModel<T>(T value, string key);
        void WriteIcons(AlfaIconArray icons, string key);
        void WriteDiagrams<T>(T value, string key);
        void WritePublications(AlfaPublicationDefArray publications, string key);
        void WriteReports<T>(T value, string key);
        void WriteWorkflows(AlfaWorkflowTemplateArray workflows, string key);
        void WriteAdifScheme(ADIF_SchemeArray schemeArray, string key);
        void WriteDbExtensions(AlfaDbViewArray dbExts, string key);
        void WriteVocabularies(AlfaVocabularyArray vocabularies, string key);
        void WriteVocUpdateHistoryInfo(AlfaVocUpdateHistoryInfoArray infos, string key);
        void WriteDesignTemplateOriginals(AlfaDesignTemplateOriginals designTemplates, string key);
        void WriteReferenceData(ReferenceData.ReferenceDataObjectArray referenceData, string key);
        void WriteAEMF_Templates(AEMF_EventTemplateArray aemf_templates, string key);
        void WriteDataWorkbenches(DataWorkbench.DataWorkbenchDefArray dataWorkbenches, string key);

        void WriteAllMetaModel();
        void WriteMetaModel(AlfaMetaModelInfo metaModelInfo);
        void RemoveAllMetaModel();
        void RemoveMetaModel(AlfaMetaModelInfo metaModelInfo);
        /// <summary>
        /// Changes one value, under its key within the named container, for the given meta model
        /// without a full rewrite.
        /// </summary>
        void UpdateMetaModel<T>(AlfaMetaModelInfo metaModelInfo,T Value, string key, string container);
        void UpdateAllMetaModel();
        #endregion
    }
}
