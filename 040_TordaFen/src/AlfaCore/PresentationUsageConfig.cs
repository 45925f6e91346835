/*
 * Reads presentation-usage settings for a recommendation engine, a word-cloud report and a
 * last-visited-reports list from an XML definition that the context's view manager holds.
 * ReadConfig looks up that XML by a fixed tag and deserializes it into a second, temporary
 * PresentationUsageConfig. It then copies each section that is present onto this instance; a
 * section missing from the XML keeps its earlier value, which is null on a new instance.
 * XmlSerializer needs the public parameterless constructor, but only the other constructor sets
 * the context, and ReadConfig does nothing without a context.
 */
using System.Xml.Serialization;
using System;
using QuanoLix;

namespace AlfaCore
{
    [AlfaSourceCodeAttribute(AlfaSourceCodeTranslationScan.Skip)]
    [Serializable]
    [XmlRoot(ElementName = "PresentationUsageConfig")]
    public class PresentationUsageConfig
    {
        [XmlElement(ElementName = "RecommendationEngine")]
        public RecommendationEngine anRecommenEngineConfig { get; set; }

        [XmlElement(ElementName = "WordsCloudPresUsageReport")]
        public WordsCloudPresUsageReport anWordsCloudReportConfig { get; set; }

        [XmlElement(ElementName = "LastVisitedReports")]
        public LastVisitedReports anLastVisitedReportsConfig { get; set; }

        /// <summary>
        /// Set only through the second constructor, so an instance built by deserialization has no
        /// context.
        /// </summary>
        [XmlIgnore] 
        private IAlfaContext? oAlfaCtx;
        /// <summary>
        /// Key passed to GetXmlObjectDef; it equals the XmlRoot element name, so the stored
        /// definition deserializes straight into this class.
        /// </summary>
        [XmlIgnore]
        private string XMLTAG = "PresentationUsageConfig";

        public PresentationUsageConfig()
        {}

        public PresentationUsageConfig(IAlfaContext? anCntx)
        {
            oAlfaCtx = anCntx;
        }

        public void ReadConfig()
        {
            // With no context, every section keeps its current value and nothing is logged.
            if (oAlfaCtx == null)
            {
                return;
            }
            AlfaXmlObject? anObj = oAlfaCtx.ModelSource.ViewManager.GetXmlObjectDef(XMLTAG);
            // A missing definition is logged as an error and the sections stay as they were; no
            // exception is thrown.
            if (anObj == null)
            {
                LogHelper.WriteError(LogSubjects.General, "PresentationUsageConfig xml is not found");
                return;
            }
            // The deserialized object is temporary, and the ?. checks below cover a null result.
            PresentationUsageConfig? anUsageConfig = XmlSerializableUtils.DeserializeFromXml<PresentationUsageConfig>(anObj.XmlDef);
            // Each section is copied on its own into a new object, so XML holding only a
            // LastVisitedReports element updates just that section.
            if (anUsageConfig?.anRecommenEngineConfig != null)
                anRecommenEngineConfig = new RecommendationEngine
                {
                    MaxThreadCount = anUsageConfig.anRecommenEngineConfig.MaxThreadCount,
                    StepValue = anUsageConfig.anRecommenEngineConfig.StepValue,
                    GramDegree = anUsageConfig.anRecommenEngineConfig.GramDegree,
                    PagingRecordsCount = anUsageConfig.anRecommenEngineConfig.PagingRecordsCount,
                    MinStepsUnderSession = anUsageConfig.anRecommenEngineConfig.MinStepsUnderSession
                };
            // Colors is copied as the raw attribute string, with no parsing here.
            if (anUsageConfig?.anWordsCloudReportConfig != null)
                anWordsCloudReportConfig = new WordsCloudPresUsageReport
                {
                    Colors = anUsageConfig.anWordsCloudReportConfig.Colors,
                    MaxFontSize = anUsageConfig.anWordsCloudReportConfig.MaxFontSize,
                    FontStepValue = anUsageConfig.anWordsCloudReportConfig.FontStepValue,
                    MaxNumberofRecords = anUsageConfig.anWordsCloudReportConfig.MaxNumberofRecords,
                    ReportHeight = anUsageConfig.anWordsCloudReportConfig.ReportHeight,
                    ReportWidth = anUsageConfig.anWordsCloudReportConfig.ReportWidth
                };
            if (anUsageConfig?.anLastVisitedReportsConfig != null)
                anLastVisitedReportsConfig = new LastVisitedReports
                {
                    IgnoreClass = anUsageConfig.anLastVisitedReportsConfig.IgnoreClass,
                    MaxNumberofReports = anUsageConfig.anLastVisitedReportsConfig.MaxNumberofReports,
                    MaxNumberofObjects = anUsageConfig.anLastVisitedReportsConfig.MaxNumberofObjects,
                    MaxHistoryPeriodDays = anUsageConfig.anLastVisitedReportsConfig.MaxHistoryPeriodDays,
                };
        }
    }

    /// <summary>
    /// An attribute left out of the element leaves its int property at 0 after deserialization.
    /// </summary>
    [Serializable]
    public class RecommendationEngine
    {
        [XmlAttribute(AttributeName = "MaxThreadCount")]
        public int MaxThreadCount { get; set; }

        [XmlAttribute(AttributeName = "StepValue")]
        public int StepValue { get; set; }

        [XmlAttribute(AttributeName = "GramDegree")]
        public int GramDegree { get; set; }

        [XmlAttribute(AttributeName = "PagingRecordsCount")]
        public int PagingRecordsCount { get; set; }

        [XmlAttribute(AttributeName = "MinStepsUnderSession")]
        public int MinStepsUnderSession { get; set; }
    }

    /// <summary>
    /// Colors stays null when the attribute is absent, because the property has no initializer.
    /// </summary>
    [Serializable]
    public class WordsCloudPresUsageReport
    {
        [XmlAttribute(AttributeName = "Colors")]
        public string Colors { get; set; }

        [XmlAttribute(AttributeName = "MaxFontSize")]
        public int MaxFontSize { get; set; }

        [XmlAttribute(AttributeName = "FontStepValue")]
        public int FontStepValue { get; set; }

        [XmlAttribute(AttributeName = "MaxNumberofRecords")]
        public int MaxNumberofRecords { get; set; }

        [XmlAttribute(AttributeName = "ReportWidth")]
        public int ReportWidth { get; set; }

        [XmlAttribute(AttributeName = "ReportHeight")]
        public int ReportHeight { get; set; }
    }

    /// <summary>
    /// IgnoreClass stays null when the attribute is absent, and the int limits stay at 0.
    /// </summary>
    [Serializable]
    public class LastVisitedReports
    {
        [XmlAttribute(AttributeName = "IgnoreClass")]
        public string IgnoreClass { get; set; }

        [XmlAttribute(AttributeName = "MaxNumberofReports")]
        public int MaxNumberofReports { get; set; }

        [XmlAttribute(AttributeName = "MaxNumberofObjects")]
        public int MaxNumberofObjects { get; set; }

        [XmlAttribute(AttributeName = "MaxHistoryPeriodDays")]
        public int MaxHistoryPeriodDays { get; set; }
    }
}
