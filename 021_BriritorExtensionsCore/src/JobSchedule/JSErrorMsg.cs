/*
 * Collects the job schedule message texts as static readonly strings, each produced by one
 * ExtensionsTr.Translate call. The fields are initialized in declaration order the first time the
 * class is touched, so Translate runs once per field at that moment, and later reads return the
 * stored strings without calling it again. If any of those calls throws, the runtime reports a
 * TypeInitializationException on that access and on every later access to the class. Texts
 * containing {0}, {1} or {2} are format strings, so callers must pass one argument per placeholder
 * index, counted from zero.
 */
using Briritor.Extensions.Helpers;

namespace Briritor.Extensions.Core.JobSchedule;
public class JSErrorMsg
{
    /// <summary>
    /// Every member is static and no instance field exists, so an instance carries no data, and
    /// this constructor does nothing beyond allowing construction.
    /// </summary>
    public JSErrorMsg()
    {

    }

    public static readonly string NoScheme = ExtensionsTr.Translate("Select a scheme.");


    public static readonly string NoIdocFolder = ExtensionsTr.Translate("You must select a valid document folder.");

    public static readonly string NoIdocFile = ExtensionsTr.Translate("You must select a valid document file.");

    public static readonly string NoSystemFile = ExtensionsTr.Translate("Select a valid system file.");

    public static readonly string NoSystemFolder = ExtensionsTr.Translate("Select a valid system folder.");

    public static readonly string NoRecurrenceType = ExtensionsTr.Translate("Select a valid recurrence pattern.");

    public static readonly string NoStartDate = ExtensionsTr.Translate("Select a valid start schedule date.");

    public static readonly string NoEndDate = ExtensionsTr.Translate("Select a valid schedule end date.");

    /// <summary>
    /// The single {0} placeholder receives the file type that was rejected.
    /// </summary>
    public static readonly string InvalidFileFormat = ExtensionsTr.Translate("File type not allowed: {0}. The file extension must be specified in the XML attribute WhiteList/ModuleWhiteList in the XML object FileExtensionLists.  If the WhiteList is not enabled, the file extension must not be specified in the XML attribute BlackList.");

    public static readonly string NoHourInterval = ExtensionsTr.Translate("Provide the number of hours between each occurrence.");

    public static readonly string NoDayInterval = ExtensionsTr.Translate("Provide the number of days between each occurrence.");

    public static readonly string NoWeekInterval = ExtensionsTr.Translate("Provide the number of weeks between each set of occurrences.");

    public static readonly string NoWeekDay = ExtensionsTr.Translate("Provide at least one day of the week the event occurs.");

    public static readonly string NoMonthDay = ExtensionsTr.Translate("Specify on which day of the month the event occurs.");

    public static readonly string NoMonthInterval = ExtensionsTr.Translate("Specify the number of months between each occurrence.");

    public static readonly string NoMonthIndex = ExtensionsTr.Translate("Specify the day of week the event occurs.");

    public static readonly string NoMonthDayOfWeek = ExtensionsTr.Translate("Specify on which day(s) of the week the event can occur.");

    public static readonly string NoMonthOption = ExtensionsTr.Translate("Select valid month pattern.");

    public static readonly string NoEndOccurence = ExtensionsTr.Translate("Provide valid number of occurrences.");

    public static readonly string InvalidSchedule = ExtensionsTr.Translate("The date/time of the next run time is less than the current date/time.");

    /// <summary>
    /// {0} receives the name of the ADIF scheme property that is required.
    /// </summary>
    public static readonly string Mandatory = ExtensionsTr.Translate("ADIF schemes property '{0}' is mandatory.");

    public static readonly string MaxWaitMandatory = ExtensionsTr.Translate("Specify the maximum wait time for incompatible jobs.");

    public static readonly string NoClass = ExtensionsTr.Translate("Provide valid class name.");

    public static readonly string NoEvaluation = ExtensionsTr.Translate("Provide valid evaluation type.");

    public static readonly string NoIndicator = ExtensionsTr.Translate("Provide valid indicator.");

    public static readonly string NoSearchGroup = ExtensionsTr.Translate("Provide valid search group name.");

    public static readonly string NoWorkflow = ExtensionsTr.Translate("Provide at least one workflow definition.");

    public static readonly string NoWorkflowJobType = ExtensionsTr.Translate("Workflow definitions must include the specification of the type. This is missing for workflow template '{0}'. Please correct accordingly.");

    public static readonly string NoBaseObject = ExtensionsTr.Translate("Specify the Base Object.");

    public static readonly string MWConfig = ExtensionsTr.Translate("Maintenance window configuration not defined.");

    public static readonly string WaitTime = ExtensionsTr.Translate("Job has exceeded the maximum wait time for incompatible jobs.");

