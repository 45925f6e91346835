/*
 * Declares the enumerations shared across the QuanoLix namespace. They cover export, file, icon,
 * render and presentation kinds, diagram arrow and port settings, property-grid editors and
 * converters, log levels, and three catalogs of user-facing text. AlfaInfo, AlfaLog and
 * AlfaNotificationText attach their English wording to each member through DescriptionAttribute
 * from System.ComponentModel, which is why that namespace is imported, and that text is read back
 * by reflection over the member's field. Every member carries an explicit number, so an integer
 * that was cast or stored maps back to the same member only while those numbers stay unchanged.
 * Several enums narrow their storage to byte or uint, which limits the numbers a new member can
 * take.
 */
using System;
using System.ComponentModel;

namespace QuanoLix
{
	/// <summary>
	/// Values skip 4, so (AlfaExportType)4 compiles and runs but names no member: Enum.IsDefined
	/// returns false and ToString yields "4". There is no zero member either, so
	/// default(AlfaExportType) is unnamed as well.
	/// </summary>
	public enum AlfaExportType
	{
		Export = 1,
		Publishing = 2,
		Html = 3,
		Metafile = 5,
	}

	/// <summary>
	/// Unknown is 0, so a default-initialized field or a cast from 0 reads as Unknown. Excel (12)
	/// is a member of its own, separate from XLS, XLSX and XLSM, so a switch over those three does
	/// not cover it.
	/// </summary>
	public enum AlfaFileType
	{
		Unknown = 0,
		CSV = 1,
		XLS = 2,
		XLSX = 3,
		XLSM = 4,
		XML = 5,
		DB = 6,
		XSD = 7,
		JSON = 8,
		TXT = 9,
		AMM = 10,
		ZIP = 11,
		Excel = 12,
		BPMN = 13,
		GZippedXml = 14,
	}

	/// <summary>
	/// The byte base type confines every value to 0..255, and a member numbered above 255 fails to
	/// compile. In an unchecked context, casting a non-constant int truncates silently: 300 becomes
	/// 44, which names no member. Numbers are sparse (9, 11, 15, 18, 22 and others are unused), so
	/// iterate Enum.GetValues rather than a numeric range.
	/// </summary>
	public enum AlfaIconType : byte
	{
		Small = 0,
		Large = 1,
		Free = 2,
		OriginalImage = 3,
		System = 4,
		Unknown = 5,
		SVG = 6,
		HelpContentImage = 7,
		StockFontIcon = 8,
		ProfileMenuIcon = 10,
		FromList = 12,
		AlfaicD8 = 13,
		Predefined = 14,
		IconBox = 16,
		UserIcon = 17,
		OV = 19,
		Native = 20,
		KnownIcon = 21,
		IT_CLASS = 23,
		ATTRIBUTE_BUTTON = 26,
		User = 28,
		Style2 = 30,
		Stream = 31,
		Medium = 36,
		IconBox18 = 40,
		Gallery = 43,
		FaviconByReference = 45,
		Emoji = 46,
		DevExpResource = 47,
		ClassCommon = 48,
		AlfaicU8 = 49,
		AlfaValueImage = 50,
		AlfaModel = 51,
		AlfaListImage = 52,
		AlfaFaceImage = 53,
		AlfaDecorationsImage = 54,

		/// New kinds of their own: the switches over the icon type give each of these its own path or editor.
		Flag = 55, View = 56, Activator = 57, Format = 58, App = 59,
	}

	/// <summary>
	/// With the uint base type a stored value such as 65 maps back to SOL_ACTIVATE_DAR only while
	/// its number stays fixed. Texts containing {0}..{n} are composite-format templates, so the
	/// caller must pass at least highest-index-plus-one arguments or String.Format throws
	/// FormatException.
	/// </summary>
	[Serializable]
	public enum AlfaInfo : uint
	{
		/// <summary>
		/// NO_MESSAGE is 0, which makes it the value of default(AlfaInfo) and of any field of this
		/// type that was never assigned.
		/// </summary>
		[Description("")]
		NO_MESSAGE = 0,

