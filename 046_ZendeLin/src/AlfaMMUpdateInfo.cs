using System;
using System.Text;
using System.Xml;
using AlfaCore;
using QuanoLix;

namespace ZendeLin
{
    /// <summary>
    /// Describes one meta-model update: the meta model to apply (with the info that says which
    /// parts of it are carried), how it is applied (standard or configuration, merge or replace,
    /// tags to remove, the method of an assembly to run) and where its update file (.amm) lies.
    /// AlfaMMUpdateManager writes and reads it together with the meta model in one XML file.
    /// </summary>
    public class AlfaMMUpdateInfo
    {
        public const string XMLTAG = "AlfaMMUpdateInfo";

        /// <summary>
        /// What the update is for. Names the callers use for the same thing share one value:
        /// a standard meta-model update (Standard, UpdateStandard, StandardBuild) and a
        /// configuration update (Configuration, Config, UpdateConfig, ConfigurationBuild).
        /// </summary>
        public enum Modes
        {
            Standard,
            Configuration,
            Export,
            Selection,
            Create,
            Installation,
            Run,
        }

        /// <summary>
        /// Where the content of the update was taken from.
        /// </summary>
        public enum CreationTypes
        {
            Common,
            FromMaster,
            Deployment,
            Repository,
            Configuration,
            ConfigurationForExport,
            ConfigurationForMasterUpdates
        }

        /// <summary>
        /// The environment the configuration comes from; External configurations are merged
        /// as workspace configurations of their own.
        /// </summary>
        public enum ConfigEnvironment
        {
            Standard,
            External
        }

        /// <summary>
        /// The choice about the migration of a 10.x database to 11.
        /// </summary>
        public enum Alfa10To11MigrationValues
        {
            None,
            MigratonRequested,
            NoMigratonRequested,
            MigrateExistingData
        }

        private AlfaMetaModelInfo mmInfo;
        private AlfaMetaModel metaModel;
        private AlfaStrArray includeTags = new AlfaStrArray();
        private AlfaStrArray removeTags = new AlfaStrArray();
        private AlfaStrArray guidePages = new AlfaStrArray();
        private AlfaStrArray guideViews = new AlfaStrArray();

        /// <summary>
        /// An empty configuration update; the JSON reader (JsonUtils.DeserializeObject) fills it.
        /// </summary>
        public AlfaMMUpdateInfo()
            : this(Modes.Configuration, new AlfaMetaModelInfo(), null)
        {
        }

        /// <summary>
        /// An update of the given mode whose content is described by anInfo; aMetaModel may be
        /// null and set later through MetaModel.
        /// </summary>
        public AlfaMMUpdateInfo(Modes aMode, AlfaMetaModelInfo anInfo, AlfaMetaModel aMetaModel)
        {
            this.Mode = aMode;
            this.mmInfo = anInfo ?? new AlfaMetaModelInfo();
            this.metaModel = aMetaModel;
        }

        /// <summary>
        /// An update of the given mode whose content is chosen by the filter info aFilter.
        /// </summary>
        public AlfaMMUpdateInfo(Modes aMode, AlfaMetaModelInfo aFilter)
            : this(aMode, aFilter, null)
        {
        }

        /// <summary>
        /// A standard update from the meta-model file aFileName; the caller sets the meta model
        /// read from it.
        /// </summary>
        public AlfaMMUpdateInfo(string aFileName)
            : this(Modes.Standard, new AlfaMetaModelInfo(), null)
        {
            this.FileName = aFileName;
        }

        /// <summary>
        /// A standard update that applies the whole of aMetaModel.
        /// </summary>
        public AlfaMMUpdateInfo(AlfaMetaModel aMetaModel)
            : this(Modes.Standard, new AlfaMetaModelInfo(), aMetaModel)
        {
        }

        public Modes Mode { get; set; }
        public CreationTypes CreationType { get; set; } = CreationTypes.Common;
        public ConfigEnvironment ConfigEnv { get; set; } = ConfigEnvironment.Standard;
        public Alfa10To11MigrationValues Migration10To11Selection { get; set; } = Alfa10To11MigrationValues.None;

