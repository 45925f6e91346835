/*
 * Defines the shape of the licence JSON: general customer data, a licence type, and two sets of
 * on/off flags for workspaces and designers. Every JSON key is pinned with JsonPropertyName, so
 * renaming a C# property does not change the file format. Enums are read and written as their
 * names rather than as numbers. Nested objects start non-null, so a licence missing a section
 * reads as all flags false.
 */
using System.Text.Json.Serialization;
using FenlaNex.Licensing.General;

namespace FenlaNex.Licensing.V_11_7
{
    /// <summary>
    /// Root object that LicenseManager deserializes and that the placeholder licence is built from.
    /// </summary>
    public class AlfaLic
    {
        [JsonPropertyName("GeneralInfo")]
        public AlfaLicGeneralInfo GeneralInfo { get; set; } = new AlfaLicGeneralInfo();

        /// <summary>
        /// Defaults to None when the key is absent; an unknown name makes deserialization throw.
        /// </summary>
        [JsonPropertyName("LicenseType")]
        [JsonConverter(typeof(JsonStringEnumConverter))]
        public LicenseType LicenseType { get; set; } = LicenseType.None;

        [JsonPropertyName("Workspaces")]
        public AlfaWorkspaces Workspaces { get; set; } = new AlfaWorkspaces();

        [JsonPropertyName("Designers")]
        public AlfaDesigner Designers { get; set; } = new AlfaDesigner();
    }

    public class AlfaWorkspaces
    {
        [JsonPropertyName("Fastlane")] public bool Fastlane { get; set; } = false;
        /// <summary>
        /// The property name and the JSON key differ here: this flag is stored under "Accelerator"
        /// in the file.
        /// </summary>
        [JsonPropertyName("Accelerator")] public bool Enterprise { get; set; } = false;

        [JsonPropertyName("EnterpriseArchitecture")]
        public bool EnterpriseArchitecture { get; set; } = false;

        [JsonPropertyName("TargetArchitecture")]
        public bool TargetArchitecture { get; set; } = false;

        [JsonPropertyName("StrategicPortfolio")]
        public bool StrategicPortfolio { get; set; } = false;

        [JsonPropertyName("LeanPortfolio")] public bool LeanPortfolio { get; set; } = false;

        [JsonPropertyName("ContractManagement")]
        public bool ContractManagement { get; set; } = false;

        [JsonPropertyName("RiskManagement")] public bool RiskManagement { get; set; } = false;
    }

    public class AlfaDesigner
    {
        [JsonPropertyName("Class")] public bool Class { get; set; } = false;

        [JsonPropertyName("Report")] public bool Report { get; set; } = false;

        [JsonPropertyName("Presentation")] public bool Presentation { get; set; } = false;
        [JsonPropertyName("Icon")] public bool Icon { get; set; } = false;
        [JsonPropertyName("Publication")] public bool Publication { get; set; } = false;
        [JsonPropertyName("Workflow")] public bool Workflow { get; set; } = false;
        [JsonPropertyName("Survey")] public bool Survey { get; set; } = false;
        [JsonPropertyName("Diagram")] public bool Diagram { get; set; } = false;

        [JsonPropertyName("BusinessFunction")]
        public bool BusinessFunction { get; set; } = false;

        [JsonPropertyName("Adif")] public bool Adif { get; set; } = false;

        [JsonPropertyName("Administrator")] public bool Administrator { get; set; } = false;

        [JsonPropertyName("Utilities")] public bool Utilities { get; set; } = false;

        [JsonPropertyName("Reusable")] public bool Reusable { get; set; } = false;

        [JsonPropertyName("DataWorkbench")] public bool DataWorkbench { get; set; } = false;
    }

    /// <summary>
    /// Customer and validity data; the string members stay null when their keys are missing, and
    /// nothing here parses or checks them.
    /// </summary>
    public class AlfaLicGeneralInfo
    {
        [JsonPropertyName("CustomerName")] public string CustomerName { get; set; }

        /// <summary>
        /// Unlike LicenseType, this has no explicit default, so a missing key leaves the enum's
        /// zero value.
        /// </summary>
        [JsonPropertyName("EnvType")]
        [JsonConverter(typeof(JsonStringEnumConverter))]
        public EnvironmentType EnvType { get; set; }

        [JsonPropertyName("InstType")]
        [JsonConverter(typeof(JsonStringEnumConverter))]
        public InstanceType InstType { get; set; }

        [JsonPropertyName("LicensedVersion")] public string LicensedVersion { get; set; }
        /// <summary>
        /// Kept as text; the placeholder licence writes it as yyyy-MM-dd.
        /// </summary>
        [JsonPropertyName("ValidUntil")] public string ValidUntil { get; set; }
        [JsonPropertyName("IsPartner")] public bool IsPartner { get; set; }
    }
}
