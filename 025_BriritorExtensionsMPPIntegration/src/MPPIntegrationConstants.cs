/*
 * Collects the fixed names the MPP integration shares. MPPIntegrationConstants holds class, column
 * and control names, configuration object names and match pattern codes.
 * MPPIntegrationTransConstants holds translated captions and messages. MppIntegrationCommon
 * provides helpers that resolve document references, check file extensions against the download
 * extension lists and count calendar days. Messages with a {0} placeholder are filled by
 * string.Format with one argument, as MPPServerProjectProcessor does with ProjectServerError.
 * Const values are compiled into calling code, while static readonly values, including every
 * translation, are computed once when their class is initialized.
 */
using System;
using QuanoLix;
using AlfaCore;
using System.Collections.Generic;
using Briritor.Extensions.Helpers;

namespace Briritor.Extensions.MPPIntegration
{
    /// <summary>
    /// Mixes const and static readonly members. Changing a const value requires recompiling every
    /// assembly that uses it, because the value is copied into callers at compile time.
    /// </summary>
    public static class MPPIntegrationConstants
    {
        /// <summary>
        /// Constant for Briritor Skill Request Property Type
        /// </summary>
        public const string ALFASKILLREQUEST_TYPECOLNAME = "Type";

        /// <summary>
        /// Constant for Briritor Skill Request Property Count.
        /// </summary>
        public const string ALFASKILLREQUEST_COUNTCOLNAME = "Count";

        /// <summary>
        /// Constant for Briritor Skill Request Property HeadCount.
        /// </summary>
        public const string ALFASKILLREQUEST_HEADCOUNT = "HeadCount";

        /// <summary>
        /// Constant for Briritor Instance GUID Constant
        /// </summary>
        public const string ALFACLASS_INSTGUIDCOLNAME = "INSTGUID";

        /// <summary>
        /// A literal class name, unlike the neighbouring class names that are read from AlfaClasses
        /// when the type is initialized.
        /// </summary>
        public static readonly string MPPCONN_CLASS = "MicrosoftProjectPlan_Mappings";

        public static readonly string ALFASKILL_CLASS = AlfaClasses.Skill.ToString();

        public static readonly string ALFAORGAUNIT_CLASS = AlfaClasses.OrgaUnit.ToString();

        public static readonly string ALFAORGANIZATION_CLASSCOLNAME = AlfaClasses.Organization.ToString();

        public static readonly string ALFAPERSON_CLASS = AlfaClasses.Person.ToString();

        public static readonly string ALFAPROJECT_CLASSNAME = AlfaClasses.Project.ToString();

        public static readonly string ALFASKILLREQUEST_CLASSNAME = AlfaClasses.SkillRequest.ToString();

        public static readonly string ALFAPROJECTORGAPOOL_CLASSNAME = AlfaClasses.ProjectOrgaPool.ToString();

        /// <summary>
        /// Also a literal: no AlfaClasses member supplies this class name.
        /// </summary>
        public static readonly string ALFASKILLREQASSIGNCAPACITY_CLASSNAME =
            "SkillRequestAssignedCapacity"; 

        /// <summary>
        /// Default MPP Mapping Objects
        /// </summary>
        public const string MppDefaultMappingsXml = "MPPDefaultMappings";

        /// <summary>
        /// Default MPP Configuration Objects
        /// </summary>
        public const string MppConfigXml = "MicrosoftProjectPlanConfig";

        public const string MppProjPublisher = "Publisher";

        public const string MppProjDisposition = "Disposition";

        public const string ValueNA = "NA";

        public static readonly string TableColumnStereotype = "Stereotype";

        /// <summary>
        /// The value includes the leading dot, so it matches only extensions written in the same
        /// form.
        /// </summary>
        public const string ZipfileExtension = ".zip";

        public static readonly string TableColumnParent = "Parent";

        public static readonly string TableColumnCurrency = "Currency";

        public static readonly string TableColumnRequestor = "Requestor";

        public static readonly string TableColumnMppCustomColumn = "MppCustomColumn";
        
        public static readonly string TableColumnIntegrationCon = "MPPIntegrationConnection";

        /// <summary>
        /// The Name, Description, Status and ID constants below are plain property names compared
        /// as text.
        /// </summary>
        public const string BaseClass_Definition = "Definition";
        public const string BaseClass_Name = "Name";
        public const string BaseClass_Description = "Description";