        public string Name { get; set; } = "";
        public string Description { get; set; } = "";
        /// <summary>
        /// The update file (.amm) that is written or was read.
        /// </summary>
        public string FileName { get; set; } = "";
        /// <summary>
        /// The working directory that AlfaMMUpdateManager.ReadUpdateFile made for the update;
        /// AlfaMMUpdateManager.DeleteTempFiles removes it.
        /// </summary>
        public string TempDir { get; set; } = "";

        public AlfaMetaModelInfo MetaModelInfo
        {
            get { return mmInfo; }
            set { mmInfo = value; }
        }

        /// <summary>
        /// The same info under the name the configuration template of the property grid uses.
        /// </summary>
        public AlfaMetaModelInfo MetaModelConfigInfo
        {
            get { return mmInfo; }
            set { mmInfo = value; }
        }

        public AlfaMetaModel MetaModel
        {
            get { return metaModel; }
            set { metaModel = value; }
        }

        /// <summary>
        /// The vocabularies the update carries: those of its meta model, null while there is none.
        /// </summary>
        public AlfaVocabularyArray Vocabularies
        {
            get { return metaModel?.Vocabularies; }
        }

        public bool RemoveConfig { get; set; }
        public bool RemoveAllGuidePages { get; set; }
        public bool RemoveAllAssemblies { get; set; }
        public bool MigrateWorkflows { get; set; }
        public bool IncludeConfigurationNameAndVersion { get; set; } = true;
        public bool IsPrimaryConfig { get; set; }
        public bool IgnoreConfigCulure { get; set; }
        public bool IgnoreCaseSensitivity { get; set; }
        /// <summary>
        /// The case sensitivity of the database the update was taken from.
        /// </summary>
        public DatabaseCaseSensitive CaseSensitive { get; set; } = DatabaseCaseSensitive.Unspecified;

        /// <summary>
        /// Assembly, class and method that are run to apply the update (AlfaMMDesignManager.ExecuteMMUpdateMethod);
        /// empty when the meta model is applied directly.
        /// </summary>
        public string AssemblyName { get; set; } = "";
        public string AssemblyClass { get; set; } = "";
        public string MethodName { get; set; } = "";

        /// <summary>
        /// Only objects with these tags are taken into the update.
        /// </summary>
        public AlfaStrArray IncludeTags
        {
            get { return includeTags; }
            set { includeTags = value ?? new AlfaStrArray(); }
        }

        /// <summary>
        /// Objects with these tags are removed from the target by the update.
        /// </summary>
        public AlfaStrArray RemoveTags
        {
            get { return removeTags; }
            set { removeTags = value ?? new AlfaStrArray(); }
        }

        /// <summary>
        /// RemoveTags as a comma-separated text, for example "a,b".
        /// </summary>
        public string RemoveTagsAsString
        {
            get { return removeTags.ToCommaString(); }
            set { removeTags = new AlfaStrArray(value ?? "", ','); }
        }

        /// <summary>
        /// Names of the guide pages and guide views the update carries.
        /// </summary>
        public AlfaStrArray GuidePages
        {
            get { return guidePages; }
            set { guidePages = value ?? new AlfaStrArray(); }
        }

        public AlfaStrArray GuideViews
        {
            get { return guideViews; }
            set { guideViews = value ?? new AlfaStrArray(); }
        }

        /// <summary>
        /// True for the modes that update the standard meta model; the others update the
        /// configuration.
        /// </summary>
        public bool IsStandardUpdate
        {
            get { return Mode == Modes.Standard || Mode == Modes.Installation || Mode == Modes.Export; }
        }

