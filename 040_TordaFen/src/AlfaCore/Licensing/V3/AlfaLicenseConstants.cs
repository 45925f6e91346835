/*
 * Holds the shared names used by licensing: model class names, property and column keys,
 * placeholder tokens, a custom button name, the license file name pattern, relation property
 * names, and user-facing captions and messages. The const entries are compiled into each caller.
 * The static fields are set when the type is first initialized, and that is when their
 * Tr.Translate calls run. LicenseCommon builds SQL from several of these values, such as table
 * names, column names, column aliases and the admin profile name. Renaming one of those changes
 * the generated statements, so it has to match the database schema.
 */
using QuanoLix;

namespace AlfaCore.Licensing.V3
{
    /// <summary>
    /// Has no methods and no state beyond the values assigned at initialization, so every member is
    /// read-only in practice through its const or initializer value.
    /// </summary>
    public static class AlfaLicenseConstants
    {
        /// <summary>
        /// Model class names. LicenseCommon also uses some of them directly as database table
        /// names, for example the file details and consumption tracker names in
        /// GetLicenseUsageDetails.
        /// </summary>
        public const string ALFALIC_CLASS = "ALFA_LICENSE";
        public const string ALFALIC_CLASS_DETAILS = "ALFA_LICENSE_DETAILS";
        public const string ALFA_USERLOGIN_DETAIL = "ALFA_USERLOGIN_DETAIL";
        /// <summary>
        /// Concatenated at compile time into the base detail class name plus an _AU suffix, so
        /// changing ALFA_USERLOGIN_DETAIL renames both classes.
        /// </summary>
        public const string ALFA_USERLOGIN_DETAIL_AU = ALFA_USERLOGIN_DETAIL + "_AU";
        public const string ALFA_ANONYMOUSLOGIN_DETAIL = "ALFA_ANONYMOUSLOGIN_DETAIL";
        /// <summary>
        /// Each policy level (base, group, item, sub item) has a LICENSE class and a matching
        /// LICTEMPLATE class, and the two names differ only in that segment.
        /// </summary>
        public const string Class_LICENSE_TEMPLATEPOLICYBASE = "ALFA_LICTEMPLATE_POLICYBASE";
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
        
        //Custom Buttons
        public const string ALFA_LCIENSE_ActualLicButton = "mnCreateActualLicense";

        // Alfa specific product system properties.
        public const string ALFALIC_PROP_ENVID = "ENV_ID";
        /// <summary>
        /// ENV_ID and ENV_TYPE are among the columns GetLicProps always selects, together with
        /// NAME, the serial number Datum and UPLOADED_DATE.
        /// </summary>
        public const string ALFALIC_PROP_ENVTYPE = "ENV_TYPE";
        public const string ALFALIC_PROP_SN = "SN";
        /// <summary>
        /// LICENSE and LICENSE_SIGNATURE are the two optional columns GetLicProps appends, in that
        /// order, when its bIncludeAlfaLic and bIncludeProdLic flags are set.
        /// </summary>
        public const string ALFALIC_PROP_LICENSE = "LICENSE";
        public const string ALFALIC_PROP_LICENSESIGNATURE = "LICENSE_SIGNATURE";
        /// <summary>
        /// GetLicProps puts INSTGUID first in its list, and only when bIncludeGuid is true.
        /// </summary>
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
        public const string ALFALIC_PROP_REFSTR = "REFSTR";
        public const string ALFALIC_PROP_LICENSE_POLICYREF = "ALFA_LICENSE_POLICY";
        /// <summary>
        /// CREATION_USER_REF is the column GetLicenseDownloadInfo joins to the user table for
        /// admins and compares with the current user's reference for everyone else.
        /// </summary>
        public const string ALFALIC_PROP_CREATION_USER_REFSTR = "CREATION_USER_REF";
        public const string ALFALIC_PROP_CREATION_DATE = "CREATION_DATE";

        public const string AFLALIC_PROP_LASTLOGINDATE = "LASTLOGIN";
        public const string ALFALIC_PROP_LASTUSERPROFILE = "LASTUSERPROFILE";

        public const string ALFALIC_PROP_A_USER = "A_USER";

        public const string ALFALIC_PROP_LICENSEPOLICYTYPE = "LICENSEPOLICYTYPE";
        /// <summary>
        /// The upper-case and mixed-case spellings of the same key are separate values, so they
        /// cannot stand in for each other wherever keys are compared exactly.
        /// </summary>
        public const string ALFALIC_PROP_LicensePolicyType = "LicensePolicyType";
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
        /// The three token values start with the § marker held in ALFALIC_PROF_VALSymbol, so a test
        /// for that symbol alone matches any of them.
        /// </summary>
        public const string ALFALIC_PROP_VAL_UniqueSerialNumber = "§UNIQUESERIALNUMBER";
        public const string ALFALIC_PROP_VAL_LicenseMode = "§LicenseCategory";
        public const string ALFALIC_PROF_VAL_DBID = "§DBID";
        public const string ALFALIC_PROF_VALSymbol = "§";
        

        public const string ALFALIC_PROP_TechInfo = "TechInfo";

