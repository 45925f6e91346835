/*
 * Holds string constants for operation names, each followed by the keys of the parameters that
 * operation takes. Every member is a public const string, so any code that refers to one gets the
 * literal value built in when it is compiled. Changing a value here reaches that code only after
 * it is recompiled. Several keys in different groups share one value, such as "DbPassword",
 * "userRefs", "class_name" and "IncludeAudit", so they are the same string at run time. One member
 * holds a readable message instead of a key.
 */
using AlfaCore;
using ZendeLin;
using PrideRen;

namespace BradaNex
{
  /// <summary>
  /// The class has no instance members, so callers reach the constants through the type name.
  /// </summary>
  public class Args
  {
    public const string OPER_DB_RELEASERESTRICTEDMODE = "db_releaserestictedmode";

    /// <summary>
    /// The db_update group has two login pairs with distinct values, DbUser/DbPassword and
    /// alfaLoginName/alfaLoginPassword, so both pairs can be given together without clashing.
    /// </summary>
    public const string OPER_DB_UPDATE = "db_update";
    public const string DB_USERNAME = "DbUser";
    public const string DB_USERPASSWORD = "DbPassword";
    public const string ALFA_LOGINNAME = "alfaLoginName";
    public const string ALFA_LOGINPASSWORD = "alfaLoginPassword";

    public const string OPER_DB_DELAUDIT = "db_delete_audit";

    public const string OPER_DB_ANONYMIZE_MM = "db_anonymize_mm";

    public const string OPER_DB_ANONYMIZE_USER = "db_anonymize_user";
    /// <summary>
    /// ANON_LIST_USERREFS and REGENERATE_PASS_LIST_USERREFS both hold "userRefs". A lookup by one
    /// therefore matches the other, and the two cannot be case labels in the same switch, because
    /// duplicate case values do not compile.
    /// </summary>
    public const string ANON_LIST_USERREFS = "userRefs";
    public const string OPER_DB_REGENERATE_PASSWORD = "db_regeneratepassword";
    public const string REGENERATE_PASS_LIST_USERREFS = "userRefs";
    public const string REGENERATE_PASS_LIST_USERNAMES = "userNames";

    public const string OPER_DB_SET_USER_PASSWORD = "db_setuserpassword";
    public const string SET_USER_NAME = "UserName";
    public const string SET_CURRENT_PASSWORD = "CurrentPassword";
    public const string SET_NEW_PASSWORD = "NewPassword";
    public const string SET_REPEAT_NEW_PASSWORD = "RepeatNewPassword";

    public const string OPER_MS_SET_DB_USER_OPTION = "ms_set_db_userpassword";
    /// <summary>
    /// MS_SET_DB_PASSWORD and MS_SET_DB_USER hold the same strings as DB_USERPASSWORD, DB_USERNAME,
    /// DB_SET_PASSWORD and DB_SET_USER. Every group that names database credentials uses these two
    /// values.
    /// </summary>
    public const string MS_SET_DB_PASSWORD = "DbPassword";
    public const string MS_SET_DB_USER = "DbUser";

    public const string OPER_MS_ENABLE_WINDOWS_EVENT_LOG = "enablewindowseventlog";


    public const string OPER_DB_SET_CONNECTION_OPTION = "db_set_connection";
    public const string DB_SET_CONNECTION_ENCRYPT = "DbEncryptConnection";
    public const string DB_SET_CONNECTION_DATABASE = "DbDatabase";
    public const string DB_SET_PASSWORD = "DbPassword";
    public const string DB_SET_USER = "DbUser";
    public const string DB_SET_CLEANCHARS = "DbCleanInvalidChars";

    /// <summary>
    /// WFS_RELEASELOCK differs from WF_RELEASELOCK only by a leading "s", so "releaselock" and
    /// "sreleaselock" stay distinct keys.
    /// </summary>
    public const string OP_WORKFLOW = "workflow";
    public const string WF_AUTO = "auto";
    public const string WF_CHECK = "check";
    public const string WF_STEPCLOSURE = "stepclosure";
    public const string WF_DELETEFINISHED = "deletefinished";
    public const string WF_RESCANRESPONSIBILITY = "rescanresponsibility";
    public const string WF_RELEASELOCK = "releaselock";
    public const string WFS_RELEASELOCK = "sreleaselock";

    /// <summary>
    /// The archive group names an output file, while the restore group below names an input file
    /// under a different key. Restore reuses the archive strings "IncludeAudit" and "SqueezeAudit",
    /// so a setting given under either name has the same key in both.
    /// </summary>
    public const string OPER_DB_ARCHIVE = "db_archive";
    public const string DB_ARCHIVE_OUT_FILE = "OutputFile";
    public const string DB_ARCHIVE_USER = "IncludeUserSettings";
    public const string DB_ARCHIVE_AUDIT = "IncludeAudit";
    public const string DB_ARCHIVE_DOCS = "IncludeInternalDocs";
    public const string DB_ARCHIVE_SQUEEZEAUDIT = "SqueezeAudit";


    public const string OPER_DB_RESTORE = "db_restore";
    public const string DB_RESTORE_IN_FILE = "InputFile";
    public const string DB_RESTORE_AUDIT = "IncludeAudit";
    public const string DB_RESTORE_SQUEEZEAUDIT = "SqueezeAudit";
    public const string DB_RESTORE_IGNORECASESENSITIVITY = "CaseSensitivity";