		[Description("The selected data quality rules have been activated.")]
		SOL_ACTIVATE_DQR = 1,

		[Description("The selected data quality rules have been deactivated.")]
		SOL_DEACTIVATE_DQR = 2,

		[Description("The current certificate type is not supported.")]
		ALFA_CORE_NOTSUPPORTED_PRIVATECERT = 3,

		[Description("Your password has been changed successfully. Please log-out and login again.")]
		ALFA_CORE_CHANGEDPWD_NOTE = 4,

		[Description("The first {0} results are displayed.")]
		ALFA_DS_FIRST_RESULTS = 5,

		[Description("Found: {0}")]
		ALFA_DS_RESULTS = 6,

		[Description("You do not have access to edit this object.")]
		WEB_NO_ACCESS_RIGHTS_TO_INSTANCE_EDITION = 7,

		[Description("Operation Finished.")]
		OPERATION_FINISHED = 8,

		[Description("Operation Finished with Errors. Please, check log for details.")]
		OPERATION_FINISHED_ERRORS_LOG = 9,

		[Description("Would you like to clear low-confidence translations fetched via the automated translation capability from all instances?")]
		CLEAR_INSTANCE_LOW_CONFIDENCE_TRANSLATIONS_CONFIRM_MSG = 10,

		[Description("-Not for Resale Copy-")]
		Not_For_Resale_License = 11,

		[Description("Are you sure that you want to replace the object?")]
		PASTE_REPLACE_OBJECT_MSG = 12,

		[Description("{0} objects successfully read.")]
		OBJECTS_READ_COUNTER_MSG = 13,

		[Description("The file {0} selected for the restore contains data from a case-insensitive database.")]
		ALFA_DB_RESTORE_CI_FILE = 14,

		[Description("The file {0} selected for the update contains data from a case-insensitive database.")]
		ALFA_DB_UPDATE_CI_FILE = 15,

		[Description("The data capture template will be generated asynchronously. A message will be displayed in the Notifications panel when the file is ready for download.")]
		DCT_Asyn_Info = 16,

		[Description("Selected: {0}")]
		ALFA_DS_SELECTED = 17,

		[Description("The item content has been saved.")]
		DWB_CONTENT_UPDATED = 18,

		/// <summary>
		/// Number 19 is skipped before this member, so (AlfaInfo)19 is not a defined value and
		/// Enum.IsDefined returns false for it.
		/// </summary>
		[Description("No indicators to rescan.")]
		DWB_INDICATOR_COMPUTATION_NO_INDICATOS_TO_RESCAN = 20,

		/// <summary>
		/// Carries the same text as Not_For_Resale_License (11) under a different number, so a
		/// reverse lookup from description text to member cannot tell the two apart and returns
		/// whichever it meets first.
		/// </summary>
		[Description("-Not for Resale Copy-")]
		NOT_FOR_RESALE = 21,

		/// <summary>
		/// The \r\n in the template puts the formatted scheme detail on a line of its own; {0} is
		/// the only placeholder, as in ADIF_EXECUTED_ASYNC below.
		/// </summary>
		[Description("An ADIF scheme was executed:\r\n{0}")]
		ADIF_EXECUTED_SYNC = 22,

		[Description("An ADIF scheme has been triggered for asynchronous execution:\r\n{0}")]
		ADIF_EXECUTED_ASYNC = 23,

		[Description("An ADIF scheme has been triggered for asynchronous execution:\r\n{0}.\r\nThe ADIF job will be displayed in the dataset once the ADIF job has been started. The ADIF job will not be displayed as long as it is pending.")]
		ADIF_EXECUTED_ASYNC_EXTENDEDMSG = 24,

		[Description("Would you like to update all caption and hint entries?")]
		UPDATE_ALL_CAPTION_HINT_ENTRIES_CONFIRMATION_MSG = 25,

