namespace QuanoLix
{
    /// <summary>
    /// None (0) is the default and is distinct from Ok (1), so an unset result is not success.
    /// </summary>
    public enum AppError : int
    {
        None = 0,
        Ok = 1,
        Warning = 2,
        Error = 3,
        Cancelled = 4,
        SERIOUS_ERROR = 5,
        RuntimeError = 6,
        AlfaApplicationError = 7,
        SolutionError = 8,
        Exception = 9,
        BAD = 10,
        Unknown = 11,
        Minimal = 12,
        Message = 13,
        SystemException = 14,
        Script = 15,
        REACTION = 16,
        FatalAppError = 17,
        ST_OK = 19,
        RuleError = 20,
        Presentation = 21,
        Ignore = 22,
        Exclamation = 23,
        DB_FAILED = 24,
        Currant = 25,
        Critical = 26,
        Alarm = 27,
        Accepted = 28,
        regular = 29,
        UnexpectedErrorInfo = 30,
        Undefined = 31,
        SystemError = 32,
        Severe = 33,
        Runtime = 34,
        ParseError = 35,
        OPERATIONAL = 36,
        NoError = 37,
        NONEXISTENTOBJECT = 38,
        Info = 39,
        DataFetchError = 41,
        CONTENTAREA_ERROR = 42,
        Attribute = 43,
        OK = Ok,
        Fatal = FatalAppError,
        FatalError = FatalAppError,
        Failed = Error,
        /// <summary>Names that the callers use for Error: a failure the user is told about (nearly all are passed
        /// to ErrorState.Set in a catch block; fatal, critical, recoverable, exception, log and display modes
        /// included, since the core reads only Error as IsError and SetError).</summary>
        ERROR = Error, General = Error, Fail = Error, UserError = Error, ET_INTERNAL = Error, VIEWHANDLER = Error,
        ProgramError = Error, DataError = Error, Serious = Error, ShowMessageBox = Error, E_ExecState_Presentation = Error, PresetationObjectHandlerError = Error,
        ApplicationError = Error, ErrorClient = Error, Medium = Error, Terminating = Error, ErrorWithMessage = Error, MethodFailure = Error,
        ae_Stop = Error, ecFormHandling = Error, MessageBox = Error, AppMustTerminate = Error, STOP = Error, ERR_SOLUTION = Error,
        ERR_ERROR = Error, Err = Error, Hard = Error, Logic = Error, ReportError = Error, Internal = Error,
        TechnicalError = Error, SYSTEM = Error, DefaultEditorError = Error, HandleAndLog = Error, APP_ERROR = Error, SERVER = Error,
        RecoverableGeneralError = Error, Programmatic = Error, AccessError = Error, AlfaExplorerError = Error, PresentationError = Error, MajorError = Error,
        ERRORS = Error, eDataError = Error, Generic = Error, Programm = Error, FATAL_STATE_ERROR = Error, Operation = Error,
        SolutionInternalError = Error, CriticalError = Error, CommatException = Error, ErrorCritical = Error, WriteToLog = Error, ShowStatusLine = Error,
        AlfaSolutionError = Error, IsError = Error, Technical = Error, Application = Error, ErrProcessing = Error, DisplayMessage = Error,
        Normal = Error, ManagedException = Error, ESTATE_EXCEPTION = Error, SeverityRecoverableError = Error, Definition = Error, ByException = Error,
        AppErrorError = Error, HighError = Error, ERR_FATAL = Error, DiagnosticError = Error, ERR3 = Error, ShowAllMessages = Error,
        ThrowError = Error, NoUserRestart = Error, GENERAL = Error, ShowStatus = Error, Worst = Error, ScriptError = Error,
        PROGRAM_ERROR = Error, DialogError = Error, EditHandler = Error, ERRLV_ERROR = Error, GeneralError = Error, SoftError = Error,
        E_SEVERE = Error, NoDiag = Error, DiagramHandlerOnRescan = Error, AppXmlDefError = Error, GenericError = Error, Alert = Error,
        PresentationComponent = Error, ProcessError = Error, SOLUTION = Error, Dialog = Error, FATAL = Error, CRITICAL = Error,
        View = Error, LOCAL_OP = Error, Major = Error, Danger = Error, RuntimeException = Error, ErrorProgramFatal = Error,
        error = Error, Stop = Error, eRecoverable = Error, Other = Error, etInternalError = Error, ValidationError = Error,
        TraceAndShowMessage = Error, eAlert = Error, PrintError = Error, App = Error, ALFA_ERROR = Error, E_APPLY = Error,
        APP_ERR_ERROR = Error, AlfaInternalError = Error, UnexpectedError = Error, Failure = Error, Exceptional = Error, AppError_Normal = Error,
        AppFatal = Error, ViewCommand = Error, ValueError = Error, eeAlfaException = Error, NoLog = Error, CustomReport_ViewHandler_Failed_Fetch_Handler = Error,
        userError = Error, ConfigurationError = Error, ErrorConfiguration = Error, External = Error, ExceptionWithLog = Error, DatabaseNotAvailable = Error,
        DB = Error, Recoverable = Error, Nofatal = Error, Show = Error, eError = Error, aErrFatal = Error,
        ES_Fatal = Error, csError = Error, PutIncomplete = Error, CodeError = Error, Error2 = Error, RegularException = Error,
        /// <summary>Names that the callers use for Ok: success, or an info message (the core's SetInfo and
        /// ErrorState(msg, Ok) treat Ok as the info level).</summary>
        SUCCESS = Ok, Success = Ok, Succeed = Ok, NoErrOK = Ok, MessageInput = Ok, Information = Ok,
        Notification = Ok, Notify = Ok, eInfo = Ok,
        /// <summary>Names that the callers use for Warning: a notice or a question to confirm (the ADIF
        /// assistants' "are you sure" prompt), not a failure.</summary>
        WARNING = Warning, ERROR_WRN = Warning, AppWarning = Warning, warning = Warning, Wrn = Warning, Confirmation = Warning,
        Question = Warning, eeErrorPrompt = Warning, ElementNotFound = Warning,
        /// <summary>Names that the callers use for Cancelled.</summary>
        Abort = Cancelled, Cancel = Cancelled,
        /// <summary>"No error" as the assistant manager reads it (compares with NoError).</summary>
        eeNoError = NoError,
        /// <summary>Name that the callers use for Unknown.</summary>
        eUnknown = Unknown,
        /// <summary>Editing not available: told apart from an error by ViewPanel, so it gets the info member.</summary>
        View_EditingNotAvailable = Info,
        /// <summary>NotSet (unset) and Debug/DebugOnly (nothing for the user) map to None; the rest give
        /// no meaning readable from the callers and map to the neutral None as well.</summary>
        NotSet = None, Debug = None, DebugOnly = None, I = None, All = None, ChkAll = None, Anyway = None,
        Transparent = None, Active = None, Save = None, State = None, AUTOMATIC = None, Interactive = None,
    }
}