    /// <summary>
    /// Two operation names, by name and by tag, are followed by one shared set of keys prefixed
    /// "Mm".
    /// </summary>
    public const string OPER_MM_CREATE_UPDATE = "mm_create_update";
    public const string OPER_MM_CREATE_UPDATE_TAG = "mm_create_update_by_tag";
    public const string MM_CREATE_UPDATE_NAME = "MmUpdateName";
    public const string MM_CREATE_UPDATE_DESCR = "MmUpdateDescription";
    public const string MM_CREATE_UPDATE_OUT_FILE = "MmUpdateOutputFile";
    public const string MM_CREATE_UPDATE_TAGS = "MmUpdateTags";
    public const string MM_CREATE_UPDATE_CONFIG = "MmConfigFile";

    /// <summary>
    /// "timeout" is declared under the single trigger only; the cyclic trigger and stop operations
    /// have no keys here.
    /// </summary>
    public const string OPER_TRIGGER_MONITORING_EVENT_SINGLE = "trigger_monitoring_event_single";
    public const string MONITORING_EVENT_TIMEOUT = "timeout";

    public const string OPER_TRIGGER_MONITORING_EVENT_CYCLIC = "trigger_monitoring_event_cyclic";

    public const string OPER_STOP_MONITORING_EVENT_CYCLIC = "stop_monitoring_event_cyclic";

    public const string OPER_MS_EDIT_VARIABLES = "editvariables";
    public const string MS_EDIT_VARIABLES_VALUE = "value";
    public const string MS_EDIT_VARIABLES_KEY = "variable";

    public const string OPER_ADIF_CLEARSESSION = "adif_clear_session";
    public const string ADIF_SCHEME_NAME = "scheme_name";
    public const string ADIF_LEVEL = "level";
    public const string ADIF_NUMBEROFDAYS = "number_of_days";
    public const string ADIF_JOBSCHEDULE_NAME = "jobschedule_name";

    public const string OPER_REBUILD_INDICES = "rebuild_indices";
    public const string REBUILD_CLASSINDICES_CLASSNAMES = "class_names";
    public const string REBUILD_CLASSINDICES_TABLENAMES = "table_names";
    public const string REBUILD_CLASSINDICES_ALL = "all";
    public const string OPER_ADD_MAINTENANCE_WINDOW= "add_maintenance_window";
    public const string OPER_REPLACE_MAINTENANCE_WINDOWS = "replace_maintenance_windows";
    public const string OPER_REGISTER_JOBSCHEDULE_WAKEUPEVENT = "register_jobschedule_wakeupevent";

    /// <summary>
    /// The class table and audit table deletion groups use identical values, "class_name" and
    /// "report_name", so their keys compare equal.
    /// </summary>
    public const string OPER_DELETECLASSTABLECONTENT = "delete_classtable_content";
    public const string DELETECLASSTABLECONTENT_CLASS = "class_name";
    public const string DELETECLASSTABLECONTENT_REPORT = "report_name";

    public const string OPER_DELETEAUDITTABLECONTENT = "delete_audittable_content";
    public const string DELETEAUDITTABLECONTENT_CLASS = "class_name";
    public const string DELETEAUDITTABLECONTENT_REPORT = "report_name";

    public const string OPER_REBUILDAUDITTRIGGERS = "rebuild_audit_triggers";

    /// <summary>
    /// The SMTP keys mix case ("smtp_User" and "smtp_Password" beside "smtp_host"), so a
    /// case-sensitive comparison must use the exact spelling.
    /// </summary>
    public const string OPER_SMTPCONFIGSETUP = "smtp_config_setup";
    public const string SMTP_HOST = "smtp_host";
    public const string SMTP_PORT = "smtp_port";
    public const string SMTP_USER = "smtp_User";
    public const string SMTP_PASSWORD = "smtp_Password";
    public const string SMTP_USESSL = "smtp_usessl";
    public const string SMTP_USETLS = "smtp_usetls";

    /// <summary>
    /// Each alias server key holds "set_" followed by a server name, and no two of these values are
    /// equal.
    /// </summary>
    public const string OPER_EDIT_ALIAS = "edit_msalias_options";
    public const string SET_HELP_SERVER = "set_HelpServer";
    public const string SET_WEB_SERVER = "set_WebServer";
    public const string SET_REST_SERVER = "set_RestServer";
    public const string SET_TEST_SERVER = "set_TestWebServer";

    public const string OPER_IMPORT_LICENSE = "import_license";
    public const string LICENSE_FILE_PATH = "license_file";

    public const string OPER_CREATE_ALIAS = "create_msalias";
    public const string SET_ALIAS_TEMPLATE = "alias_template";

    public const string OPER_FULLTEXTSEARCHUTIL = "fulltextsearchutil";

    public const string OPER_ExternalSourceSynchronization = "externalsourcesynchronization";

    public const string OPER_RESTARTEVENTS = "restartevents";
    public const string OPER_RESTARTEVENTS_MAXEXECUTIONTIME = "maxexecutiontime";
    public const string OPER_RESTARTEVENTS_STATE = "state";
    public const string OPER_RESTARTEVENTS_REREGISTERMIN = "reregistermin";

    /// <summary>
    /// Unlike the other members, this is a sentence for display, not a key or an operation name.
    /// </summary>
    public const string OPER_ErrorMessage = "Invalid operation. Please check the input parameters.";

    /// <summary>
    /// The value is lowercase like the operation names, and no parameter keys are declared for it.
    /// </summary>
    public const string RescheduleLockedJobs = "reschedulelockedjobs";
  }
}