        public static readonly string MPPDefaultCalendar_24Hours = "24 Hours";
        public const string TableColumnAlfaCurrency = "AlfaCurrency";
        public const string BaseClass_Status = "Status";
        public const string BaseClass_ID = "ID";

        /// <summary>
        /// Resolves to the same string as ALFAPROJECT_CLASSNAME, since both read
        /// AlfaClasses.Project.
        /// </summary>
        public static readonly string MPPPROJECT_CLASSNAME = AlfaClasses.Project.ToString();

        public static readonly string MPPTASK_CLASSNAME = AlfaClasses.Task.ToString();

        public static readonly string SkillSearchProperties = "SkillSearchProperties";

        public static readonly string PersonSearchProperties = "PersonSearchProperties";

        public static readonly string OrgaUnitSearchProperties = "OrgaUnitSearchProperties";
        
        public static readonly string SkillSearchProperty = "SkillSearchProperty";

        public static readonly string PersonSearchProperty = "PersonSearchProperty";

        public static readonly string OrgaUnitSearchProperty = "OrgaUnitSearchProperty";

        /// <summary>
        /// Name given to the match pattern enumeration. The four integer codes that follow are 0
        /// for exact, 1 for starts with, 2 for ends with and 3 for contains.
        /// </summary>
        public static readonly string MPP_ENUM_SEARCHMATCHPATTERN = "ExtSearchMatchPattern";

        public const int ENUM_SEARCHMATCHPATTERN_EXACT = 0;

        public const int ENUM_SEARCHMATCHPATTERN_STARTSWITH = 1;

        public const int ENUM_SEARCHMATCHPATTERN_ENDSWITH = 2;

        public const int ENUM_SEARCHMATCHPATTERN_CONTAINS = 3;

        public static readonly string CtrlName_prnProjectProperties = "prnProjectProperties";

        public static readonly string CtrlName_prnTaskProperties = "prnTaskProperties";

        public static readonly string CtrlName_prnTaskWithProjectMappings = "prnTaskWithProjectMappings";

        public static readonly string MPP_MESSAGECONTROL = "htmProcessingMessage";

        public const string MPP_SUBPROJECTTYPEVALUE = "5";

        public const int SUPPORTED_MPPVERSION = 14;

        public const int WorkHoursMinutes = 60;
    }

    /// <summary>
    /// All of these are static readonly, so Translate runs for every field together, no later than
    /// the first access to any of them, and the results are reused afterwards.
    /// </summary>
    public static class MPPIntegrationTransConstants
    {
        public static readonly string TableColumnname = ExtensionsTr.Translate("Briritor Property Name");

        public static readonly string TableColumnCaption = ExtensionsTr.Translate("Briritor Property Caption");

        public static readonly string TableMpppropertyname = ExtensionsTr.Translate("MPP Property Name");

        public static readonly string TableColumnstereotype = ExtensionsTr.Translate("Stereotype Name");

        public static readonly string TableColumnlevelid = ExtensionsTr.Translate("MPP Outline Level");

        public static readonly string btn_CREATE = ExtensionsTr.Translate("Create");

        public static readonly string NoMatch =
            ExtensionsTr.Translate("No matching property type available");

        /// <summary>
        /// The {0} placeholder takes the names of the missing sub-projects.
        /// </summary>
        public static readonly string SubprojectNotAvailable = ExtensionsTr.Translate(
            "The sub-projects {0} are missing. Retry by including the subordinate projects or removing the tasks targeting the sub-projects.");

        /// <summary>
        /// The {0} placeholder takes the rejected extensions, such as the comma-separated string
        /// returned by IsFileExtensionWhitelisted.
        /// </summary>
        public static readonly string FileExtensionsNotWhiteListed =
            ExtensionsTr.Translate(
                "{0} file extensions need to be present in the whitelist if the whitelist is enabled and must not be present in the blacklist if the whitelist is not enabled in the FileExtensionLists xml object.");
        
        public static readonly string ProjectFileError =
                ExtensionsTr.Translate(
                    "Error on reading {0}");

        /// <summary>
        /// The {0} placeholder receives the Project Server project id, as ReadMppFileToAlfaInstance
        /// formats it.
        /// </summary>
        public static readonly string ProjectServerError = ExtensionsTr.Translate(
            "Failed to read the MS Project file from the following database: {0}");

        public static readonly string ProjectFileInvalid = ExtensionsTr.Translate(
            "The MS Project Plan file you have selected does not correspond to the mapping information in the current Briritor project. Please select a valid MS Project Plan file for synchronization.");

