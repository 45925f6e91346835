/*
 * Defines the numeric error codes the application reports, and pairs each with a user-facing
 * message through a Description attribute. Codes fall into numeric ranges by area, such as
 * database, sign-in, query language, model source, system, web session, REST endpoints, licensing
 * and UI, so the size of a code shows which area raised it. Messages that contain {0} or {1} are
 * composite format templates, and the code raising the error supplies the arguments. The enum
 * holds no logic, and its message text can only be read back through reflection over the
 * attribute.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
namespace QuanoLix
{
    /// <summary>
    /// Error codes with a uint underlying type, so every member must lie between 0 and 4294967295
    /// and none can be negative. The largest value here, 120000106, is also below int.MaxValue
    /// (2147483647), so casting any member to int keeps its number. The Serializable mark lets
    /// runtime serialization carry these values. Changing an existing member's number changes what
    /// any stored or transmitted code maps to. Renaming a member changes what ToString and
    /// Enum.Parse see. Declaration order does not matter for the values, because every member has
    /// an explicit number.
    /// </summary>
    [Serializable]
    public enum AlfaError : uint
    {
        /// <summary>
        /// Zero is the enum's default, so an unassigned AlfaError field, a fresh array element or
        /// default(AlfaError) all read as NO_ERROR rather than as any failure code. A test for
        /// success can therefore compare against NO_ERROR or against 0.
        /// </summary>
        [Description("")] NO_ERROR = 0,
        /// <summary>
        /// This is the only code between 1 and 899. The REST group starts at 900, so a raw value of
        /// 1 always maps to this member.
        /// </summary>
        [Description("")] UNKNOWN_ERROR = 1,

        // database errors
        [Description("The database is locked by another Briritor application or process because critical operations are being performed. Your administrator may have to restart the IIS web server.")] DB_LOCKED = 10000001,
        /// <summary>
        /// The database group numbers its members consecutively from 10000001 through 10000022.
        /// Whatever comes next in this group has to stay below 10001000, where the sign-in group
        /// starts.
        /// </summary>
        [Description("")] DB_MMINFO_ERROR = 10000002,
        /// <summary>
        /// This text is repeated word for word by Alfa_10000003 further down, which has a different
        /// number (120000072). A caller picks the member, and the number sent out follows that
        /// choice.
        /// </summary>
        [Description("Connection to the database has been forcibly closed.")] DB_CONNECTION_CLOSED = 10000003,
        /// <summary>
        /// This template needs two arguments: {0} is the expected version and {1} is the version
        /// found in the database. Formatting it with only one argument makes string.Format throw a
        /// FormatException, because index 1 has nothing to fill it.
        /// </summary>
        [Description("The database is incompatible with the current version of the system. The expected version is {0}. The version of the database is {1}.")] DB_INVALID_ADB_VERSION = 10000004,
        /// <summary>
        /// The text gives the precondition for operations that report this code: the database has
        /// to be switched to admin mode before they run.
        /// </summary>
        [Description("The database must be set to admin mode to execute this operation.")] DB_LOCK_INVALID_USAGEMODE = 10000005,
        [Description("The database user does not have the required rights to access Briritor database.")] DB_ACCESS_DENIED = 10000006,
        /// <summary>
        /// The user sees this message when report execution is refused for lack of permission. The
        /// next member is the companion code for the ADIF execution case.
        /// </summary>
        [Description("You do not have the access permissions required to execute the configured report. Please contact your system administrator for more information.")] DB_USER_REPORTEXECUTION_DENIED = 10000007,
        [Description("")] DB_USER_ADIFEXECUTION_DENIED = 10000008,
        /// <summary>
        /// This is a general code for failures raised while SQL runs. The more specific SQL checks
        /// at 10000013 to 10000019 have their own numbers.
        /// </summary>
        [Description("The database error occurred during the SQL code execution.")] DB_SQL_EXECUTION_ERROR = 10000009,
        [Description("")] DB_INVALID_CASESENSITIVITY = 10000010,
        /// <summary>
        /// Because the string is verbatim and runs over two source lines, the line break (and the
        /// space just before it) become part of the message. {0} is filled with the database name.
        /// The collation named in the text is reproduced literally.
        /// </summary>
        [Description(@"Your server alias targets a case-sensitive database. Case-sensitive databases are no longer supported. 
Delete the {0} database on your SQL server and create a new database with case-insensitive collation (SQL_Latin1_General_CP1_CI_AS). Restore the new database.")] ALFA_RESTORE_CS_DB = 10000011,
        /// <summary>
        /// Inside a verbatim string a doubled quote gives one literal quote. Formatting with
        /// "Sales" therefore produces: Delete the "Sales" database on your SQL server. Like the
        /// member above, the text spans two lines and keeps the line break.
        /// </summary>
        [Description(@"Your server alias targets a case-sensitive database. Case-sensitive databases are no longer supported. 
To continue, back up your database to an ADBZ file. Delete the ""{0}"" database on your SQL server and create a new database with case-insensitive collation (SQL_Latin1_General_CP1_CI_AS). Restore the new database and update the meta-model.")] ALFA_UPDATE_CS_DB = 10000012,
        /// <summary>
        /// This code and ALFA_ONLY_SELECT_ALLOWED (10000015) carry nearly the same restriction. The
        /// first mentions native SQL, so callers choose between them by context, not by text.
        /// </summary>
        [Description("Only SELECT statements in native SQL are allowed.")] ALFA_ONLY_SELECT_SUPPORTED = 10000013,
        /// <summary>
        /// {0} receives the offending query definition. The template adds no quotes around it, so
        /// any quoting has to come with the argument.
        /// </summary>
        [Description("Invalid query definition {0}.")] ALFA_INVALID_QUERY_DEFINITION = 10000014,
        [Description("Only SELECT statements are allowed.")] ALFA_ONLY_SELECT_ALLOWED = 10000015,
        /// <summary>
        /// This code starts the run 10000016 to 10000019, which reports why a query cannot be used
        /// for the computation named in the text. {0} adds detail after the quoted name.
        /// </summary>
        [Description("The query is not valid for 'Flex' computation {0}.")] IND_SCAN_QUERY_NOT_VALID_FOR_FLEX_COMPUTATION = 10000016,
        [Description("The value returned is not numeric.")] IND_SCAN_QUERY_VALUE_NOT_NUMERIC = 10000017,
        /// <summary>
        /// This message describes the shape rule for these queries: the result must have exactly
        /// one column and, per the previous member, be numeric.
        /// </summary>
        [Description("Only one column should be returned.")] IND_SCAN_QUERY_MORE_THAN_ONE_COL = 10000018,
        [Description("Complex queries not supported.")] IND_SCAN_QUERY_COMPLEX_QUERY = 10000019,
        /// <summary>
        /// The \n\r escapes put a line feed and then a carriage return between the two sentences.
        /// Renderers that treat either character as a break will show the text on two lines.
        /// </summary>
        [Description("Database connection refused.\n\rPlease contact your administrator.")] DB_CONREFUSED = 10000020,
        /// <summary>
        /// This code sits next to DB_LOCKED (10000001) but is a separate number. Handlers that key
        /// on the numeric value treat the two as different conditions.
        /// </summary>
        [Description("Database connection locked by another Briritor application or process.")] DB_LOCKED_INTERMITTENTLY = 10000021,
        /// <summary>
        /// {0} is the deployed version. The text states the rule being checked: the database
        /// version must not be greater than the deployed version.
        /// </summary>
        [Description("The deployed Briritor version {0}, is incompatible with the provided database version. The database version must be equal or less then the deployed Briritor version.")] DB_INVALID_ADB_VERSION_WITH_FILE_VERSION = 10000022,

        // user authentication/authorization errors - the generate messages are intended for the end user
        [Description("The user name/password you entered is not valid.")] USER_LOGIN_FAILED = 10001000,
        /// <summary>
        /// The sign-in group runs from 10001000 through 10001020. It shares the 1000xxxx prefix
        /// with the database group, but its numbers begin above 10000022, so the two groups do not
        /// overlap.
        /// </summary>
        [Description("Access to the page with the current user profile is denied.")] USER_PROFILE_ACCESS_DENIED = 10001001,
        [Description("The user has no user profiles assigned.")] USER_NO_PROFILES_ASSIGNED = 10001002,
        [Description("The user does not have access to the Briritor Diagram Designer.")] USER_NO_ACCESS_DIAGRAM_DESIGNER = 10001003,
        /// <summary>
        /// Three codes, 10001004 to 10001006, cover federated sign-in. They cover a missing claims
        /// principal, a missing user name and a configuration problem.
        /// </summary>
        [Description("Federated Authentication: Claims principal not defined.")] USER_SSO_FA_PRINCIPAL_NOTDEFINED = 10001004,
        [Description("Federated Authentication: User name not defined.")] USER_SSO_FA_NAME_NOTDEFINED = 10001005,
        [Description("Federated Authentication: Incorrect configuration detected. Please contact your system administrator.")] USER_SSO_FA_MISSCONFIGURATON_DETECTED = 10001006,
        [Description("Access to the page with the current business function is denied.")] USER_BFUN_ACCESS_DENIED = 10001007,
        [Description("The user does not have this mandate assigned.")] USER_MANDATE_ACCESS_DENIED = 10001008,
        [Description("The user has no mandates assigned.")] USER_NO_MANDATES_DEFINED = 10001009,
        /// <summary>
        /// This code is used when a user has reached the maximum number of failed sign-ins.
        /// USER_LOGIN_FAILED (10001000) covers a single wrong name or password.
        /// </summary>
        [Description("The maximum number of permitted failed logins has been reached.")] USER_LOGIN_BLOCKED = 10001010,
        [Description("Login for anonymous user has been denied.")] USER_ANONYMOUS_ACCESS_DENIED = 10001011,
        [Description("User login detail instance not found")] USER_LOGINDETAIL_NOTFOUND = 10001012,
        /// <summary>
        /// This message tells the user that an activation link has gone to their email, so the text
        /// has to stay accurate to that process.
        /// </summary>
        [Description("A link to activate your account has been sent to your email. Please activate your account.")] USER_NOT_ACTIVATED = 10001013,
        [Description("Authentication failed because of technical problems. Contact your administrator for more information.")] USER_LOGIN_FAILED_TECHERROR = 10001014,
        [Description("You are not authorized to open this view.")] USER_OR_PROFILE_NOT_AUTHORIZED = 10001015,
        [Description("You have no access permissions to Briritor")] USER_ACCESS_DENIED = 10001016,
        [Description("A username is required for login")] USER_LOGIN_USERNAME_REQUIRED = 10001017,
        /// <summary>
        /// Like USER_SSO_FA_MISSCONFIGURATON_DETECTED, this message sends the user to an
        /// administrator and does not explain the cause. The member name is used as it stands.
        /// </summary>
        [Description("Configuration path not set correctly. Please contact your system administrator.")] USER_ALIASPATH_MISSCONFIGURATON_DETECTED = 10001018,
        [Description("You must define a user name.")] USER_LOGIN_USERNAME_NOTDEFINED = 10001019,
        /// <summary>
        /// This is the last sign-in code, at 10001020. The next free number in this group is
        /// 10001021.
        /// </summary>
        [Description("Current profile does not have a home navigation view defined. Please contact your system administrator.")] USER_NO_PROFILES_TOLOAD_HOMEPAGE = 10001020,

        // ALFA Query Language errors
        [Description("No version information found.")] AQL_NO_VERSION_INFORMATION = 20000001,
        /// <summary>
        /// The query-language group is numbered consecutively from 20000001 through 20000021 and
        /// does not share a range with any other group.
        /// </summary>
        [Description("Invalid version information.")] AQL_INVALID_VERSIONS_INFO = 20000002,
        [Description("Invalid locale information.")] AQL_INVALID_LOCALE_INFORMATION = 20000003,
        [Description("Unexpected end of file.")] AQL_UNEXPECTED_EOF = 20000004,
        [Description("No FIND statement found.")] AQL_NO_FIND_STATEMENT = 20000005,
        [Description("Token is not an identifier.")] AQL_TOKEN_IS_NOT_AN_IDENTIFIER = 20000006,
        [Description("Token is not a parameter.")] AQL_TOKEN_IS_NOT_A_PARAMETER = 20000007,
        [Description("No FIND statement found.")] AQL_TOKEN_IS_NOT_A_REFERENCE = 20000008,
        [Description("No FIND statement found.")] AQL_TOKEN_IS_NULL_OR_EMPTY = 20000009,
        [Description("No FIND statement found.")] AQL_ABSENT_NEXT_TOKEN = 20000010,
        [Description("No FIND statement found.")] AQL_ITEM_IS_NULL_OR_EMPTY = 20000011,
        [Description("No FIND statement found.")] AQL_INVALID_TOKEN = 20000012,
        [Description("No FIND statement found.")] AQL_FALSE_TYPE_OF_TOKEN = 20000013,
        [Description("No FIND statement found.")] AQL_VALUE_TYPE_MISMATCH = 20000014,
        /// <summary>
        /// This text is also used by E_PARSERUNEXPECTEDENDOFSTMT (120000058). The two codes can be
        /// told apart only by their numbers.
        /// </summary>
        [Description("Unexpected end of statement.")] AQL_UNEXPECTED_EOS = 20000015,
        /// <summary>
        /// Compare E_PARSERINVALIDALIAS (120000030), which reports the same situation with
        /// different text and a different number.
        /// </summary>
        [Description("Alias is already defined.")] AQL_ALIAS_ALREADY_DEFINED = 20000016,
        [Description("Operator Expected.")] AQL_OPERATOR_EXPECTED = 20000017,
        [Description("The format is not correct.")] AQL_WRONG_FORMAT = 20000018,
        [Description("Invalid statement.")] AQL_INVALID_STATEMENT = 20000019,
        [Description("Invalid property.")] AQL_INVALID_PROPERTY = 20000020,
        /// <summary>
        /// This is the last query-language code, 20000021.
        /// </summary>
        [Description("Ambiguous property.")] AQL_AMBIGUOUS_PROPERTY = 20000021,

        // model source errors
        [Description("The model source was not opened.")] MS_NOT_OPENED = 30000001,
        /// <summary>
        /// The model-source group jumps from 30000002 to 30000010. Values 30000003 to 30000009
        /// belong to no member, so casting one of them yields an unnamed value.
        /// </summary>
        [Description("The meta-model has been changed.")] MS_INVALID_MM_VERSION = 30000002,
        /// <summary>
        /// {0} receives the class name. Because the template adds no quotes, "Class Foo not found"
        /// is what a bare name produces.
        /// </summary>
        [Description("Class {0} not found")] MS_CLASS_NOT_FOUND = 30000010,
        [Description("")] MS_INSTANCE_NOT_FOUND = 30000011,
        [Description("")] MS_INSTANCE_VALUE_NULL = 30000012,
        /// <summary>
        /// {0} is the class whose instance could not be created. The member name is used as
        /// spelled.
        /// </summary>
        [Description("Cannot create instance of class {0}")] MS_INSATNCE_NOT_CREATED = 30000013,
        /// <summary>
        /// This member carries the MM_ prefix but its value, 30000014, falls in the model-source
        /// range. The meta-model range starts at 70000001. {0} is set inside single quotes.
        /// </summary>
        [Description("Invalid Property Group '{0}'")] MM_INVALID_PROPERTY_GROUP = 30000014,

        // general errors: system level
        [Description("")] SYS_FILE_NOT_FOUND = 60000001,
        [Description("")] SYS_PATH_NOT_FOUND = 60000002,
        [Description("Test web server for Briritor Expand not defined in alias.")] SYS_TESTWEBAPP_NOTDEFINED = 60000003,
        [Description("You are not able to access this service as you do not have a valid license in your web.config file. Please discuss with your system administrator.")] SYS_EXPANDLICENSE_NOTDEFINED = 60000004,
        /// <summary>
        /// The @ prefix here only turns off escape processing. The text contains no backslashes or
        /// line breaks, so it reads the same as an ordinary literal.
        /// </summary>
        [Description(@"The Web Application cannot be run with a remote alias. Please specify a server alias in the alias definition in the web.config file.")] SYS_REMOTEALIAS_NOTALLOWED = 61000010,
        [Description("Application Server Alias not defined")] SYS_SERVERALIAS_NOTDEFINED = 61000011,
        [Description("Application Server Alias not found")] SYS_SERVERALIAS_NOTFOUND = 61000012,
        [Description("")] SYS_ELEVATION_REQUIRED = 61000013,
        [Description(@"Update meta-model is not supported in the administrator console.")] SYS_REMOTEALIAS_NOTALLOWED_UPDATEMM = 61000014,
        /// <summary>
        /// This verbatim text spans two source lines, so the message holds a line break before the
        /// second sentence.
        /// </summary>
        [Description(@"Administrator rights are required.
Please run the application as administrator.")] SYS_TYPE_NOTFOUND = 61000015,
        /// <summary>
        /// This member is declared after 61000015 but has the value 61000001. Enum.GetValues orders
        /// members by value, so it comes before SYS_REMOTEALIAS_NOTALLOWED in that list.
        /// </summary>
        [Description("You have entered an invalid email address.")] SYS_INVALID_EMAIL = 61000001,

        // general errors: application level
        [Description("")] VIEW_NOT_EXISTS = 62000001,
        /// <summary>
        /// {0} is the business function's name. COMMAND_DIRECTOR_FUNCTION_NOT_EXISTS (120000071)
        /// uses the same template under another number.
        /// </summary>
        [Description("The business function {0} does not exist.")] BUSINESSFUNCTION_NOT_EXISTS = 62000002,

        // expresseview errors
        [Description("")] EXPRESSVIEW_NOT_EXISTS = 63000001,
        /// <summary>
        /// The members from 63000001 through 63000005 are consecutive and each holds a Description
        /// attribute.
        /// </summary>
        [Description("")] EXPRESSVIEW_BASE_OBJECT_NOT_EXISTS = 63000002,
        [Description("")] EXPRESSVIEW_VIEW_NOT_EXISTS = 63000003,
        [Description("")] EXPRESSVIEW_UNKNOWN_REPORT_TYPE = 63000004,
        [Description("")] EXPRESSVIEW_BASE_OBJECT_CLASS_NOT_EXISTS = 63000005,

        // metamodel related errors
        [Description("")] MM_ERROR = 70000001,
        /// <summary>
        /// This message tells the user to update the meta-model. MM_CHECK_VIOLATION, next, reports
        /// a failure during that update.
        /// </summary>
        [Description("The meta-model is incompatible with the current version of the system. Please update meta-model.")] MM_INVALID_RELEASEVERSION = 70000002,
        /// <summary>
        /// This verbatim text runs over four source lines, so the message has three line breaks and
        /// displays as four lines.
        /// </summary>
        [Description(@"Your database comprises meta model violations.
The meta-model has not been updated.
Errors have occurred during the update.
Please check the log file for details.")] MM_CHECK_VIOLATION = 70000003,
        [Description("")] MM_SQLSTANDARDS_VIOLATION = 70000004,
        /// <summary>
        /// There are two placeholders: {0} is the rejected value and {1} is the attribute name. A
        /// call has to pass them in that order, for example ("Red", "Color") to get: The value
        /// 'Red' specified for the 'Color' attribute is not valid.
        /// </summary>
        [Description("The value '{0}' specified for the '{1}' attribute is not valid. Please select a tag name from the list.")] MM_TAGNOTVALID = 70000005,

        // workflow related errors
        [Description("")] WF_XXX = 80000001,
        /// <summary>
        /// The workflow group uses 80000001, 80000003, 80000004 and 80000007. Values 80000002,
        /// 80000005 and 80000006 belong to no member.
        /// </summary>
        [Description("The start workflow step has not been defined.")] WF_START_STEP_NOT_DEFINED = 80000003,
        [Description("The start workflow step has not been found.")] WF_START_STEP_NOT_FOUND = 80000004,
        [Description("Invalid type of the start workflow step")] WF_INVALID_START_STEP_TYPE = 80000007,

        // web user errors
        [Description("Runtime folder does not exist")] WEB_RUNTIME_FOLDER_NOT_FOUND = 90000000,
        [Description("The access to the server is denied. Please try later.")] WEB_APP_ACCESS_DENIED = 90000001,
        [Description("The access to the page is denied. Please try later.")] WEB_PAGE_ACCESS_DENIED = 90000002,
        [Description("")] WEB_APP_SECURITY_TOKEN_VALIDATION_FAILURE = 90000003,
        /// <summary>
        /// WEB_SESSION_EXPIRED_NOTFOUND (90000016) and Alfa_90000010 (120000011) carry this exact
        /// text, so users see the same message whichever of the three codes is raised.
        /// </summary>
        [Description("Your session has expired. This may be due to a session time-out or change to your password or access permissions. Try to log in again.")] WEB_SESSION_EXPIRED = 90000010,
        [Description("")] WEB_PROFILE_ACCESS_DENIED = 90000011,
        [Description("")] WEB_MALFORMED_REQUEST_XML = 90000012,
        [Description("")] WEB_KILL_SESSION = 90000013,
        [Description("")] WEB_REQUEST_EXECUTION_ABORTED = 90000014,
        [Description("")] WEB_WEB_EXPAND_SESSION_LIMIT = 90000015,
        [Description("Your session has expired. This may be due to a session time-out or change to your password or access permissions. Try to log in again.")] WEB_SESSION_EXPIRED_NOTFOUND = 90000016,
        /// <summary>
        /// Unlike the two other session-expired messages, this text tells the user to return to the
        /// login page rather than just to log in again.
        /// </summary>
        [Description("Your session has expired. Please go back to the login page again to re-login to Briritor.")] WEB_SESSION_EXPIRED_SHOWAPPLINKPATH = 90000017,

        // design errors
        [Description("Invalid property value")] DESIGN_PROPGRID_INVALID_VALUE = 99000011,
        [Description("Invalid back reference property.")] DESIGN_PROPGRID_INVALID_BACK_REFERENCE = 99000012,
        [Description("'BASE' parameter is not supported in the range queries.")] DESIGN_PROPGRID_BASE_PARAMETER_NOT_SUPPORTED = 99000013,

        // license errors
        [Description("License validity period has not been defined.")] ALFALICENSE_UNDEFINED = 100000000,
        [Description("License validity period has not yet started.")] ALFALICENSE_TOO_EARLY_DATE = 100000001,
        [Description("License validity period has expired")] ALFALICENSE_EXPIRED = 100000002,
        /// <summary>
        /// MaxLicenseInstancesReachedError (120000083) repeats this text under another number.
        /// </summary>
        [Description("The maximum number of concurrent users has been reached.")] ALFALICENSE_USERLIMITREACHED = 100000004,
        [Description("You are not authorized to access this page.")] ALFALICENSE_USERNOTAUTHORIZED = 100000005,
        [Description("The user name/password you entered is not valid or you are not authorized to access Expand.")] ALFALICENSE_USERNOTAUTHORIZEDEXPANDWIN = 100000006,
        [Description("Could not find a valid license to use this software.")] ALFALICENSE_VALIDLICFILENOTFOUND = 100000007,
        /// <summary>
        /// The last two codes of the group differ only in whether the application or the single
        /// operation is stopped, as their texts state.
        /// </summary>
        [Description("No valid License found. Execution of this application is stopped.")] ALFALICENSE_VALIDLICFILENOTFOUNDAPPSTOP = 100000008,
        [Description("No valid License found. Execution of this operation is stopped.")] ALFALICENSE_VALIDLICFILENOTFOUNDOPPSTOP = 100000009,

        // API errors
        [Description("REST API access not enabled")] REST_REST_API_NOT_ENABLED = 110000000,
        [Description("ADIF schemes that require files are not supported.")] REST_ADIFSCHEMEWITHFILES_NOTSUPPORTED = 110000104,

        /// <summary>
        /// This code sits at 120000000, directly before the run that begins at 120000001 with
        /// E_PARSERUNEXPECTEDEOF.
        /// </summary>
        [Description("Code quality assertion failed")] CODE_QUALITY_ASSERTION_FAILED = 120000000,

        // agile api errors
        [Description("")] REST_ERROR_UNDEFINED = 900,      // Undefined REST Architecture Error 
        [Description("System error")] REST_ERROR_SYSTEM = 901,      // System Error
        [Description("REST Server not ready")] REST_ERROR_SERVER_NOTREADY = 902,      // Server not Ready
        /// <summary>
        /// The member name speaks of an expired session, while the message and the trailing comment
        /// ask for a session. The value 903 is what identifies it.
        /// </summary>
        [Description("Session required")] REST_ERROR_SESSION_EXPIRED = 903,      // Invalid Session
        [Description("Login required")] REST_ERROR_LOGIN_REQUIRED = 904,      // Login Required
        [Description("Invalid database connection")] REST_ERROR_INVALID_DB_CONNECTION = 905,      // Invalid DataBase Server Information
        [Description("The parameter 'method' is not defined")] REST_ERROR_METOD_UNDEFINED = 906,      // Method Is Undefined
        [Description("Method is not supported")] REST_ERROR_UNKNOWN_METOD = 907,      // Unknow Method
        /// <summary>
        /// The message speaks of a wrong parameter count, matching the trailing comment. A single
        /// bad parameter value has its own code, 909.
        /// </summary>
        [Description("Wrong number of parameters")] REST_ERROR_PARAM_UNDEFINED = 908,      // Invalid Parameters Number
        [Description("Invalid parameter")] REST_ERROR_INVALID_PARAM = 909,      // Invalid Parameter
        [Description("Invalid SQL")] REST_ERROR_SQL_ERROR = 910,      // SQL Execution Error
        [Description("End of file")] REST_ERROR_END_OF_FILE = 911,      // End Of File
        [Description("Invalid JSON expression")] REST_ERROR_JSON_ERROR = 912,      // Invalid JSON Expression
        [Description("Invalid object type")] REST_ERROR_INVALID_OBJTYPE = 913,      // Invalid Object Instance
        [Description("Invalid object attribute")] REST_ERROR_INVALID_OBJATTR = 914,      // Invalid Object Attribute
        [Description("Unique attribute must be defined")] REST_ERROR_UNIQUE_ATTR_UNDEFINED = 915,      // Unique Access key is not defined for the object
        /// <summary>
        /// The short message and the longer trailing comment describe the same condition: instances
        /// of a class without a table cannot be saved.
        /// </summary>
        [Description("Class has no table")] REST_ERROR_TEMP_CLASS = 916,      // Cannot save instances of temporary classes
        [Description("Invalid relation")] REST_ERROR_INVALID_RELATION = 917,      // Relation doesn't exist
        /// <summary>
        /// This code is raised when temporary IDs are not unique within a request, as the message
        /// states.
        /// </summary>
        [Description("The temporary ID must be unique.")] REST_ERROR_TEMP_ID_ERROR = 918,      // Temp IDs Error
        [Description("Cannot find instance")] REST_ERROR_INSTANCE_NOT_FOUND = 919,      // Input Instance not Found
        [Description("Invalid access")] REST_ERROR_INVALID_ACCESS = 920,      // Invalid Acess
        [Description("Model source initialization error")] REST_ERROR_MS_INIT_ERROR = 921,      // Invalid ModelSource Initialization
        [Description("The user does not have permission to call the method.")] REST_ERROR_METHOD_FORBIDDEN = 922,      // Invalid User for the execution of the method
        [Description("Result is empty")] REST_ERROR_EMPTY_RESULT = 923,      // Function returns no results
        [Description("Invalid property value")] REST_ERROR_INVALID_PROPERTY_VALUE = 924,      // Invalid property value
        [Description("An attempt to fetch a non-existent report was made.")] REST_ERROR_REPORT_NOT_FOUND = 925,      // Report not found
        [Description("An attempt to fetch a non-applicable report was made.")] REST_ERROR_REPORT_NOT_ALLOWED = 926,      // Report not applicable for the specified object
        /// <summary>
        /// This code covers writes that the class settings refuse via REST.
        /// REST_ERROR_WRITE_VIA_REST_API_NOT_ENABLED (962) reports a similar refusal with different
        /// text.
        /// </summary>
        [Description("Write permission via REST API is not allowed based on the class settings.")] REST_ERROR_INSTANCE_CREATE_NOT_ALLOWED = 927,      // Create instance is not allowed via REST
        [Description("")] REST_ERROR_INSTANCE_ACCESS_DENIED = 928,      // Instance access denied
        [Description("The Support Data Translation attribute is set to False for the selected culture.")] REST_ERROR_INVALID_DATA_TRANSLATION = 929,      // Data Translation for non Base cultures not allowed
        [Description("Invalid property name")] REST_ERROR_INVALID_PROPERTY_NAME = 930,      // Invalid property name
        [Description("Invalid culture for object report")] REST_ERROR_INVALID_CULTURE_OBJECT_REPORT = 931,      // Object report does not support Other Cultures than Base. Check report (& category) definition
        [Description("Mandate mismatch")] REST_ERROR_USER_MANDATE_MISMATCH = 932,      // User name password does not match the mandate assigned to the context
        /// <summary>
        /// Each REST endpoint in this stretch, from 933 to 968, gets its own access-denied code, so
        /// a caller can report which endpoint refused the request.
        /// </summary>
        [Description("No access to Meta-Model REST API endpoint.")] REST_ERROR_MM_ACCESS_DENIED = 933,      // Access denied for MetaModel
        [Description("No access to ObjectsByRefs REST API endpoint.")] REST_ERROR_OBJECTS_REFERENCE_ACCESS_DENIED = 934,      // Access denied for ObjectsByRef
        [Description("No access to ObjectsByReport REST API endpoint.")] REST_ERROR_OBJECTS_REPORT_ACCESS_DENIED = 935,      // Access denied for ObjectsByReport
        [Description("No access to UpdateObjects REST API endpoint.")] REST_ERROR_UPDATE_ACCESS_DENIED = 936,      // Access denied for UpdateByRef
        [Description("No access to DeleteObjects REST API endpoint.")] REST_ERROR_DELETE_ACCESS_DENIED = 937,      // Access denied for DeleteByRef
        [Description("No access to CreateObjects REST API endpoint.")] REST_ERROR_CREATE_ACCESS_DENIED = 938,      // Access denied for CreateByRef
        [Description("Invalid offset")] REST_ERROR_OFFSET_NOT_VALID = 939,      // not valid offset
        [Description("Invalid API Culture")] REST_ERROR_INVALID_API_CULTURE = 940,      // API Culture is not enabled
        [Description("Invalid data format")] REST_ERROR_INVALID_DATA_FORMAT = 941,      // Invalid data format
        [Description("REST API access not enabled")] REST_ERROR_REST_API_NOT_ENABLED = 942,      // Rest API not enabled
        [Description("Class settings with no permissions to read via REST API")] REST_ERROR_READ_VIA_REST_API_NOT_ENABLED = 943,      // Read not enabled
        [Description("Class settings with no permissions to import data from master via REST API")] REST_ERROR_READ_IMPORT_MASTER_VIA_REST_API = 944,      // Import not enabled
        [Description("Class not supported")] REST_ERROR_INVALID_CLASS = 945,      // Class not supported
        [Description("No access to ObjectsByFilter REST API endpoint.")] REST_ERROR_OBJECTS_BYFILTER_ACCESS_DENIED = 946,      // Access denied for ObjectsByFilter
        /// <summary>
        /// This code and the next two, 947 to 949, cover anonymization: the user being excluded,
        /// the person class not being set up for it, and no access to the endpoint.
        /// </summary>
        [Description("User is excluded from anonymization.")] REST_ERROR_USER_EXCLUDED_FROM_ANONYMIZATION = 947,      // User is excluded from anonimization.
        [Description("Person class is not configured to anonymize data")] REST_ERROR_ANONYMIZE_USERS_NOTENABLED = 948,      // Anonymization not enabled
        [Description("No access to AnonymizeUser REST API endpoint.")] REST_ERROR_ANONYMIZE_ACCESS_DENIED = 949,      // Access denied for AnonymizeUser
        [Description("No access to ADIFAPIInvocation REST API endpoint.")] REST_ERROR_ADIF_API_ACCESS_DENIED = 950,      // Access denied for ADIFAPIInvocation
        [Description("No access to WorkflowAPIInvocation REST API endpoint.")] REST_ERROR_WORKFLOWAPI_ACCESS_DENIED = 951,      // Access denied for WorkflowAPIInvocation
        [Description("No access to MonitoringAPI REST API endpoint.")] REST_ERROR_MONITORINGAPI_ACCESS_DENIED = 952,      // Access denied for MonitoringAPI
        [Description("No access to Internal API")] REST_ERROR_INTERAPI_ACCESS_DENIED = 953,      // Access denied for Internal API
        [Description("No access to LicenseManagement REST API endpoint.")] REST_ERROR_LCSAPI_ACCESS_DENIED = 954,      // Access denied to License Management REST API
        [Description("Path is not valid")] REST_ERROR_INVALID_PATH = 955,      // Path is not valid
        [Description("User does not have permission to edit the instance")] REST_ERROR_INSTANCE_EDIT_NOT_ALLOWED = 956,      // Edit instance is not allowed via REST
        [Description("No access to PasswordAPI REST API endpoint.")] REST_ERROR_PASSWORDAPI_ACCESS_DENIED = 957,      // Access is denied to PasswordAPI
        [Description("Invalid property name to sort by")] REST_ERROR_INVALID_SORTORDER_PROPERTY_NAME = 958,      // Invalid property name to sort by
        [Description("No access to Batch Utilities REST API endpoint.")] REST_ERROR_BATCH_UTILITIES_API_ACCESS_DENINED = 959,      // Invalid batch utilities API Access
        [Description("Invalid culture.")] REST_ERROR_INVALID_CULTURE = 960,      // Invalid culture
        [Description("No access to Update Meta-Model REST API endpoint.")] REST_ERROR_UPDATE_MM_API_ACCESS_DENIED = 961,      // Access denied for UpdateMetaModel API
        [Description("Class settings with no permissions to write via REST API")] REST_ERROR_WRITE_VIA_REST_API_NOT_ENABLED = 962,      // Write not enabled via REST API
        /// <summary>
        /// The message tells callers that these ADIF endpoints have to be called asynchronously and
        /// that a synchronous call is refused with this code.
        /// </summary>
        [Description("Calls to the REST endpoints for the execution of ADIF schemes must be run asynchronously. Please change your call accordingly.")] REST_ERROR_ADIF_SYNC_CALL = 963,      // call to the REST endpoints for the execution of ADIF schemes must be run asynchronously
        /// <summary>
        /// According to its trailing comment, this code means the cached data needed for serial
        /// calls to the completion endpoint was not found.
        /// </summary>
        [Description("ADIF Session not found")] REST_ERROR_ADIF_SESSION_NOTFOUND = 964,      // Cannot find cach data that is required for serial calls to the CompleteADIF endpoint
        [Description("No access to Server Variables Editor REST API endpoint.")] REST_ERROR_VAR_ACCESS_DENIED = 965,
        [Description("No access to IDOCUpload REST API endpoint.")] REST_ERROR_IDOCUPLOAD_API_ACCESS_DENIED = 966,
        [Description("No access to IDOCDownload REST API endpoint.")] REST_ERROR_IDOCDOWNLOAD_API_ACCESS_DENIED = 967,
        [Description("No access to IDOCFileList REST API endpoint.")] REST_ERROR_IDOCFILELIST_API_ACCESS_DENIED = 968,

        /// <summary>
        /// After 968 the numbering jumps to 996, so 969 to 995 belong to no member.
        /// </summary>
        [Description("The user profile is not defined.")] REST_ERROR_PROFILE_NOT_DEFINED = 996,      // No profile defined
        [Description("The user profile has not been found.")] REST_ERROR_PROFILE_NOT_FOUND = 997,      // Profile sent does not exist
        [Description("Current user profile does not have the access permissions to use Briritor REST API.")] REST_ERROR_PROFILE_API_ACCESS_DENIED = 998,      // Access denied for current profile
        [Description("You do not have the access permissions to use Briritor REST API.")] REST_ERROR_ACCESS_DENIED = 999,      // Access denied, contact admin
        /// <summary>
        /// The value 1000 is distinct from CONTENTREPOSITORY_PASTE_TYPE_ERROR (1000000) and from
        /// USER_LOGIN_FAILED (10001000), despite the similar-looking digits.
        /// </summary>
        [Description("NoAccess users do not have access permissions to use Briritor REST API.")] REST_ERROR_NOACCESS_USER_DENIED = 1000, // No Access user tried to get an access token
        [Description("Authentication error")] REST_ERROR_USER_AUTH_ERROR = 1001, // Authentication error
        [Description("")] REST_ERROR_USER_NOT_FOUND = 1002, // Authentication error, user not found
        [Description("NoAccess user do not have license permissions to use Briritor REST API.")] REST_ERROR_NOACCESS_USER_LICENSE_DENIED = 1003,
        [Description("Offline execution disabled for the report.")] REST_ERROR_OFFLINE_EXECUTION_DISABLED = 1004,
        [Description("No access to View Snapshot REST API endpoint.")] REST_ERROR_VIEWSNAPSHOT_ACCESS_DENIED = 1005,
        [Description("Class settings not found.")] REST_ERROR_CLASSSETTINGS_NOTFOUND = 1006,
        [Description("The user name or password is not correct.")] REST_ERROR_UNAUTHORIZED = 1007,
        /// <summary>
        /// This is the only REST code that reports an expired access token. REST_ERROR_UNAUTHORIZED
        /// (1007) covers bad credentials.
        /// </summary>
        [Description("The access token has expired.")] REST_ERROR_TOKEN_EXPIRED = 1008,
        [Description("Extended attribute group is mandatory.")] REST_ERROR_GROUP_REQUIRED = 1009,

        //solution errors
        [Description("Undefined column for Y-object.")] SOL_ERROR_YOBJECT_NOTFOUND = 2000,
        [Description("Undefined column for X-object.")] SOL_ERROR_XOBJECT_NOTFOUND = 2001,
        /// <summary>
        /// {0} is set inside single quotes, so the argument should be the bare list of object
        /// names.
        /// </summary>
        [Description("Specified Objects '{0}' are not valid.")] SOL_ADIF_OBJECTS_NOTVALID = 2002,
        [Description("Specified Rule List Objects '{0}' are not valid.")] SOL_ADIF_RULE_LIST_OBJECTS_NOTVALID = 2003,
        [Description("Undefined column for Series-object.")] SOL_ERROR_SERIESOBJECT_NOTFOUND = 2004,

        //core errors
        [Description("New passwords do not match.")] ALFA_CORE_PWD_DONOTMATCH = 3000,
        [Description("Old password is not valid.")] ALFA_CORE_OLD_PWD_DONOTMATCH = 3001,
        [Description("New password is not valid.")] ALFA_CORE_PWD_NOTVALID = 3002,
        /// <summary>
        /// Action_InvalidSelection_Class (120000075) carries the same template with {0} for the
        /// selectable class names.
        /// </summary>
        [Description("No changes were applied because the selection is not valid. Please select objects of the selectable classes '{0}'.")] ALFA_CORE_SELECTORSELECTIONNOTVALID = 3003,
        [Description("You have selected a document folder to upload. A document folder cannot be uploaded to an object. Please select a document to upload.")] ALFA_CORE_IDOC_SELECTORSELECTIONNOTVALID = 3004,
        /// <summary>
        /// {0} is the Reference Data key. The next member is the same check for rule groups, and
        /// 12000 to 12002 cover the data-action variants.
        /// </summary>
        [Description("The Reference Data key '{0}' configured in the amm file for Data Quality Rules is not valid.")] ALFA_CORE_REFERENCEDATA_DQR_INVALIDKEY = 3005,
        [Description("The Reference Data key '{0}' configured in the amm file for Data Quality Rule Groups is not valid.")] ALFA_CORE_REFERENCEDATA_DQRG_INVALIDKEY = 3006,

        //ADIF errors
        [Description("Sender email not valid")] ADIF_SENDEREMAILNOTVALID = 4000,
        [Description("The specified severity '{0}' is invalid.")] ADIF_INVALIDSEVERITY = 4001,
        [Description("Error while reading violated data quality rules.")] ADIF_ERROR_DATAQUALITYFINDINGS_READ = 4002,
        [Description("Errors found during the execution of the 'NotifyDataQualityRuleViolations' job.")] ADIF_ERRORS_NOTIFYDATAQUALITY = 4003,
        [Description("The web server value is not defined in the alias.")] ADIF_WEBSERVER_EMPTY = 4004,
        /// <summary>
        /// {0} is the name of the empty mail template and is shown inside single quotes.
        /// </summary>
        [Description("The mail template '{0}' is empty.")] ADIF_MAILTEMPLATE_EMPTY = 4005,
        [Description("Invalid object reference.")] ADIF_ERROR_INVALID_OBJECT_REFERENCE = 4006,
        [Description("Invalid object references.")] ADIF_ERROR_INVALID_OBJECT_REFERENCES = 4007,
        [Description("Invalid evaluation type.")] ADIF_ERROR_INVALID_EVALUATION_TYPE = 4008,
        [Description("Invalid indicator type.")] ADIF_ERROR_INVALID_INDICATOR_TYPE = 4009,
        /// <summary>
        /// This code and 4011 report the same computation-rule query limits that
        /// IND_SCAN_QUERY_MORE_THAN_ONE_COL and IND_SCAN_QUERY_COMPLEX_QUERY report under the
        /// database range.
        /// </summary>
        [Description("Computation rule query returns more than one column.")] ADIF_ERROR_COMPUTATIONRULE_COLS = 4010,
        [Description("Complex queries not supported.")] ADIF_ERROR_COMPUTATIONRULE_COMPLEXQUERIES = 4011,

        // administrator console
        [Description("The Read Instances Cursor Chunk Size parameter contains illegal characters.")] ADMIN_INVALID_CURSORREADSIZE = 6000,
        /// <summary>
        /// {0} is the lowest permitted chunk size, for example 100 gives: must not be less than
        /// 100.
        /// </summary>
        [Description("The Read Instances Cursor Chunk Size parameter must not be less than {0}.")] ADMIN_MIN_CURSORREADSIZE = 6001,

        /// <summary>
        /// The indicator-widget codes start at 7001, and 7000 belongs to no member. The run 7001 to
        /// 7019 has no gaps and mixes several prefixes.
        /// </summary>
        [Description("Indicator type {0} has not a suitable associated visualization type.")] INDICATORWIDGETVIEW_CANNOT_VISUALIZE_INDICATOR = 7001,
        [Description("Widget definition '{0}' has not been found.")] INDICATORWIDGETVIEW_CANNOT_FIND_WIDGET_DEFINITION = 7002,
        /// <summary>
        /// OBJECTVIEW_ONLY_CARD_WIDGETS_IMPLEMENTED (7010) has the identical template, with {0} as
        /// the widget name in quotes.
        /// </summary>
        [Description("Widget '{0}' if not of type 'Card'.")] INDICATORWIDGETVIEW_ONLY_CARD_WIDGETS_IMPLEMENTED = 7003,
        [Description("Widget name was not provided.")] INDICATORWIDGETVIEW_WIDGET_NAME_NOT_PROVIDED = 7004,
        [Description("Indicator view entry definition was not provided.")] INDICATORWIDGETVIEW_INDICATORENTYDEF_NAME_NOT_PROVIDED = 7005,
        [Description("Incorrect view entry definition provided.")] INDICATORWIDGETVIEW_INCORRECT_VIEWENTRY = 7006,
        [Description("Class name was not provided.")] INDICATORWIDGETVIEW_CLASSNAME_NOT_PROVIDED = 7007,
        [Description("Class instance for {0} cannot be found.")] INDICATORWIDGETVIEW_INSTANCE_NOT_FOUND = 7008,
        [Description("Property value of type {0} cannot be visualized.")] INDICATORWIDGETVIEW_CANNOT_VISUALIZE_VALUE_TYPE = 7009,
        [Description("Widget '{0}' if not of type 'Card'.")] OBJECTVIEW_ONLY_CARD_WIDGETS_IMPLEMENTED = 7010,
        /// <summary>
        /// Three codes, 7011, 7013 and 7014, report exceeding the widget schema's capacity for
        /// colors, font sizes and font weights respectively.
        /// </summary>
        [Description("Number of used colors exceeds widget schema capacity.")] INDICATORWIDGETVIEW_TOO_MANY_COLORS = 7011,
        [Description("Cannot apply mapping type {0}.")] INDICATORWIDGETVIEW_CANNOT_APPLY_MAPPING = 7012,
        [Description("Number of used font sizes exceeds widget schema capacity.")] INDICATORWIDGETVIEW_TOO_MANY_FONTS = 7013,
        [Description("Number of used font weights exceeds widget schema capacity.")] INDICATORWIDGETVIEW_TOO_MANY_FONT_WEIGHTS = 7014,
        /// <summary>
        /// This code lives in the widget range. GlobalIndicatorHostClassNotFound (120000051)
        /// reports the host object not being found with longer text.
        /// </summary>
        [Description("Global Indicators feature is not correctly configured.")] EVALUATIONMANAGER_GLOBAL_INDICATORS_HOST_NOT_FOUND = 7015,
        [Description("Cannot visualize indicator due to a configuration error.")] INDICATORWIDGETVIEW_CONFIGURATION_ERROR = 7016,
        [Description("Evaluation type {0} is not accessible.")] EVALUATIONWIDGETVIEW_CANNOT_ACCESS_EVALUATION_TYPE = 7017,
        [Description("Cannot visualize evaluation due to a configuration error.")] EVALUATIONWIDGETVIEW_CONFIGURATION_ERROR = 7018,
        /// <summary>
        /// {0} is the rejected default value, shown inside single quotes.
        /// </summary>
        [Description("'{0}' is not a valid default value.")] INDICATORTYPE_DEFAULTVALUE_NOTVALID = 7019,

        // ui wizard
        [Description("First click the cell in the matrix where you want to put the architecture element. Then click the Add Existing Architecture Element button.")] UI_AFFECTED_ARCH_APPROPIATE_ROW = 8000,
        [Description("No reports found to override")] UI_NOREPORTSTOOVERRIDE = 8001,
        [Description("Select a cell in the row to add an asset to the architectural scope of the project.")] UI_AFFECTED_ARCH_APPROPIATE_COLUMN = 8002,
        [Description("Name cannot be empty.")] UI_EMPTY_NAME = 8003,
        [Description("An item with the same name already exists.")] UI_ITEM_SAME_NAME_EXISTS = 8004,
        [Description("No items to include in the system content repository.")] UI_NOSYSTEMCONTENTREPOSITORYITEMS = 8005,
        /// <summary>
        /// NoPagesSelected (120000043) carries the same text under a different number.
        /// </summary>
        [Description("You cannot hide all content pages. The content area must include at least one content page.")] UI_CAMINPAGENUM = 8006,
        [Description("'X Value Column' and 'Y Value Column' are mandatory fields.")] UI_DWB_PORFOLIO_MANDATORYFIELDS = 8007,
        [Description(@"The format of the following fields is incorrect:")] UI_FIELD_INCORRECT_FORMAT = 8008,
        [Description(@"Review the fields and then click the OK button.")] UI_REVIEW_EDITOR_FIELD_CONTENT = 8009,
        /// <summary>
        /// These members use mixed-case names, and Enum.ToString and Enum.Parse work with them
        /// exactly as declared, UI_Group_Delete included.
        /// </summary>
        [Description("Selected style group is referenced in a theme.")] UI_Group_Delete = 8010,
        [Description("Provide valid style group type.")] UI_Group_Type = 8011,
        [Description("There is no theme defined.")] No_UI_Theme = 8012,
        /// <summary>
        /// The codes 8013 to 8018 cover role assignment: deletion, person or organizational-unit
        /// selection, and having more than one of either.
        /// </summary>
        [Description("Role selection not valid: Deletion not allowed.")] UI_ROLE_SELECTION_DELETION_NOT_ALLOWED = 8013,
        [Description("Person selection not allowed.")] UI_ROLE_PERSON_SELECTION_NOT_ALLOWED = 8014,
        [Description("Orga Unit selection not allowed.")] UI_ROLE_ORGAUNIT_SELECTION_NOT_ALLOWED = 8015,
        [Description("Selection not allowed.")] UI_ROLE_SELECTION_NOT_ALLOWED = 8016,
        [Description("Person plurality not allowed.")] UI_ROLE_PERSON_PLURALITY_NOT_ALLOWED = 8017,
        [Description("Orga Unit plurality not allowed.")] UI_ROLE_ORGAUNIT_PLURALITY_NOT_ALLOWED = 8018,
        [Description("Data workbench is missing a valid class name.")] UI_DWB_CLASS_NOT_DEFINED = 8019,

        // expand  errors
        [Description("The item already exists.")] EXPAND_ITEM_ALREADY_EXISTS = 9000,
        [Description("Property groups are not allowed in non class based content areas.")] EXPAND_PASTE_PROPERTYGROUP_NOTALLOWED = 9001,
        /// <summary>
        /// There are two placeholders: {0} is the item being pasted and {1} is the target node.
        /// EXPAND_CANNOT_PASTE_ITEM_INTO, next, uses the same pair.
        /// </summary>
        [Description("Cannot paste {0} in the selected node: {1}")] EXPAND_CANNOT_PASTE_ITEM = 9002,
        [Description("Cannot paste {0} into {1}.")] EXPAND_CANNOT_PASTE_ITEM_INTO = 9003,
        [Description("Paste not supported for the selected node.")] EXPAND_PASTE_NOT_SUPPORTED = 9004,
        [Description("A {0} with the same name already exists.")] EXPAND_OBJECT_EXISTS = 9005,
        [Description("Paste was not executed.")] EXPAND_PASTE_NOT_EXECUTED = 9006,
        [Description("Cannot paste {0} in the selected node.")] EXPAND_PASTE_NOT_SUPPORTED_SELECTED_NODE = 9007,
        [Description("Multiple Data Workbench Classes at the same level are not supported.")] EXPAND_PASTE_NOT_SUPPORTED_MULTICLASS_SUBENTRIES = 9008,
        /// <summary>
        /// The message states the limit being enforced: a profile menu may have at most 3 levels.
        /// </summary>
        [Description("The menu defined for the user profile may only contain 3 levels.")] EXPAND_PASTE_MAX_USERPROFILEITEM_SUBLEVELS = 9009,

        // rule base
        [Description("Invalid rights rule {0}.")] RIGHTS_RULE_INVALID_RULE = 11000,

        // Content Repository
        [Description("Cannot paste {0} under {1}.")] CONTENTREPOSITORY_PASTE_TYPE_ERROR = 1000000,
        /// <summary>
        /// The content-repository codes run from 1000000 through 1000003.
        /// CONTENTREPOSITORY_PASTE_TYPE_ERROR, just above, takes {0} for the pasted item and {1}
        /// for the parent.
        /// </summary>
        [Description("Clipboard does not contain a content repository entry definition.")] CONTENTREPOSITORY_PASTE_INVALID_CONTENT = 1000001,
        [Description("The entry already exists.")] ENTRY_ALREADY_EXISTS = 1000002,
        [Description("Content cannot be restored. The parent repository item has not been found.")] CONTENTREPOSITORY_RESTORE_PARENT_ITEM_NOT_FOUND = 1000003,

        // data workbench
        [Description("Your changes could not be applied. Please review the data or Cancel the operation. Error message: '{0}'.")] DATA_VALIDATION_WITHMSG = 40000001,
        [Description("Your changes could not be applied. Please review the data or Cancel the operation.")] DATA_VALIDATION_WITHOUTMSG = 40000002,
        [Description("Your design page is no longer valid. Please return to Briritor Expand to open the design page again.")] DESIGN_PAGE_INVALID_SESSION = 40000003,

        // ReferenceData
        [Description("The Reference Data key '{0}' configured in the amm file for Data Actions is not valid.")] ALFA_CORE_REFERENCEDATA_DA_INVALIDKEY = 12000,
        [Description("The Reference Data key '{0}' configured in the amm file for Data Action Groups is not valid.")] ALFA_CORE_REFERENCEDATA_DAG_INVALIDKEY = 12001,
        [Description("The Reference Data key '{0}' configured in the amm file for Data Action Rules is not valid.")] ALFA_CORE_REFERENCEDATA_DAR_INVALIDKEY = 12002,

        // dataworkbanch range override validation
        [Description("The selected value is not permissible: {0}\r\nPlease contact your system administrator to verify the configuration of the range definition.")] ALFA_CORE_RANGE_VALIDATION_SINGLE_VALUE = 12003,
        /// <summary>
        /// Here {0} sits on its own line between two \r\n breaks, so a multi-line list of values
        /// fits. eConfRangeReferencesInvalidMessage (120000019) uses the same text.
        /// </summary>
        [Description("The selected values are not permissible:\r\n{0}\r\nPlease contact your system administrator to verify the configuration of the range definition.")] ALFA_CORE_RANGE_VALIDATION_MULTIPLE_VALUES = 12004,
        /// <summary>
        /// From here the codes run consecutively from 120000001 to 120000106, and many of them
        /// repeat the text of an older code under a new number.
        /// </summary>
        [Description("Unexpected end of the query.")] E_PARSERUNEXPECTEDEOF = 120000001,
        [Description("The query contains an invalid token.")] E_PARSERINVALIDTOKEN = 120000002,
        [Description("The type of the value does not match the type of the property in the query.")] E_PARSERINVALIDTYPE = 120000003,
        /// <summary>
        /// The bookmark suffixes do not follow value order: _001 is 120000004, _003 is 120000025
        /// and _002 is 120000026. Each value is fixed where it is declared.
        /// </summary>
        [Description("The bookmark is no longer valid because the view it refers to no longer exists.")] INVALID_BOOKMARK_001 = 120000004,
        [Description("The query contains an invalid identifier.")] E_PARSERINVALIDIDENTIFIER = 120000005,
        [Description("The query is incomplete. An expected token is missing.")] E_PARSERTOKENEXPECTED = 120000006,
        [Description("The requested view or business function does not exist or you do not have access to it.")] ACCESS_FORBIDDEN = 120000007,
        [Description("The query contains an invalid expression.")] E_PARSERINVALIDEXPRESSION = 120000008,
        /// <summary>
        /// Despite its name, this member is 120000009, not zero. default(AlfaError) is NO_ERROR, so
        /// a field nobody set reads as NO_ERROR, not as this member.
        /// </summary>
        [Description("An unexpected system error has occurred. Please contact your system administrator.")] Default = 120000009,
        [Description("An error has occurred.")] Customer = 120000010,
        /// <summary>
        /// The digits in this member's name equal WEB_SESSION_EXPIRED's value. Casting 90000010 to
        /// AlfaError therefore yields WEB_SESSION_EXPIRED, while this member is 120000011.
        /// </summary>
        [Description("Your session has expired. This may be due to a session time-out or change to your password or access permissions. Try to log in again.")] Alfa_90000010 = 120000011,
        [Description("The login has failed. The user name/password is not valid for the external source.")] AlfaDatabaseLoginFailed = 120000012,
        [Description("Your license does not permit you to log in. Please contact your system administrator.")] LICENSE_DENIED = 120000013,
        /// <summary>
        /// {0} is placed after a \r\n break so that a list of update errors starts on its own line.
        /// </summary>
        [Description("The meta-model update could not be applied. The following errors have occurred:\r\n{0}")] InvalidOperation_NoQuery = 120000014,
        [Description("The bookmark is no longer valid. {0}")] INVALID_BOOKMARK = 120000015,
        [Description("The connection to the database has been closed. Please contact your administrator.")] FATAL_ERROR_DATABASE_CONNECTION_CLOSED = 120000016,
        [Description("The query contains an invalid item.")] E_PARSERINVALIDITEM = 120000017,
        [Description("The alias configuration file briritorms.xml has not been found or cannot be read. Please contact your system administrator.")] Core_Configuration_BriritormsNotFound = 120000018,
        [Description("The selected values are not permissible:\r\n{0}\r\nPlease contact your system administrator to verify the configuration of the range definition.")] eConfRangeReferencesInvalidMessage = 120000019,
        [Description("The selected value is not permissible: {0}\r\nPlease contact your system administrator to verify the configuration of the range definition.")] eConfRangeReferenceInvalidMessage = 120000020,
        [Description("The license key is not valid.")] WRONG_KEY = 120000021,
        [Description("The web message cannot be opened. {0}")] WEB_MESSAGE_INSTANCE_NOT_FOUND = 120000022,
        /// <summary>
        /// NOK_AL_MetaModelInvalidVersion (120000044) uses this same template, with {0} giving the
        /// reason the database cannot be opened.
        /// </summary>
        [Description("The database cannot be opened. {0}")] SDK_ModelVersionIncompatible = 120000023,
        [Description("The mandate cannot be changed because the user does not have this mandate assigned.")] LogCannotChangeMandate = 120000024,
        [Description("The bookmark is no longer valid because the class of its base object no longer exists.")] INVALID_BOOKMARK_003 = 120000025,
        [Description("The bookmark is no longer valid because its report type is unknown.")] INVALID_BOOKMARK_002 = 120000026,
        [Description("An unexpected error has occurred. Please contact your system administrator.")] GenericError = 120000027,
        [Description("The selection is not permitted for this role.")] ErH_MISPLACED_CLASS = 120000028,
        [Description("The query contains an invalid sort property.")] E_PARSERINVALIDSORTPROP = 120000029,
        [Description("The alias name has already been defined.")] E_PARSERINVALIDALIAS = 120000030,
        [Description("The bulk modification has been canceled and its transaction has been rolled back.")] BulkModifyCanceledWithTran = 120000031,
        /// <summary>
        /// This code and the next, 120000032 and 120000033, cover malformed value lists in IN
        /// expressions.
        /// </summary>
        [Description("A left parenthesis is not allowed in the list of values of an IN expression.")] clErrLeftParInInListExpr = 120000032,
        [Description("The list of values of an IN expression is incomplete.")] clErrInvalidToken = 120000033,
        [Description("You are not allowed to use the requested user profile.")] UM_NotValidProfile = 120000034,
        [Description("You have no user profile that you are allowed to use. Please contact your system administrator.")] UM_NoProfileAllowedToBeUsed = 120000035,
        [Description("Removing responsibles is not permitted for this role type.")] R_PurgeNotPermitted = 120000036,
        [Description("Persons are not permitted for this role type.")] R_PersonNotPermittedForRoleType = 120000037,
        [Description("Organizational units are not permitted for this role type.")] R_OrgaUnitNotPermittedForRoleType = 120000038,
        [Description("Only one person is permitted for this role type.")] R_MultiplicityNotPermitted = 120000039,
        [Description("Only one organizational unit is permitted for this role type.")] R_MultipleResponsiblesNotPermitted = 120000040,
        /// <summary>
        /// {0} gives the reason the value was rejected and follows the first sentence after a
        /// space.
        /// </summary>
        [Description("The value could not be applied. {0}")] PRESENTATION_PUTVALUE = 120000041,
        [Description("Please enter a valid user name to reset the password.")] PASSWORD_RETRIEVAL_INVALID_USER = 120000042,
        [Description("You cannot hide all content pages. The content area must include at least one content page.")] NoPagesSelected = 120000043,
        [Description("The database cannot be opened. {0}")] NOK_AL_MetaModelInvalidVersion = 120000044,
        [Description("The user has no mandates assigned.")] LogCannotFindAnyMandatesUser = 120000045,
        [Description("The login has failed. Please enter a user name.")] LOGINFAILED = 120000046,
        [Description("The rights rule '{0}' is not valid.")] InvalidRightsRule = 120000047,
        [Description("The request contains a parameter value that is not valid.")] INVALID_PARAM_VALUE_ERROR = 120000048,
        [Description("The referenced object does not exist.")] INVALID_INSTANCE_REF = 120000049,
        [Description("The menu of your current user profile has no view that can be opened. Please contact your system administrator.")] INVALIDMENUTHROWNEXCEPTION = 120000050,
        [Description("The global indicator host object has not been found. The Global Indicators feature is not correctly configured.")] GlobalIndicatorHostClassNotFound = 120000051,
        [Description("The view cannot be opened. {0}")] GenericError_DataWorkbenchNotFound = 120000052,
        /// <summary>
        /// The template puts the reason after "Access is denied." with one space, so the argument
        /// should be a complete sentence.
        /// </summary>
        [Description("Access is denied. {0}")] GenericError_BlockedExecutableAccess = 120000053,
        [Description("The selected objects cannot be assigned to this role because their class is not permitted.")] ErH_UNPROPER_CLASS_ASSIGNMENT_ATTEMPT = 120000054,
        [Description("Only one person can be selected for this role.")] ErH_SINGLE_PERSON_SELECTION = 120000055,
        [Description("Only one organizational unit can be selected for this role.")] ErH_SINGLE_ORGAUNIT_SELECTION = 120000056,
        [Description("Organizational units cannot be selected for this role.")] ErH_MISPLACED_ORGAUNIT_CLASS = 120000057,
        [Description("Unexpected end of statement.")] E_PARSERUNEXPECTEDENDOFSTMT = 120000058,
        [Description("The version of the query is not supported.")] E_PARSERSUPPORTEDVERSION = 120000059,
        [Description("The query contains an invalid property name.")] E_PARSERPROPERTYNAME = 120000060,
        [Description("The query is empty.")] E_PARSERNONEXTTOKEN = 120000061,
        [Description("Invalid locale information.")] E_PARSERINVALIDLOCALE = 120000062,
        [Description("Invalid FIND statement.")] E_PARSERINVALIDFINDSTMT = 120000063,
        [Description("No selector has been defined for this action.")] ERR_MESS_PARAMNOTAA = 120000064,
        [Description("The connection to the database has been lost and could not be reopened. Please contact your administrator.")] DatabaseConnectionLost = 120000065,
        /// <summary>
        /// There are two placeholders: {0} is the duplicate entry and {1} is the collection that
        /// already holds it. Both are shown inside single quotes.
        /// </summary>
        [Description("The entry '{0}' already exists in '{1}'. Each entry must be unique.")] DESC_MUST_BE_UNIQUE = 120000066,
        [Description("The Reference Data key '{0}' cannot be used for Data Quality Rules. Please identify Data Quality Rules by their technical name.")] CONTENTMANAGER_DATA_QUALITY_RULE_NAME_FORBIDDEN = 120000067,
        [Description("The Reference Data key '{0}' cannot be used for Data Quality Rule Groups. Please identify Data Quality Rule Groups by their technical name.")] CONTENTMANAGER_DATA_QUALITY_RULE_GROUP_NAME_FORBIDDEN = 120000068,
        [Description("The Reference Data key '{0}' cannot be used for Data Actions. Please identify Data Actions by their technical name.")] CONTENTMANAGER_DATA_ACTION_NAME_FORBIDDEN = 120000069,
        [Description("The view cannot be opened. {0}")] COMMAND_DIRECTOR_VIEW_NOT_EXISTS = 120000070,
        [Description("The business function {0} does not exist.")] COMMAND_DIRECTOR_FUNCTION_NOT_EXISTS = 120000071,
        /// <summary>
        /// Here again the digits in the name match another member's value (DB_CONNECTION_CLOSED,
        /// 10000003). This member is 120000072, and the two share their text.
        /// </summary>
        [Description("Connection to the database has been forcibly closed.")] Alfa_10000003 = 120000072,
        [Description("No valid license found. The application server cannot be started.")] AlfaLicenseError = 120000073,
        [Description("No changes were applied because the selection is not valid. Please select a document.")] Action_InvalidSelection_IDocument = 120000074,
        [Description("No changes were applied because the selection is not valid. Please select objects of the selectable classes '{0}'.")] Action_InvalidSelection_Class = 120000075,
        [Description("An internal error has occurred. A required object is not available.")] ALFA_NPE_ERROR = 120000076,
        [Description("The data does not have the expected structure. The requested object has not been found.")] ALFA_DATA_STRUC_UNEXPECTED_CNT = 120000077,
        /// <summary>
        /// This member, at 120000078, closes the block that the summary comment below continues.
        /// </summary>
        [Description("The class cannot be determined. It has not been found in the meta-model.")] AE_UNDETERMINED_CLASS = 120000078,
        /// <summary>New codes: the callers mean errors of their own that no code above covers (next free
        /// values); CmnDt_AlfaProperty_PropertyTechNameIsTooLong is the same error as AE_NAME_TOO_LONG.</summary>
        [Description("The application has shut down unexpectedly. Please log in again.")] ApplicationHasShutdownUnexpectedly = 120000079,
        [Description("You are already logged in as a different user. Please log out before you log in with another user name.")] LoginAsDifferentUser = 120000080,
        [Description("The automatic login has failed. Please log in with your user name and password.")] WSErrorEnforceLoginUser = 120000081,
        /// <summary>
        /// This text also belongs to USER_NO_ACCESS_DIAGRAM_DESIGNER (10001003), under a different
        /// number.
        /// </summary>
        [Description("The user does not have access to the Briritor Diagram Designer.")] XSDesigner_NotAllowed = 120000082,
        /// <summary>
        /// The message matches ALFALICENSE_USERLIMITREACHED (100000004). Code that checks for the
        /// concurrent-user limit has to recognize both values.
        /// </summary>
        [Description("The maximum number of concurrent users has been reached.")] MaxLicenseInstancesReachedError = 120000083,
        [Description("The requested file does not exist or is no longer available. {0}")] RequestedNotExist = 120000084,
        [Description("The design page has been called with invalid parameters.")] DESIGN_CLIENT_INVALD_PARAMS = 120000085,
        [Description("You do not have the permissions required to edit this object in the workflow.")] WorkflowNoEditPermission = 120000086,
        [Description("The processing chain has been interrupted.")] INPROCESSMANAGER_CHAIN_INTERRUPTED = 120000087,
        [Description("A timer is already running.")] TIMETRACK_TIMER_ALREADY_RUNNING = 120000088,
        /// <summary>
        /// This code is the companion to TIMETRACK_TIMER_ALREADY_RUNNING. It is used when the
        /// running timer belongs to another entry, and the message asks the user to stop that one
        /// first.
        /// </summary>
        [Description("A timer has already been started on another entry. Please stop that timer first.")] TIMETRACK_TIMER_ALREADY_STARTED_ON_ANOTHER_ENTRY = 120000089,
        [Description("System users do not have access permissions to use Briritor REST API.")] API_InvalidUserType = 120000090,
        [Description("You do not have the access permissions to execute workflow task events via Briritor REST API.")] AccessDeniedToTaskEventExecution = 120000091,
        [Description("The meta-model contains technical names of properties that are not supported by the database platform. Please correct the technical names listed in the check results.")] TechNameNotSupportedForOracle = 120000092,
        [Description("The element '{0}' cannot be pasted here.")] MsgElement = 120000093,
        [Description("This operation is not allowed for entries of type '{0}'.")] OperationNotAllowedForEntryType = 120000094,
        [Description("This operation is only allowed for profile entries.")] OnlyAllowedForProfileEntries = 120000095,
        [Description("Replace is only allowed for content repository items.")] ReplaceOnlyAllowedInRepositoryItems = 120000096,
        /// <summary>
        /// {0} gives the reason the property settings cannot be changed, appended after one space.
        /// </summary>
        [Description("The property settings cannot be changed. {0}")] AE_NAME_TOO_LONG = 120000097,
        [Description("The base object must be an object of a class or stereotype.")] BaseReferenceshoudBeOfTypeClassOrStereotype = 120000098,
        /// <summary>
        /// {0} is the widget name. The message matches the Card-type checks at 7003 and 7010 but
        /// names the Grouped type.
        /// </summary>
        [Description("Widget '{0}' is not of type 'Grouped'.")] WidgetTypeIsNotGroup = 120000099,
        [Description("The widget item refers to the class '{0}', which is not available for this indicator.")] WidgetItemReferenceClassNameError = 120000100,
        [Description("No target has been selected. Please first click a cell in the column of the target.")] AlfaNoTargetSelected = 120000101,
        [Description("Errors have occurred during the execution of the job. Please check the log file for details.")] JOB_ERROR = 120000102,
        /// <summary>
        /// {0} follows "valid" with no space or punctuation, so the argument has to carry its own
        /// separator. For example ": too many columns" yields "The computation rule query is not
        /// valid: too many columns", and an empty argument ends the sentence without a period.
        /// </summary>
        [Description("The computation rule query is not valid{0}")] EFAppGeneral = 120000103,
        /// <summary>
        /// As with the previous template, {0} directly follows "type", so any separator must come
        /// with the argument.
        /// </summary>
        [Description("The result of the computation rule query is not valid for the indicator type{0}")] EFAppIndicatorTypeFormulaType = 120000104,
        [Description("The query cannot be executed with the scale type of the indicator type.")] EFAppIndicatorTypeInvalidUsageOfScaleType = 120000105,
        /// <summary>
        /// At 120000106 this is the highest value in the enum. The next number in this run,
        /// 120000107, belongs to no member.
        /// </summary>
        [Description("Your license does not permit the use of this Data Capture Template.")] LIC_ADIF_INVALID_URL = 120000106,
    }
}