    public static readonly string WaitTimeRef = ExtensionsTr.Translate("Job '{0}' has exceeded the maximum wait time for incompatible jobs.");

    /// <summary>
    /// Takes one argument, the postponed time, for {0}.
    /// </summary>
    public static readonly string DependentRunnig = ExtensionsTr.Translate("The event has been postponed to '{0}' as the dependent job is executing.");

    /// <summary>
    /// The REF form moves the postponed time to {1} and puts the event in {0}, so it cannot reuse
    /// the plain form's argument list unchanged.
    /// </summary>
    public static readonly string DependentRunnigREF = ExtensionsTr.Translate("The event({0}) has been postponed to '{1}' as the dependent job is executing.");

    /// <summary>
    /// Follows the same pairing as DependentRunnig and its REF form: {0} here becomes {1} in
    /// MWDefinedREF, which adds the event as {0}.
    /// </summary>
    public static readonly string MWDefined = ExtensionsTr.Translate("The event has been postponed to '{0}' as there is a maintenance window defined.");

    public static readonly string MWDefinedREF = ExtensionsTr.Translate("The event({0}) has been postponed to '{1}' as there is a maintenance window defined.");

    public static readonly string MWInvalidDate = ExtensionsTr.Translate("Maintenance window configuration has an invalid date and time.");

    public static readonly string MWSkipped = ExtensionsTr.Translate("The event '{0}' has been skipped as there is a maintenance window defined.");

    /// <summary>
    /// The fields from NoEndDateEr through iWakeUpRegistered pass false as a second argument to
    /// Translate. The fields before and after them use the one-argument call.
    /// </summary>
    public static readonly string NoEndDateEr = ExtensionsTr.Translate("The ability to create recurring dates with no end date is not currently available.", false);

    public static readonly string WakeupExist = ExtensionsTr.Translate("The wake up event already exists for'{0}'.", false);

    public static readonly string NoTypeOfEndDate = ExtensionsTr.Translate("Provide the valid end date range for the job execution.", false);

    public static readonly string NF_Message_Success = ExtensionsTr.Translate("Job '{0}' has finished successfully.", false);
    public static readonly string NF_Message_Failed = ExtensionsTr.Translate("Job '{0}' execution failed.", false);
    public static readonly string NF_Caption_Success = ExtensionsTr.Translate("Job has been successfully finished.", false);
    public static readonly string NF_Caption_Failed = ExtensionsTr.Translate("Job execution failed.", false);
    public static readonly string NF_LogCaption = ExtensionsTr.Translate("Download Log File", false);
    public static readonly string NF_DownLoadCaption = ExtensionsTr.Translate("Download File", false);
    public static readonly string InvalidClass = ExtensionsTr.Translate("Invalid query class '{0}'.", false);

    public static readonly string NoUserProfile = ExtensionsTr.Translate("Define valid use profile to execute the job.", false);

    public static readonly string WakeUpStart = ExtensionsTr.Translate("WakeUp event started.", false);

    public static readonly string WakeUpEnd = ExtensionsTr.Translate("WakeUp event ended.", false);

    /// <summary>
    /// Needs two arguments: {0} for the event and {1} for the target in quotes.
    /// </summary>
    public static readonly string WakeUpRegistered = ExtensionsTr.Translate("WakeUp event {0} has been registered for '{1}'.", false);

    /// <summary>
    /// ResumeJob adds a third placeholder, {2}, to the two of WakeUpRegistered, so a caller
    /// switching between them must supply one more argument.
    /// </summary>
    public static readonly string ResumeJob = ExtensionsTr.Translate("WakeUp event {0} has been registered for '{1}' at '{2}'.", false);

    public static readonly string CancelledJob = ExtensionsTr.Translate("Cancelled all WakeUp events for '{0}.", false);

    public static readonly string ExecuteNow = ExtensionsTr.Translate("Event is registered for execute now.", false);

    public static readonly string iWakeUpRegistered = ExtensionsTr.Translate("Immediate WakeUp event has been registered for '{0}'.", false);

    public static readonly string InvalidIdocFolder = ExtensionsTr.Translate("The selected IDOC folder doesn't exist.");

    public static readonly string InvalidIdocFile = ExtensionsTr.Translate("The selected IDOC file doesn't exist.");

    public static readonly string InvalidShiftTime = ExtensionsTr.Translate("Provide valid hours value in the range of -23 to 23");


    public static readonly string ShiftTimeMessage = ExtensionsTr.Translate("All the job schedules have been shifted successfully.");

    public static readonly string EventCountInfo = ExtensionsTr.Translate("Notice: Only the last 10 events are shown here.");

    public static readonly string MaxOccurence = ExtensionsTr.Translate("Job '{0}' has exceeded the maximum number of occurences.");

}