		[Description("Operation finished successfully.")]
		OPERATION_FINISHED_SUCCESSFULLY = 26,

		[Description("No classes have been enabled for search functionality.")]
		MastheadSearchDisabled = 27,

		[Description("By adding a sub-element to your data workbench, you will turn it into a hierarchical data workbench.\r\nPlease be aware that hierarchical data workbenches are currently in a early beta-state. This means certain functionalities you are used from non-hierarchical data workbench might not be supported yet. E.g.: different visualizations, export, or other functionalities or buttons.")]
		HIERARCHICAL_DWB_WARNING = 28,

		/// <summary>
		/// Has its own numeric value, distinct from SOL_ACTIVATE_DQR, so Enum.ToString, parsing
		/// and switch statements tell the two apart. A new member needs a number not already
		/// used here.
		/// </summary>
		[Description("The selected data action rules have been activated.")]
		SOL_ACTIVATE_DAR = 65,

		/// <summary>
		/// Has its own numeric value, distinct from SOL_DEACTIVATE_DQR, so the two names stay
		/// distinct once converted to uint.
		/// </summary>
		[Description("The selected data action rules have been deactivated.")]
		SOL_DEACTIVATE_DAR = 66,

		/// <summary>
		/// Numbering resumes at 29 after 65 and 66 are declared above. Enum.GetValues and GetNames
		/// sort by unsigned magnitude, so they list this member right after
		/// HIERARCHICAL_DWB_WARNING (28) and place the two data-action members last, after
		/// DataIsSaved (64). Source order therefore says nothing about numeric order.
		/// </summary>
		[Description("Paste operation is not supported due to difference in base classes.")]
		PASTE_NOT_ALLOWED = 29,

		[Description("Paste of Business Function entries is not allowed under the Class Settings System Content Repository node.")]
		BFENTRY_PASTE_NOT_ALLOWED = 30,

		[Description("Do you want to delete all views derived from this view too?")]
		EXPAND_REMOVE_PAGEITEM_DERIVED_OBJECTS = 31,

		[Description("Views derived from the entry to delete have been found")]
		EXPAND_REMOVE_PAGEITEM_DERIVED_OBJECTS_POPUPCAPTION = 32,

		[Description("Paste operation of calculated properties into not calculated property set and vice versa is not supported.")]
		PASTE_NOT_ALLOWED_DIFFERENT_PROP_SET = 33,

		[Description("The ADIF scheme '{0}' has been started.")]
		SchemeStarted = 34,

		[Description("The ADIF scheme '{0}' has been executed.")]
		SchemeFinished = 35,

		[Description("Your password has been changed successfully.")]
		PasswordModified = 36,

		/// <summary>
		/// C# accepts non-Latin letters in identifiers, so references must use exactly this
		/// spelling; its number 37 and its text behave like those of any other member.
		/// </summary>
		[Description("No data sources are available for the search.")]
		ДляПоискаНетДоступныхИсточниковДанных = 37,

		[Description("{0} Selected")]
		Rows_Selected = 38,

		[Description("{0} Rows")]
		Rows = 39,

		[Description("Partner Edition")]
		PartnerEdition = 40,

		[Description("Partner License")]
		Partner = 41,

		[Description("The unsaved changes have been saved.")]
		NotSavedChanges = 42,

		[Description("This function is not implemented.")]
		NotImplemented = 43,

		[Description("This object is not available for editing.")]
		InstanceIsNotForEditing = 44,

		[Description("The indicators have been re-evaluated.")]
		COM_MSG_IND_REVALUATED = 45,

		/// New messages of their own (no existing message says this), numbered on from 46.
		[Description("The class settings cannot be pasted here because they belong to another class.")]
		ClsSetInvalidClass = 46,

		[Description("This will replace the condition information used or attached. Do you want to continue?")]
		ThisWillReplaceTheConditionInformationUsedOrAttached = 47,

