/*
 * Gathers the string keys used by the licensing data model in one static class. It holds class
 * names for the license, template, policy base, group, item and sub-item records, and property
 * names read and written on those records. It also holds display captions, the license file naming
 * pattern, relation property keys and translated user messages. The content converter in this
 * document finds records by these class names and reads fields such as REFSTR, IsActive,
 * LicensePolicyType, POLICYBASE, POLICYGROUP and PolicyItem through these members. Most entries
 * are constants; the rest are static fields, and every Tr.Translate text is among them.
 */
using System;

namespace AlfaCore.Licensing
{
    /// <summary>
    /// The class is marked obsolete, so references to it are flagged as obsolete use at build time,
    /// but the converter below still relies on it.
    /// </summary>
    [Obsolete]
    public static class AlfaLicenseConstants
    {
        /// <summary>
        /// Class names of the license record and its details record, followed by the login detail
        /// classes for named users, the AU variant and anonymous logins.
        /// </summary>
        public const string ALFALIC_CLASS = "ALFA_LICENSE";
        public const string ALFALIC_CLASS_DETAILS = "ALFA_LICENSE_DETAILS";
        public const string ALFA_USERLOGIN_DETAIL = "ALFA_USERLOGIN_DETAIL";
        public const string ALFA_USERLOGIN_DETAIL_AU = "ALFA_USERLOGIN_DETAIL_AU";
        public const string ALFA_ANONYMOUSLOGIN_DETAIL = "ALFA_ANONYMOUSLOGIN_DETAIL";
        /// <summary>
        /// Each template class, marked by LICTEMPLATE in its value, has a matching license policy
        /// class at the same level: policy base, group, item and sub-item.
        /// </summary>
        public const string Class_LICENSE_TEMPLATEPOLICYBASE = "ALFA_LICTEMPLATE_POLICYBASE";
        /// <summary>
        /// The converter writes and reads stored license content through the policy base, group,
        /// item and sub-item class names in that parent-to-child order: groups hang off a base,
        /// items off a group and sub-items off an item.
        /// </summary>
        public const string Class_LICENSE_POLICYBASE = "ALFA_LICENSE_POLICYBASE";
        public const string Class_LICENSE_POLICYGROUPS = "ALFA_LICENSE_POLICYGROUP";
        public const string Class_LICENSE_TEMPLATEPOLICYGROUPS = "ALFA_LICTEMPLATE_POLICYGROUP";
        public const string Class_LICENSE_POLICYITEMS = "ALFA_LICENSE_POLICYITEM";
        public const string Class_LICENSE_TEMPLATEPOLICYITEMS = "ALFA_LICTEMPLATE_POLICYITEM";
        public const string Class_LICENSE_POLICYSUBITEMS = "ALFA_LICENSE_POLICYSUBITEM";
        public const string Class_LICENSE_TEMPLATEPOLICYSUBITEMS = "ALFA_LICTEMPLATE_POLICYSUBITEM";
        public const string Class_LICENSE_TEMPLATE = "ALFA_LICENSE_TEMPLATE";
        public const string Class_LICENSE_TEMPLATE_PARAMETERS = "ALFA_LICTEMPLATE_PARAMETERS";
        public const string Class_LICENSE_FILEDETAILS = "ALFA_LICENSE_FILEDETAILS";
        public const string Class_LICENSECONSUMPTION_TRACKER = "LICENSECONSUMPTION_TRACKER";
        public const string ALFA_LCIENSE_ActualLicButton = "mnCreateActualLicense";
        /// <summary>
        /// These are upper-case property keys; several of them have a mixed-case twin further down
        /// that holds a different string.
        /// </summary>
        public const string ALFALIC_PROP_ENVID = "ENV_ID";
        public const string ALFALIC_PROP_ENVTYPE = "ENV_TYPE";
        public const string ALFALIC_PROP_SN = "SN";
        public const string ALFALIC_PROP_LICENSE = "LICENSE";
        public const string ALFALIC_PROP_LICENSESIGNATURE = "LICENSE_SIGNATURE";
        public const string ALFALIC_INSTGUID = "INSTGUID";
        public const string ALFALIC_UPLOADEDDATE = "UPLOADED_DATE";
        public const string ALFALIC_PROP_LICREF = "ALFA_LICENSE_REF";
        public const string ALFALIC_PROP_POLICYTYPE = "POLICY_TYPE";
        public const string ALFALIC_PROP_POLICYITEMNAME = "NAME_POLICYITEM";
        public const string ALFALIC_PROP_VALIDFROM = "VALID_FROM";
        public const string ALFALIC_PROP_VALIDTO = "VALID_TO";
        public const string ALFALIC_PROP_LICENSECONTENT = "LICENSE_CONTENT";
        public const string ALFALIC_PROP_CHECKSUMCOUNT = "CHECKSUM";
        public const string ALFALIC_PROP_ACTIVERULE = "ACTIVERULE";
        public const string ALFALIC_PROP_ISACTIVE = "ISACTIVE";
        /// <summary>
        /// The converter reads this column from each result row to get the reference of each group
        /// record, and it skips rows where that reference is null or empty.
        /// </summary>
        public const string ALFALIC_PROP_REFSTR = "REFSTR";
        public const string ALFALIC_PROP_LICENSE_POLICYREF = "ALFA_LICENSE_POLICY";
        public const string ALFALIC_PROP_CREATION_USER_REFSTR = "CREATION_USER_REF";
        public const string ALFALIC_PROP_CREATION_DATE = "CREATION_DATE";
        public const string AFLALIC_PROP_LASTLOGINDATE = "LASTLOGIN";
        public const string ALFALIC_PROP_LASTUSERPROFILE = "LASTUSERPROFILE";
        public const string ALFALIC_PROP_A_USER = "A_USER";
        /// <summary>
        /// LICENSEPOLICYTYPE and LicensePolicyType are different strings; the converter reads a
        /// group's type through the mixed-case LicensePolicyType, so swapping them would change
        /// which field is looked up.
        /// </summary>
        public const string ALFALIC_PROP_LICENSEPOLICYTYPE = "LICENSEPOLICYTYPE";
        public const string ALFALIC_PROP_LicensePolicyType = "LicensePolicyType";
        /// <summary>
        /// These are parent link keys: the converter finds groups by POLICYBASE, items by
        /// POLICYGROUP and sub-items by PolicyItem below.
        /// </summary>
        public const string ALFALIC_PROP_POLICYBASE = "POLICYBASE";
        public const string ALFALIC_PROP_PolicyBase = "PolicyBase";
        public const string ALFALIC_PROP_POLICYGROUP = "POLICYGROUP";
        public const string ALFALIC_PROP_PolicyGroup = "PolicyGroup";
        public const string ALFALIC_PROP_NAME = "NAME";
        public const string ALFALIC_PROP_ValidTo = "ValidTo";
        public const string ALFALIC_PROP_ValidFrom = "ValidFrom";
        public const string ALFALIC_PROP_LICENSECATEGORY = "LICENSECATEGORY";
        public const string ALFALIC_PROP_LICENSETYPE = "LICENSETYPE";
        public const string ALFALIC_PROP_Duration = "Duration";

