/*
 * Defines string constants shared across the integration code: editor, assistant and filter-editor
 * keys, the name of the configuration root, an assembly name with two fully qualified handler type
 * names in it, and a file name. ConfigName matches the XmlRoot name of GAIConfig in Common.cs.
 */
namespace Briritor.Extensions.APIIntegration
{
    public class APIIntegrationConstants
    {
        public const string APIIntegration_Filter_Editor = "APIIntegration_Filter_Editor";
        public const string APIIntegrationExport_Filter_Editor = "APIIntegrationExport_Filter_Editor";
        public const string ConfigName = "GenericAPIIntegrationConfig";
        public const string GAI_DBConnection = "GAI_DBConnection";
        /// <summary>
        /// GAIAssemblyClass and GAIExportAssemblyClass below begin with this assembly name followed
        /// by a dot, so the three values must be changed together.
        /// </summary>
        public const string GAIAssemblyName = "Briritor.Extensions.APIIntegration";
        public const string GAIAssemblyClass = "Briritor.Extensions.APIIntegration.GAI_ADIF_ImportHandler";
        public const string GAIExportAssemblyClass = "Briritor.Extensions.APIIntegration.GAI_ADIF_ExportHandler";
        public const string APIIntegration_Assistant = "APIIntegration_Assistant";
        public const string GAI_Filter_Editor = "GAI_Filter_Editor";

        public const string RPXmlFileName = "ResponseProcess";
    }
}