		[Description("The ADIF scheme '{0}' has been triggered for asynchronous execution.")]
		ACTIONAffected = 48,

		[Description("This operation cannot be undone. Do you want to continue?")]
		OperCanNotBeUndone = 49,

		[Description("Briritor must be restarted after the property hints have been loaded. Do you want to continue?")]
		RestartAfterPropertyHintsLoaded = 50,

		[Description("The selected objects have been deactivated.")]
		InstancesDeactivated = 51,

		[Description("The selected objects have been activated.")]
		InstancesActivitated = 52,

		[Description("The operation will be executed asynchronously by the ADIF scheme '{0}'. A message will be displayed in the Notifications panel when it has finished.")]
		AsyncCleanupOperationInfo = 53,

		[Description("The template file will be generated asynchronously. A message will be displayed in the Notifications panel when the file is ready for download.")]
		TempFileGeneratingAsync = 54,

		[Description("By adding a sub-element to your data workbench, you will turn it into a hierarchical data workbench. Do you want to continue?")]
		sbHierarchDataWorkbench = 55,

		[Description("{0} definitions successfully loaded.")]
		sbNumberOfLoadedDefs = 56,

		[Description("An entry of this type already exists. Would you like to replace it?")]
		MsgExpressionExist = 57,

		[Description("Would you like to replace the item?")]
		ReplaceItem = 58,

		[Description("Briritor cannot display the definition when you paste it into a class settings definition with another class name.")]
		AlfaCanNotDisplayTheDefinitionWhenYouPasteItInAClassSettingsDefinitionWithAnotherClassName = 59,

		[Description("Paste is not allowed: the definition belongs to another class.")]
		ZalsaLioTree_WarningInfoheritanceClass = 60,

		[Description("Paste is not allowed: user-defined entries cannot be pasted into the class settings of the System Content Repository.")]
		ZalsaLioTree_WarningInfoheritanceCDF = 61,

		[Description("Would you like to remove the translations fetched via the automated translation capability from all instances?")]
		QUESTION_REMOVE_AUTOSENTENCE = 62,

		[Description("Operation Finished. No results found.")]
		OPERATIONFINISHEDNORESULTS = 63,

		/// <summary>
		/// Ends the run that starts again at 29; since 65 and 66 are already taken above, the next
		/// unused number for a new AlfaInfo member is 67.
		/// </summary>
		[Description("The data has been saved.")]
		DataIsSaved = 64,
	}

	public enum AlfaLinkArrowSize
	{
		Small = 0,
		Middle = 1,
		Large = 2,
		ExtraLarge = 3,
	}

	public enum AlfaLinkArrowStyle
	{
		None = 0,
		Angle = 1,
		Triangle = 2,
		ColoredTriangle = 3,
		ArrowedTriangle = 4,
		ColoredArrowedTriangle = 5,
		Circle = 6,
		Square = 7,
		RelationOneToN = 8,
		Rhomb = 9,
		ColoredRhomb = 10,
		LeftAngle = 11,
		RightAngle = 12,
	}

	/// <summary>
	/// Follows the same layout as AlfaInfo: uint base, one Description text per member, NO_MESSAGE
	/// at 0. Numbering runs from 0 to 55 without a gap, so a cast from any number in that range
	/// yields a named member.
	/// </summary>
	[Serializable]
	public enum AlfaLog : uint
	{
		[Description("")]
		NO_MESSAGE = 0,

		[Description("The NotifyDataQualityRuleViolations job is running.")]
		ADIF_NOTIFYDATAQUALITYRULES_STARTED = 1,

		[Description("Rescan Violated Rules Function Started.")]
		ADIF_RESCANVIOLATEDRULES_STARTED = 2,

		[Description("Creating temporary table for emails.")]
		ADIF_TMP_EMAILS_TABLE = 3,

		[Description("Creating main temporary table to load findings.")]
		ADIF_TMP_FINDINGS_TABLE = 4,