        public static readonly string ProjectNoFilesSelected =
            ExtensionsTr.Translate(
                "No project file selected for synchronization.");

        public static readonly string ProjectAliasNotMatching =
            ExtensionsTr.Translate(
                "Project alias on the file {0} not matching with current alias.");

        /// <summary>
        /// The {0} placeholder names the duplicated project or skill request.
        /// </summary>
        public static readonly string MppProjectHasDuplicateAlfaRefIDs =
            ExtensionsTr.Translate("Briritor Project/SkillRequest '{0}' duplicated.");

        /// <summary>
        /// The {0} placeholder names the item whose structure changed.
        /// </summary>
        public static readonly string MppProjectStructureChanged = ExtensionsTr.Translate("A structural change has been detected for '{0}'. Structural changes are not permitted when synchronizing projects in Briritor with an MS Project file.");

        public static readonly string TableColNameStatus = ExtensionsTr.Translate("Status");

        public static readonly string ValidateStatusSelection = ExtensionsTr.Translate("Please select status for {0} stereotypes.");

        public static readonly string ValidateStereotypeSelection = ExtensionsTr.Translate("Selected methodology is not aligned with {0} stereotype.");

        public static readonly string ProjectInstanceCreationFailed = ExtensionsTr.Translate("Failed to create a reference to the project.");

        public static readonly string ProjectObjectCreationFailed = ExtensionsTr.Translate("Failed to get the object of the class Project.");

        public static readonly string DuplicateTemplateFile = ExtensionsTr.Translate("An MS Project Plan template file already exists with the same name. Please select a different file to proceed.");
        
        /// <summary>
        /// Built from two literals joined at compile time, so Translate receives the whole sentence
        /// as one string.
        /// </summary>
        public static readonly string EditResourceMatchOptions = ExtensionsTr.Translate("The XML element ResourceMatchOptions in the XML object MicrosoftProjectConfig has been changed and is inconsistent with the existing selection. You can ignore this and continue editing " +
                                                                                "or cancel the edit and proceed by creating a new MS Project methodology based on a copy of the existing MS project methodology.");

    }

    /// <summary>
    /// Stateless helpers: each call builds its own AlfaDocMan or reads the extension lists again.
    /// </summary>
    public static class MppIntegrationCommon
    {
        /// <summary>
        /// Returns null when the reference string parses to a null or empty AlfaReference.
        /// Otherwise the document manager looks up the node for it.
        /// </summary>
        public static DocNodeInfo GetDocNodeInfo(AlfaModelSource oAlfaModelSource, string sAlfaFileRef)
        {
            var oDocMan = new AlfaDocMan(oAlfaModelSource);
            var oAlfaRef = new AlfaReference(sAlfaFileRef);
            if (AlfaReference.IsNullOrEmpty(oAlfaRef))
            {
                return null;
            }
            return oDocMan.GetNodeInfoFromRef(oAlfaRef);
        }

        /// <summary>
        /// Returns the comma-separated file extensions that are not allowed, or an empty string if all are allowed.
        /// </summary>
        public static string IsFileExtensionWhitelisted(AlfaModelSource oAlfaModelSource, List<string> lstFileExtensions)
        {
            var lstInvalidExtensions = new List<string>();
            var oFileExtensionLists = DownloadManager.GetFileExtensionList(oAlfaModelSource);
            // A null list yields an empty string, the same result as a list whose extensions are
            // all allowed.
            lstFileExtensions?.ForEach(
                item =>
                {
                    if (!oFileExtensionLists.IsExtensionAllowed(item))
                    {
                        lstInvalidExtensions.Add(item);
                    }
                });
            // Rejected extensions are joined in input order with ", ". For example, if "exe" and
            // "zip" are rejected in that order, the result is "exe, zip".
            return lstInvalidExtensions?.Count > 0 ? string.Join(", ", lstInvalidExtensions) : string.Empty;
        }

        /// <summary>
        /// Counts calendar days inclusively from whole elapsed days. A start at 08:00 and a finish
        /// at 17:00 two days later span 2 days 9 hours, so Days is 2 and the result is 3. Only full
        /// 24-hour spans count, so 08:00 to 07:00 the next day gives 1, not 2. A finish a few hours
        /// before the start also gives 1, because Days truncates toward zero.
        /// </summary>
        public static int GetNumberofDays(DateTime anStart, DateTime anFinish)
        {
            return (int)((anFinish.Subtract(anStart)).Days + 1);
        }

    }
}