        /// <summary>
        /// A text for the user that names the update, what it carries and how it is applied.
        /// </summary>
        public string GetMMSummary()
        {
            StringBuilder sb = new StringBuilder();
            if (!string.IsNullOrWhiteSpace(Name))
                sb.AppendLine(Tr.Translate("Name") + ": " + Name);
            if (!string.IsNullOrWhiteSpace(Description))
                sb.AppendLine(Tr.Translate("Description") + ": " + Description);
            sb.AppendLine(Tr.Translate("Update Type") + ": " + (IsStandardUpdate ? Tr.Translate("Standard Meta-Model") : Tr.Translate("Configuration")));
            if (metaModel != null && metaModel.ModelSource != null && metaModel.ModelSource.EnvOptions != null)
                sb.AppendLine(Tr.Translate("Product Version") + ": " + metaModel.ModelSource.EnvOptions.ProductVersion);

            sb.AppendLine();
            sb.AppendLine(Tr.Translate("Content") + ":");
            if (mmInfo != null)
            {
                AppendContent(sb, mmInfo.ContainsClassModel, "Class Model");
                AppendContent(sb, mmInfo.ContainsPresentationModel, "Presentation Model");
                AppendContent(sb, mmInfo.ContainsEnvOptions, "Environment Options");
                AppendContent(sb, mmInfo.ContainsMultiCultures, "Culture Settings");
                AppendContent(sb, mmInfo.ContainsAPICultures, "API Cultures");
                AppendContent(sb, mmInfo.ContainsVocabularies, "Translations");
                AppendContent(sb, mmInfo.ContainsIcons, "Icons");
                AppendContent(sb, mmInfo.ContainsDiagrams, "Diagrams");
                AppendContent(sb, mmInfo.ContainsReports, "Reports");
                AppendContent(sb, mmInfo.ContainsPublications, "Publications");
                AppendContent(sb, mmInfo.ContainsWorkflows, "Workflow Templates");
                AppendContent(sb, mmInfo.ContainsADIFSchemes, "ADIF Schemes");
                AppendContent(sb, mmInfo.ContainsEventTemplates, "Event Templates");
                AppendContent(sb, mmInfo.ContainsDbExtensions, "Database Views");
                AppendContent(sb, mmInfo.ContainsDataWorkbenches, "Data Workbenches");
                AppendContent(sb, mmInfo.ContainsReferenceData, "Reference Data");
                AppendContent(sb, mmInfo.ContainsResourceBundles, "Resource Bundles");
                AppendContent(sb, mmInfo.ContainsUIThemes, "UI Themes");
                AppendContent(sb, mmInfo.ContainsUIGroups, "UI Groups");
                AppendContent(sb, mmInfo.ContainsGlobalFilterParams, "Global Filter Parameters");
                AppendContent(sb, mmInfo.ContainsLicTemplates, "License Templates");
                AppendContent(sb, mmInfo.ContainsMultiWSConfigurations, "Workspace Configurations");
            }

            sb.AppendLine();
            if (!IsStandardUpdate)
                sb.AppendLine(RemoveConfig ? Tr.Translate("The existing configuration is replaced.") : Tr.Translate("The existing configuration is merged."));
            if (removeTags.Count > 0)
                sb.AppendLine(Tr.Translate("Objects with these tags are removed") + ": " + removeTags.ToCommaString());
            if (includeTags.Count > 0)
                sb.AppendLine(Tr.Translate("Only objects with these tags are included") + ": " + includeTags.ToCommaString());
            if (RemoveAllAssemblies)
                sb.AppendLine(Tr.Translate("All assemblies are removed."));
            if (RemoveAllGuidePages)
                sb.AppendLine(Tr.Translate("All guide pages are removed."));
            if (!string.IsNullOrWhiteSpace(MethodName))
                sb.AppendLine(Tr.Translate("Update Method") + ": " + AssemblyName + " " + AssemblyClass + "." + MethodName);
            return sb.ToString();
        }

        private static void AppendContent(StringBuilder sb, bool bContained, string aText)
        {
            if (bContained)
                sb.AppendLine("  " + Tr.Translate(aText));
        }