		[Description("Reading responsible user data.")]
		ADIF_READING_USER_DATA = 5,

		[Description("Reading object image properties.")]
		ADIF_READING_OBJECTIMAGE = 6,

		[Description("Adding Row Number to temporary data.")]
		ADIF_ADD_ROWNUM = 7,

		[Description("Grouping Object Data Quality Findings per user.")]
		ADIF_GROUPFINDINGS = 8,

		[Description("Generating emails in temporary table.")]
		ADIF_GENERATE_EMAILS_TMP = 9,

		[Description("Rescan Violated Rules Execution Finished.")]
		ADIF_RESCANVIOLATEDRULES_FINISH = 10,

		[Description("Registering emails.")]
		ADIF_REGISTER_EMAILS = 11,

		[Description("Process is working...")]
		PROCESS_IS_WORKING = 12,

		[Description("Specified Min. Severity: {0}.")]
		SPECIFIED_SEVERITY = 13,

		[Description("Finished.")]
		ADIF_FINISHED = 14,

		/// <summary>
		/// Same text as PROCESS_IS_WORKING (12); only the number separates the two, so compare
		/// members, not their formatted text.
		/// </summary>
		[Description("Process is working...")]
		ADIF_PROCESS_WORKING = 15,

		[Description("Specified Class: {0}.")]
		ADIF_SPECIFIED_CLASS = 16,

		[Description("Specified Object: {0}.")]
		ADIF_SPECIFIED_OBJECT = 17,

		[Description("Specified Objects: {0}.")]
		ADIF_SPECIFIED_OBJECTS = 18,

		[Description("Specified Evaluation Type: {0}.")]
		ADIF_SPECIFIED_EVALUATION_TYPE = 19,

		[Description("Specified Indicator Type: {0}.")]
		ADIF_SPECIFIED_INDICATOR_TYPE = 20,

		[Description("Total computed indicators: {0}.")]
		ADIF_TOTAL_COMPUTED_INDICATORS = 21,

		[Description("The {0} job is running.")]
		ADIF_JOB_RUNNING = 22,

		[Description("Operation will be executed asynchronously.")]
		OPERATION_EXECUTED_ASYNCHRONOUSLY = 23,

		[Description("Consolidate computed values in DB...")]
		ADIF_CONSOLIDATE_COMPUTED_VALUES_DB = 24,

		[Description("Total instances to create: {0}.")]
		ADIF_INSTANCES_TO_CREATE = 25,

		[Description("Total instances to delete: {0}.")]
		ADIF_INSTANCES_TO_DELETE = 26,

		[Description("Total instances to update: {0}.")]
		ADIF_INSTANCES_TO_UPDATE = 27,

		[Description("Found computation rules not supported in pre-computation. The computation for these rules will be done by semantic reference and it would increase the final execution time.")]
		RESCAN_INDICATORS_FLEX_RULES_NOT_SUPPORTED = 28,

		/// <summary>
		/// Takes four arguments, {0} through {3}, each used once; passing only three to
		/// String.Format throws FormatException.
		/// </summary>
		[Description("Validating indicator type '{0}' ({1}) rule '{2}' ({3})")]
		RESCAN_INDICATORS_VALIDATING_RULEF = 29,

		[Description("Please review query defined for the indicator type '{0}' ({1}) rule '{2}' ({3})")]
		RESCAN_INDICATORS_REVIEW_RULE = 30,

		[Description("Issues found in the query definition.")]
		SCAN_IND_COMPUTATION_RULE_ISSUES_FOUND = 31,

		[Description("No issues found in the query definition.")]
		SCAN_IND_COMPUTATION_RULE_NO_ISSUES_FOUND = 32,

		[Description("Execution time {0} seconds.")]
		SCAN_IND_COMPUTATION_RULE_EXEC_TIME = 33,

		[Description("BASE parameter not defined in the rule query.")]
		SCAN_IND_COMPUTATION_RULE_BASE_NOT_DEFINED = 34,