        public const string ALFALIC_PROP_Name = "Name";
        public const string ALFALIC_PROF_Description = "Description";
        public const string ALFALIC_PROP_UserQuery = "UserQuery";
        public const string ALFALIC_PROP_UserProfileQuery = "UserProfileQuery";
        public const string ALFALIC_PROP_ConsumptionQuery = "ConsumptionQuery";
        public const string ALFALIC_PROP_EnforcementLevel = "EnforcementLevel";

        public const string ALFALIC_PROP_SERIALNUMBER = "SERIALNUMBER";
        public const string ALFALIC_PROP_UNIQUESYSTEMID = "UNIQUESYSTEMID";
        /// <summary>
        /// The converter reads this key as a boolean on each policy group to set the group's Active
        /// flag when content is built from storage.
        /// </summary>
        public const string ALFALIC_PROP_IsActive = "IsActive";
        public const string ALFALIC_PROP_MaxCount = "MaxCount";
        public const string ALFALIC_PROP_ClassNames = "ClassNames";
        public const string ALFALIC_PROP_UserProfileNames = "UserProfileNames";
        public const string ALFALIC_PROP_PolicyItem = "PolicyItem";
        public const string ALFALIC_PROP_ClassName = "ClassName";
        public const string ALFALIC_PROP_Query = "Query";
        public const string ALFALIC_PROP_Weight = "Weight";
        public const string ALFALIC_PROP_LicenseItemType = "LicenseItemType";
        public const string ALFALIC_PROP_RenewalDays = "RenewalDays";
        public const string ALFALIC_PROP_LICENSE_TEMPLATE_REF = "LICENSE_TEMPLATE_REF";
        public const string ALFALIC_PROP_FromTemplate = "FromTemplate";
        public const string ALFALIC_PROP_TemplateSourceREFSTR = "SourceREFSTR";
        public const string ALFALIC_PROP_TemplateXML = "TemplateXML";
        public const string ALFALIC_PROP_TEMPLATEXML = "TEMPLATEXML";
        public const string ALFALIC_PROP_ParameterSrcName = "SrcName";
        public const string ALFALIC_PROP_ParameterValue = "Value";
        public const string ALFALIC_PROP_ParameterAlfaValueType = "AlfaValueType";
        public const string ALFALIC_PROP_ParameterCaption = "Caption";
        public const string ALFALIC_PROP_ParameterHide = "Hide";
        public const string ALFALIC_PROP_ParameterMandatory = "Mandatory";
        public const string ALFALIC_PROP_ParameterOptions = "Options";
        public const string ALFALIC_PROP_ParameterEvaluationValue = "EvaluationValue";
        public const string ALFALIC_PROP_CreateEvaluation = "CreateEvaluation";
        /// <summary>
        /// The entry is built from a fixed first string and a Tr.Translate text, and as a static
        /// field it is evaluated once, when the class is first initialized, not on each access.
        /// </summary>
        public static AlfaStrValue ALFALIC_SERIALNUMER = new AlfaStrValue("SERIAL_NUMBER", Tr.Translate("License file serial number"));
        /// <summary>
        /// These three values start with the § symbol defined just below, which sets them apart
        /// from the plain property keys in this class.
        /// </summary>
        public const string ALFALIC_PROP_VAL_UniqueSerialNumber = "§UNIQUESERIALNUMBER";
        public const string ALFALIC_PROP_VAL_LicenseMode = "§LicenseCategory";
        public const string ALFALIC_PROF_VAL_DBID = "§DBID";
        public const string ALFALIC_PROF_VALSymbol = "§";
        public static AlfaStrValue ALFALIC_PROP_USERNAME = new AlfaStrValue("User Name", Tr.Translate("User Name"));
        public static AlfaStrValue ALFALICFILE_PROP_ORGANAME = new AlfaStrValue("Organization Name", Tr.Translate("Organization Name"));
        public static AlfaStrValue ALFALICFILE_PROP_DOWNLOADDATE = new AlfaStrValue("Last downloaded", Tr.Translate("Last downloaded"));
        public static AlfaStrValue ALFALICFILE_PROP_DOWNLOADFILENAME = new AlfaStrValue("File Name", Tr.Translate("File Name"));
        public static AlfaStrValue ALFALIC_PROP_OWNER = new AlfaStrValue("OWNER", Tr.Translate("Created From"));
        public const string ALFALIC_PROP_TechInfo = "TechInfo";
        public const string ALFALIC_PROP_Functionalities = "Functionalities";
        public const string ALFALIC_PROP_Contract = "Contract";
        public const string ALFALIC_PROP_Priority = "Priority";
        public const string ALFALIC_PROP_RespOrg = "ResponsibleOrganization";
        /// <summary>
        /// These are static strings rather than constants, so each use reads the current field
        /// value from this class at run time.
        /// </summary>
        public static string ALFALIC_PROP_CreatedBy = "CreatedBy";
        public static string ALFALIC_PROP_CreatedOn = "CreatedOn";
        public static string ALFALIC_PROP_CreatedAt = "CreatedTo";
        public static string ALFALIC_PROP_CreatedFor = "CreatedFor";
        public static string ALFALIC_PROP_SerialNumbers = "SerialNumbers";
        public static string ALFALIC_PROP_NextLicReportDate = "NextLicReportDate";
        public static string ALFALIC_PROP_LastLicReportDate = "LastLicReportDate";
        public static string ALFALIC_PROP_LICUsageFreqReportDays = "LicRefreshFrequency";
        public static string ALFALIC_PROP_LICTemplateStatus = "Status";