        /// <summary>
        /// Writes the settings of the update (not the meta model) as one empty element.
        /// </summary>
        public void WriteXml(AlfaXmlWriter xmlWriter)
        {
            xmlWriter.WriteStartElement(XMLTAG);
            xmlWriter.WriteEnum("Mode", Mode);
            xmlWriter.WriteEnum("CreationType", CreationType);
            xmlWriter.WriteEnum("ConfigEnv", ConfigEnv);
            xmlWriter.WriteEnum("Migration10To11Selection", Migration10To11Selection);
            xmlWriter.WriteEnum("CaseSensitive", CaseSensitive);
            xmlWriter.WriteString("Name", Name);
            xmlWriter.WriteString("Description", Description);
            xmlWriter.WriteString("AssemblyName", AssemblyName);
            xmlWriter.WriteString("AssemblyClass", AssemblyClass);
            xmlWriter.WriteString("MethodName", MethodName);
            xmlWriter.WriteStrArray("IncludeTags", includeTags);
            xmlWriter.WriteStrArray("RemoveTags", removeTags);
            xmlWriter.WriteStrArray("GuidePages", guidePages);
            xmlWriter.WriteStrArray("GuideViews", guideViews);
            xmlWriter.WriteBoolean("RemoveConfig", RemoveConfig);
            xmlWriter.WriteBoolean("RemoveAllGuidePages", RemoveAllGuidePages);
            xmlWriter.WriteBoolean("RemoveAllAssemblies", RemoveAllAssemblies);
            xmlWriter.WriteBoolean("MigrateWorkflows", MigrateWorkflows);
            xmlWriter.WriteBoolean("IncludeConfigurationNameAndVersion", IncludeConfigurationNameAndVersion);
            xmlWriter.WriteBoolean("IsPrimaryConfig", IsPrimaryConfig);
            xmlWriter.WriteBoolean("IgnoreConfigCulure", IgnoreConfigCulure);
            xmlWriter.WriteBoolean("IgnoreCaseSensitivity", IgnoreCaseSensitivity);
            xmlWriter.WriteEndElement();
        }

        /// <summary>
        /// Reads the attributes written by WriteXml from the element at the reader; missing
        /// attributes keep their defaults.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            Mode = XmlSerializableUtils.GetEnum(reader, "Mode", Mode);
            CreationType = XmlSerializableUtils.GetEnum(reader, "CreationType", CreationType);
            ConfigEnv = XmlSerializableUtils.GetEnum(reader, "ConfigEnv", ConfigEnv);
            Migration10To11Selection = XmlSerializableUtils.GetEnum(reader, "Migration10To11Selection", Migration10To11Selection);
            CaseSensitive = XmlSerializableUtils.GetEnum(reader, "CaseSensitive", CaseSensitive);
            Name = reader.GetAttribute("Name") ?? "";
            Description = reader.GetAttribute("Description") ?? "";
            AssemblyName = reader.GetAttribute("AssemblyName") ?? "";
            AssemblyClass = reader.GetAttribute("AssemblyClass") ?? "";
            MethodName = reader.GetAttribute("MethodName") ?? "";
            includeTags = reader.GetStrArray("IncludeTags") ?? new AlfaStrArray();
            removeTags = reader.GetStrArray("RemoveTags") ?? new AlfaStrArray();
            guidePages = reader.GetStrArray("GuidePages") ?? new AlfaStrArray();
            guideViews = reader.GetStrArray("GuideViews") ?? new AlfaStrArray();
            RemoveConfig = reader.GetBoolean("RemoveConfig");
            RemoveAllGuidePages = reader.GetBoolean("RemoveAllGuidePages");
            RemoveAllAssemblies = reader.GetBoolean("RemoveAllAssemblies");
            MigrateWorkflows = reader.GetBoolean("MigrateWorkflows");
            IncludeConfigurationNameAndVersion = reader.GetBoolean("IncludeConfigurationNameAndVersion", true);
            IsPrimaryConfig = reader.GetBoolean("IsPrimaryConfig");
            IgnoreConfigCulure = reader.GetBoolean("IgnoreConfigCulure");
            IgnoreCaseSensitivity = reader.GetBoolean("IgnoreCaseSensitivity");
        }
    }
}