		[Description("Warning: {0}")]
		WARNING = 35,

		[Description("Indicator type '{0}' ({1}) Rule '{2}' ({3})")]
		RESCAN_INDICATORS_VALIDATING_IND_MSG = 36,

		[Description("Issues found loading data in memory for: {0}. Please review the query defined in the computation rule. It is not supported in pre-computation.")]
		ADIF_INDICATORS_FLEX_LOADINGDATA = 37,

		[Description("Specified Rule List: {0}.")]
		ADIF_SPECIFIED_RULELIST = 38,

		[Description("Execute configuration migration scripts has been enabled. The update will migrate configurations.")]
		EXECUTE_10TO11_MIGRATION_SCRIPTS_MSG = 39,

		/// <summary>
		/// Three placeholders, with \r\n placing the rule query and the parsed query on lines of
		/// their own; AccessRightsRuleNotExecuted (43) uses the same layout and the same argument
		/// order.
		/// </summary>
		[Description("The query defined for rule '{0}' cannot be executed for multiple instances. The check will be done instance by instance.\r\nRule Query: {1}\r\nParsed Query: {2}")]
		RIGHTS_RULE_BATCH_NOT_SUPPORTED = 40,

		[Description("Error: {0}")]
		Error = 41,

		[Description("Errors found in the pre-computation of {0}")]
		FlexRuleComputationErrors = 42,

		[Description("The access rights rule '{0}' could not be executed for multiple instances. The check will be done instance by instance.\r\nRule Query: {1}\r\nParsed Query: {2}")]
		AccessRightsRuleNotExecuted = 43,

		/// <summary>
		/// Same four-placeholder shape as RESCAN_INDICATORS_VALIDATING_RULEF, so the same argument
		/// list fits both templates.
		/// </summary>
		[Description("Execution of indicator type '{0}' ({1}) rule '{2}' ({3}) failed")]
		ExecuteRuleFailed = 44,

		[Description("The following computation rules are not supported in pre-computation:")]
		RuleComputationErrors = 45,

		[Description("indicator type '{0}' ({1}) rule '{2}' ({3})")]
		RuleCmpMethodNotSupportForColumnName = 46,

		[Description("Indicator type '{0}' ({1}) rule '{2}' ({3}): the computation method is not supported in pre-computation.")]
		RuleCmpMethodNotSupport = 47,

		[Description("Total indicators to update: {0}.")]
		IndicatorsToUpdate = 48,

		[Description("Total indicators to delete: {0}.")]
		IndicatorsToDelete = 49,

		[Description("Total indicators to add: {0}.")]
		IndicatorsToAdd = 50,

		[Description("A request to evaluate the indicators has been created. It will be executed asynchronously.")]
		IndicatorsEvalRequestCreated = 51,

		[Description("Checking and refreshing computed indicators...")]
		CheckAndRefreshIndicators = 52,

		[Description("The rule was not executed because of an exception: {0}")]
		AccessRightsRuleNotExecutedBecauseOfException = 53,

		/// New messages of their own, numbered on from 54.
		[Description("Detected Min. Severity: {0}.")]
		DETECTED_NOTIFYATION_DQ_REGEXP = 54,

		/// <summary>
		/// Highest AlfaLog number; a new member continues at 56.
		/// </summary>
		[Description("Called from method {0}.")]
		CalledFromMethod = 55,
	}

	/// <summary>
	/// Numbers rise in steps of five from ERROR (5) to INFO (15), then jump to NONE (25) and
	/// continue to END (35), so a numeric comparison ranks ERROR lowest and END highest. No member
	/// is 0, so default(AlfaLogEntryType) is unnamed.
	/// </summary>
	public enum AlfaLogEntryType
	{
		ERROR = 5,
		WARNING = 10,
		INFO = 15,
		NONE = 25,
		BEGIN = 30,
		END = 35,
	}