        public const string ALFALIC_PROP_Functionalities = "Functionalities";
        /// <summary>
        /// Upper-cased, Contract serves both as the joined table name and as the column on
        /// ALFA_LICENSE_POLICYBASE in the contract-based GetLicenseInfo. The three constants after
        /// it are mixed-case keys, like the other mixed-case entries above.
        /// </summary>
        public const string ALFALIC_PROP_Contract = "Contract";    
        public const string ALFALIC_PROP_Priority = "Priority";    
        public const string ALFALIC_PROP_RespOrg = "ResponsibleOrganization";    

        /// <summary>
        /// Each AlfaStrValue pairs a raw Datum with a translated caption. LicenseCommon uses the
        /// Datum as a column name (SERIAL_NUMBER) or as a quoted column alias in
        /// GetLicenseDownloadInfo, so these Datum texts, spaces included, are part of the SQL.
        /// </summary>
        public static AlfaStrValue ALFALIC_SERIALNUMER = new AlfaStrValue("SERIAL_NUMBER", Tr.Translate("License file serial number"));
        public static AlfaStrValue ALFALIC_PROP_USERNAME = new AlfaStrValue("User Name", Tr.Translate("User Name"));
        public static AlfaStrValue ALFALICFILE_PROP_ORGANAME = new AlfaStrValue("Organization Name", Tr.Translate("Organization Name"));
        public static AlfaStrValue ALFALICFILE_PROP_DOWNLOADDATE = new AlfaStrValue("Last downloaded", Tr.Translate("Last downloaded"));
        public static AlfaStrValue ALFALICFILE_PROP_DOWNLOADFILENAME = new AlfaStrValue("File Name", Tr.Translate("File Name"));
        /// <summary>
        /// Here the Datum and the caption differ, so code that shows the caption and code that
        /// stores the Datum see different text.
        /// </summary>
        public static AlfaStrValue ALFALIC_PROP_OWNER = new AlfaStrValue("OWNER", Tr.Translate("Created From"));

        /// <summary>
        /// These are plain static fields rather than const, so callers read them at run time
        /// instead of having the value compiled in.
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

        /// <summary>
        /// CheckAdminLogin compares this name with the current profile name, ignoring case. A match
        /// widens the license queries to all organizations and all downloaded files.
        /// </summary>
        public const string ALFALIC_SYS_ADMIN_PROFILE = "Admin";

        #region Error
        /// <summary>
        /// Each message is translated once, when the type is initialized. The object creation
        /// messages take the class name as {0} and the license rule as {1}, while the login
        /// messages take the rule as {0}.
        /// </summary>
        public static string ALFALIC_MSG_INVALIDLICCONTENT = Tr.Translate("Invalid license entry.");
        public static string ALFALIC_MSG_OBJECTCREATIONWARNING = Tr.Translate("Instance of class {0} created with a warning from license rule {1}.");
        public static string ALFALIC_MSG_OBJECTCREATIONWARNING_BULK = Tr.Translate("Instance of class {0} created with a warning from license rule {1}, though the current creation exceeds license count.");
        public static string ALFALIC_MSG_OBJECTCREATIONERROR = Tr.Translate("Instance of class {0} cannot be created because of validation error from license rule {1}.");
        public static string ALFALIC_MSG_USERLOGINWARNING = Tr.Translate("User allowed to login, with a warning from license rule {0}.");
        public static string ALFALIC_MSG_USERLOGINERROR = Tr.Translate("User cannot be login due to license rule {0} validation error.");
        public static string ALFALIC_TXT_EDITHEADER = Tr.Translate("License Upload");
        public static string ALFALIC_TXT_VIEWHEADER = Tr.Translate("View License");
        /// <summary>
        /// The upload messages cover the empty content, missing signature, missing database ID and
        /// mismatched database ID cases, one message for each.
        /// </summary>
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
        /// <summary>
        /// The two spaces after the first sentence are part of the translation key passed to
        /// Tr.Translate.
        /// </summary>
        public static string ALFALIC_MSG_TAMPEREDLICENSEFILE = Tr.Translate("A possible unauthorized manipulation of the license has been detected.  Please request a new license file.");

        /// <summary>
        /// {0} receives the name of the class whose audit setting was changed.
        /// </summary>
        public static string ALFALIC_MSG_AUDITENABLED = Tr.Translate("License requires audit trail to be enabled for the class {0}. This setting has been changed.");
        #endregion

        /// <summary>
        /// {0} receives the license name. GetLicenseContent builds the same pattern from its own
        /// literal, so the extension text is written in three places.
        /// </summary>
        public const string LICENSEINFO_FILENAME = "{0}.alfalic";
        public const string LICENSEINFO_FILE_EXT = ".alfalic";
        
        // Constants related to Relation class
        public const string LICENSERELPROP_LICANCESTOR = "LICANCESTOR";
        public const string LICENSERELPROP_CATEGORY_DOWNLOAD = "CANDOWNLOAD";
        /// <summary>
        /// FROMREF and TOREF are plain column names. The LICENSERELPROP entries around them are
        /// separate relation property keys.
        /// </summary>
        public const string RELATIONS_FROMREF = "FROMREF";
        public const string RELATIONS_TOREF = "TOREF";
        public const string LICENSERELPROP_CATEGORY_RENEWAL = "RENEWALREQUIRED";
    }
}