        public const string ALFALIC_SYS_ADMIN_PROFILE = "Admin";
        /// <summary>
        /// This is a format string: string.Format with "ABC" gives "ABC.alfalic", whose extension
        /// is the same as LICENSEINFO_FILE_EXT.
        /// </summary>
        public const string LICENSEINFO_FILENAME = "{0}.alfalic";
        public const string LICENSEINFO_FILE_EXT = ".alfalic";


        /// <summary>
        /// Each message is translated once, at class initialization; the caller fills the
        /// placeholders, for example with the class name as {0} and the license rule as {1} in the
        /// object creation messages.
        /// </summary>
        public static string ALFALIC_MSG_INVALIDLICCONTENT = Tr.Translate("Invalid license entry.");
        public static string ALFALIC_MSG_OBJECTCREATIONWARNING = Tr.Translate("Instance of class {0} created with a warning from license rule {1}.");
        public static string ALFALIC_MSG_OBJECTCREATIONWARNING_BULK = Tr.Translate("Instance of class {0} created with a warning from license rule {1}, though the current creation exceeds license count.");
        public static string ALFALIC_MSG_OBJECTCREATIONERROR = Tr.Translate("Instance of class {0} cannot be created because of validation error from license rule {1}.");
        /// <summary>
        /// The login messages take a single placeholder, {0}, for the license rule.
        /// </summary>
        public static string ALFALIC_MSG_USERLOGINWARNING = Tr.Translate("User allowed to login, with a warning from license rule {0}.");
        public static string ALFALIC_MSG_USERLOGINERROR = Tr.Translate("User cannot be login due to license rule {0} validation error.");
        public static string ALFALIC_TXT_EDITHEADER = Tr.Translate("License Upload");
        public static string ALFALIC_TXT_VIEWHEADER = Tr.Translate("View License");
        public static string ALFALIC_MSG_EMPTYFILEUPLOAD = Tr.Translate("Empty license content cannot be uploaded.");
        public static string ALFALIC_MSG_EMPTYSIGNATURELOAD = Tr.Translate("License file cannot be uploaded without signature.");
        public static string ALFALIC_MSG_EMPTYUNIQUEIDLOAD = Tr.Translate("License file cannot be uploaded without a unique database ID.");
        public static string ALFALIC_MSG_EMPTYUNIQUEIDNOMATCHLOAD = Tr.Translate("License file cannot be uploaded because the unique database ID does not match.");
        public static string ALFALIC_MSG_USERLOGINAUDITENABLE = Tr.Translate("Please enable audit on 'User Login Details' table to proceed.");
        public static string ALFALIC_MSG_MSALIASAUDITENABLE = Tr.Translate("Please enable audit on alias settings to proceed.");
        public static string ALFALIC_MSG_NONEWITEMONTEMPLATE = Tr.Translate("No new policy allowed for template based items.");
        public static string ALFALIC_MSG_EVALUATIONLICENSEEXPIRED = Tr.Translate("License evaluation period expired.");
        public static string ALFALIC_MSG_NOACTIVELICENSEAVAILABLE = Tr.Translate("No active license found.");
        public static string ALFALIC_MSG_NOACTIVEBASELINEDLICENSEAVAILABLE = Tr.Translate("Cannot perform amendment without a valid baseline license.");
        public static string ALFALIC_MSG_UPLOADFAILED = Tr.Translate("Uploading license file failed.");
        public static string ALFALIC_MSG_TAMPEREDLICENSEFILE = Tr.Translate("A possible unauthorized manipulation of the license has been detected.  Please request a new license file.");
        /// <summary>
        /// The {0} placeholder here takes the name of the class whose audit setting was changed.
        /// </summary>
        public static string ALFALIC_MSG_AUDITENABLED = Tr.Translate("License requires audit trail to be enabled for the class {0}. This setting has been changed.");



        /// <summary>
        /// These are relation property keys; FROMREF and TOREF are the only ones here without LIC
        /// in their value.
        /// </summary>
        public const string LICENSERELPROP_LICANCESTOR = "LICANCESTOR";
        public const string LICENSERELPROP_CATEGORY_DOWNLOAD = "CANDOWNLOAD";
        public const string RELATIONS_FROMREF = "FROMREF";
        public const string RELATIONS_TOREF = "TOREF";
        public const string LICENSERELPROP_CATEGORY_RENEWAL = "RENEWALREQUIRED";

    }
}