	/// <summary>
	/// Uses the plain int base, unlike the two uint message catalogs. None is 0 and the numbers
	/// 1..9 have no gap, so every cast from 0 to 9 is defined.
	/// </summary>
	[Serializable]
	public enum AlfaNotificationText
	{
		[Description("")]
		None = 0,

		[Description("Download Excel File")]
		DCT_Download_Excel = 1,

		[Description("Download Staus Report")]
		DCT_Download_Status = 2,

		[Description("Download Log File")]
		JS_Download_Log = 3,

		[Description("The workflow step '{0}' has been assigned to you.")]
		WF_Step_Assigned = 4,

		[Description("Navigate to Worflow Step")]
		WF_Step_NavigationCaption = 5,

		/// <summary>
		/// Two placeholders: {0} fills the slot after "task" and {1} the slot after "for", so
		/// swapping the arguments swaps them in the text.
		/// </summary>
		[Description("The task {0} for {1} has been assigned to you.")]
		WF_Task_Assigned = 6,

		[Description("Today")]
		Today = 7,

		[Description("Past Due")]
		PastDue = 8,

		[Description("Open Object")]
		OPEN_OBJECT = 9,
	}

	/// <summary>
	/// The byte base type holds only the two values 0 and 1 here; Horizontal, at 0, is the default.
	/// </summary>
	public enum AlfaOrientation : byte
	{
		Horizontal = 0,
		Vertical = 1,
	}

	/// <summary>
	/// The byte base type caps values at 255. ReferenceArray (109) and StringArray (110) sit far
	/// above the scalar kinds, and 4, 6 and 17..108 remain unused for new members.
	/// </summary>
	public enum AlfaParamDefValueType : byte
	{
		Undefined = 0,
		Boolean = 1,
		Date = 2,
		DateTime = 3,
		Integer = 5,
		Real = 7,
		Reference = 8,
		String = 9,
		Text = 10,
		Time = 11,
		Email = 15,
		ReferenceArray = 109,
		StringArray = 110,
		/// New members: kinds of their own that the callers name and no existing member holds.
		CommandT = 12, LanguageT = 13, OLEDocT = 14, AlfaCrypt = 16,
	}

	/// <summary>
	/// Out is 0 in a [Flags] enum, so value.HasFlag(AlfaPointPosition.Out) is true for every value;
	/// testing for Out needs == instead. Inside | Border gives 3, which ToString prints as "Inside,
	/// Border".
	/// </summary>
	[Flags]
	public enum AlfaPointPosition : byte
	{
		Out = 0,
		Inside = 1,
		Border = 2,
	}

	/// <summary>
	/// Numbers run from 0 to 16 without gaps, with Undefined at 0 as the default.
	/// </summary>
	public enum AlfaPresentationType
	{
		Undefined = 0,
		DataSet = 1,
		Matrix = 2,
		Gantt = 3,
		Diagram = 4,
		BarChart = 5,
		PieChart = 6,
		LineChart = 7,
		RadarChart = 8,
		PortfolioChart = 9,
		GaugeChart = 10,
		HtmlPage = 11,
		TreeDiagram = 12,
		GalleryDiagram = 13,
		DesignTree = 14,
		Calendar = 15,
		DataTable = 16,
	}

	/// <summary>
	/// None is 0, so an unset converter type reads as None.
	/// </summary>
	public enum AlfaPropGridConverterTypes
	{
		None = 0,
		ColorConverter = 1,
		FontNameConverter = 2,
	}

	/// <summary>
	/// Up to 39 the numbers have no gaps. From there on they are sparse (40-42, 46-50, 54, 57-63
	/// and others are unused), so a numeric loop over the range meets undefined values; use
	/// Enum.GetValues instead. None is 0 and is the default.
	/// </summary>
	public enum AlfaPropGridEditorTypes
	{
		None = 0,
		Custom = 1,
		TextEditor = 2,
		ValueEditor = 3,
		MMTagEditor = 4,
		MMWorkspaceSelector = 5,
		MMDeployEditor = 6,
		MMConfigEditor = 7,
		PropTypeInfoEditor = 8,
		PropAnonymInfoEditor = 9,
		AQLEditor = 10,
		AQLEditorNoInstruction = 11,
		SQLEditor = 12,
		SQLEditorNoInstructions = 13,
		ColorEditor = 14,
		FontNameEditor = 15,
		ByteEnumEditor = 16,
		SelectIconDlg = 17,
		SelectLargeIconDlg = 18,
		SelectFreeIconDlg = 19,
		SelectOriginalImagesDlg = 20,
		SelectSvgImagesDlg = 21,
		IconSelector = 22,
		CheckObjectsDlg = 23,
		OrderObjectsDlg = 24,
		OpenFileDialog = 25,
		NameValueEditor = 26,
		ControlSourceEditor = 27,
		ViewSchemeEditor = 28,
		CollectionEditor = 29,
		ViewSourceEditor = 30,
		ConditionUseEditor = 31,
		ConditionsUseEditor = 32,
		ActionsUseEditor = 33,
		PropAutoTrInfoEditor = 34,
		ClassLocalSettingsEditor = 35,
		LicenseTemplateParameterEditor = 36,
		FolderBrowserDialog = 37,
		PropGroupSelector = 38,
		CheckObjectsWithSortDlg = 39,
		ButtonIcon = 43,
		FileUpload = 44,
		etDropDownList = 45,
		TransBlockEndContextDefTool = 51,
		TransBlockDefTool = 52,
		TransBlockArrayDefTool = 53,
		TabStripCollectionDefTool = 55,
		SummaryValuesCollectionDefTool = 56,
		MultifieldValusCollectionDefTool = 64,
		HttpClientFormFieldItemCollection = 71,
		EnumEdit = 73,
		DatasourceDefTool = 76,
		DatasourceDefSpec = 77,
		DTDatasourceDefTool = 78,
		ControlsCollectionDefTool = 79,
		ButtonBorders = 88,
		AlfaValueImageSelectionEdit = 91,
		AlfaStrArray = 92,
		AlfaObjRefEdit = 93,
		AlfaObjIdListEdit = 94,
		AlfaListImageSelectionEdit = 95,
		AlfaFaceImageSelectionEdit = 97,
		AlfaDecorationImageSelectionEdit = 98,
	}

	/// <summary>
	/// The byte base type holds the values 0..4; None, at 0, is the default when no port is set.
	/// </summary>
	public enum AlfaRectanglePort : byte
	{
		None = 0,
		Left = 1,
		Right = 2,
		Top = 3,
		Bottom = 4,
	}

	/// <summary>
	/// No member is 0, so default(AlfaRenderFormat) names nothing and ToString prints "0". The
	/// numbers 5-7 are unused between WordXml and Png.
	/// </summary>
	public enum AlfaRenderFormat
	{
		Xml = 1,
		Html = 2,
		PDF = 3,
		WordXml = 4,
		/// New members: kinds of their own that the callers name and no existing member holds.
		Png = 8,
	}

	/// <summary>
	/// Positive is 0 and is therefore the value of an unassigned result.
	/// </summary>
	public enum AlfaRuleResultType
	{
		Positive = 0,
		Negative = 1,
	}

	/// <summary>
	/// Profile is 0, so an unset value reads as Profile.
	/// </summary>
	public enum AlfaShowType {
		Profile = 0,
		Preview = 1,
		MandateProfile = 2,
		MandatePreview = 3,
	}

	/// <summary>
	/// NotVisible is 0, so default(AlfaUIBehaviourTypes) is NotVisible, not the member named
	/// Default, which is 3.
	/// </summary>
	public enum AlfaUIBehaviourTypes : byte
	{
		NotVisible = 0,
		VisibleNotExecutable = 1,
		VisibleExecutable = 2,
		Default = 3,
	}
}
