/*
 * Gives each UI text key an English display string through a System.ComponentModel
 * DescriptionAttribute, which code reads from the member's field by reflection. The enum is
 * int-based. The first members take their values by position from 0, the members from Save on
 * carry explicit numbers from 196, and a closing group assigns earlier members to new names, so
 * two names share one value. Many strings are written out again under several members, and each
 * copy is its own attribute, so editing one leaves the others unchanged. Texts with {0}, {1} or
 * {2} are composite format strings, and callers supply the arguments in that order.
 */
namespace QuanoLix
{
    using System;
    using System.ComponentModel;

    /// <summary>
    /// No member above Save has an explicit value, so each positional member's number depends on
    /// how many members come before it. Inserting, removing or reordering one shifts all later
    /// positional values and changes the meaning of any integer already stored or sent for them.
    /// </summary>
    [Serializable]
    public enum AlfaUIControlTexts
    {
        /// <summary>
        /// Update is 0, the enum's default value, so an unassigned field or
        /// default(AlfaUIControlTexts) stands for Update and shows the text Update.
        /// </summary>
        [Description("Update")]
        Update,

        [Description("Upload Picture")]
        UploadPicture,

        [Description("User Settings")]
        UserSettings,

        /// <summary>
        /// UserPersonalInfo is 3 by position; GettingRegistered near the end is set to it and
        /// therefore also equals 3.
        /// </summary>
        [Description("Personal Info")]
        UserPersonalInfo,

        [Description("System Preferences")]
        SystemPreferences,
        [Description("Default User Profile")]
        DefaultUserProfile,

        /// <summary>
        /// DefaultUserProfile (5) and DefaultUserProfileHint (6) form a label and its longer help
        /// text; the same sentence is written again for ProfileMessage (236) and HintProfile (263).
        /// </summary>
        [Description("User profile that opens per default on login.")]
        DefaultUserProfileHint,

        [Description("Animated Visualizations")]
        AnimatedVisualizations,

        /// <summary>
        /// AnimatedVisualizationsHint (8) has the same sentence as AnimationsInfo (327), and
        /// AnimatedVisualizations (7) has the same caption as Animations (328).
        /// </summary>
        [Description("Select the checkbox if the visualization of business graphics shall be animated.")]
        AnimatedVisualizationsHint,

        [Description("User Personal Settings")]
        UserPersonalSettings,

        [Description("Change Password")]
        ChangePassword,
        [Description("Change Email Address")]
        ChangeEmailAddress,

        /// <summary>
        /// The &lt;UserName&gt; in this text is plain characters, not a {0}-style placeholder, so
        /// string.Format leaves it in place; the text has no braces to format.
        /// </summary>
        [Description("If you select this checkbox, the user must change his/her password during the first login. The user can subsequently change his/her password as needed by means of the Change Password functionality in the <UserName> menu.")]
        ChangePasswordHint,

        [Description("Picture")]
        Picture,

        [Description("Profile Picture")]
        ProfilePicture,

        /// <summary>
        /// PictureHint is 15, a value TestDownloadProfilePicture also takes; the file types and the
        /// 16 KB size named in the sentence are only text, and nothing in this enum checks them.
        /// </summary>
        [Description("Click the arrow to upload a picture to Briritor. The picture can be in GIF, PNG, or JPG formats and may not be larger than 16 KB.")]
        PictureHint,

        [Description("Notification Settings")]
        NotificationSettings,

        [Description("Language and Regional Settings")]
        LanguageRegionalSettings,

        [Description("Languages")]
        Languages,
        //Content Repository
        [Description("Hide Page")]
        CARemovePage,
        [Description("Show/Hide Page")]
        CAShowHidePage,
        [Description("Add Current Page to Content Repository")]
        CAAddPageToContRep,

        [Description("Restore Content Page")]
        CARestore,
        [Description("Reset Layout")]
        CAResetLayout,

        [Description("Hide View")]
        CARemoveItem,

        [Description("Save as Default")]
        CASaveAsAdminDefault,

        [Description("Save Changes")]
        CA_SaveExpand,

        [Description("Sync Product Changes")]
        CASyncProductChanges,

        //BookMark Strings
        [Description("This will delete {0} items.")]
        BookMarkMultipleDeleteMessage,

        /// <summary>
        /// BookMarkMultipleDeleteMessage above takes the item count as {0}, so 3 gives This will
        /// delete 3 items.; this single-item message has no placeholder.
        /// </summary>
        [Description("Are you sure you want to delete?")]
        BookMarkDeleteMessage,

        /// <summary>
        /// The adjacent literals are joined into one constant at compile time, as attribute
        /// arguments must be constants. {0} receives the caption and {1} the view. Each \r\n
        /// becomes a real carriage return and line feed, and the &lt;b&gt; tags and surrounding
        /// spaces stay as plain text.
        /// </summary>
        [Description("The favorite that you are trying to navigate to no longer exists: " +
           " \r\n " +
           " \r\n <b>Caption: {0} </b>" +
           "\r\n <b>View: {1}</b> " +
           " \r\n " +
           " \r\n Please create a new favorite to the target view. " +
           " \r\n Click Delete to remove the favorite or click OK to keep it.")]
        BookMarkNotFound,

        [Description("Manage Favorites")]
        ManageFavorites,

        /// <summary>
        /// These three error texts return at 208 to 210 as err_NotAValueControl,
        /// err_NoPropertyForValueControl and err_NoInstanceAssociated, with the same or nearly the
        /// same wording; the two groups are separate values and separate strings.
        /// </summary>
        [Description("View base reference was not set for a view with value controls.")]
        ViewBaseReferenceNotSetForViewWithValueControls,

        [Description("Property Name was not set for a value control.")]
        PropertyNameWasNotSetForValueControl,

        [Description("The control is not Value Control")]
        ControlIsNotValueControl,

        [Description("Current Password")]
        CurrentPassword,

        [Description("Email")]
        Email,

        /// <summary>
        /// Three literals make up this one sentence; the leading spaces on the second and third
        /// pieces keep the words apart after joining.
        /// </summary>
        [Description("Enter your email address. The email address is necessary for notification emails sent" +
                       " in the context of various Briritor functionalities including, for example," +
                       " assignments and monitors.")]
        EmailHint,

        /// <summary>
        /// The apostrophe in user’s is the typographic ’ character, as in ConfirmNewPasswordHint
        /// below, so a text search with a plain ' does not find it.
        /// </summary>
        [Description("Enter the user’s current password.")]
        CurrentPasswordHint,

        [Description("New Password")]
        NewPassword,

        [Description("Enter a new password for the user.")]
        NewPasswordHint,

        [Description("Confirm New Password")]
        ConfirmNewPassword,

        [Description("Reenter the user’s new password.")]
        ConfirmNewPasswordHint,

        [Description("Responsible User")]
        ResponsibleUser,

        [Description("Authorized User")]
        AuthorizedUser,

        [Description("Navigate to Resolution")]
        NavigateToResolution,

        [Description("Object ID")]
        ObjectID,

        [Description("ID")]
        ID,

        [Description("Data Quality Rule ID")]
        RuleID,

        [Description("Object")]
        Object,

        [Description("Asset")]
        Asset,

        [Description("Severity")]
        Severity,

        [Description("Responsibility")]
        Responsibility,

        [Description("Data Quality Rule")]
        DataQualityRule,

        [Description("Resolution Hint")]
        ResolutionHint,

        [Description("Resolution")]
        ResolutionCaption,

        [Description("Object Image")]
        ObjectImage,

        [Description("Finding Reference")]
        FindingReference,

        [Description("here")]
        HereLink,
        [Description("Name")]
        Name,

        [Description("Structure")]
        StructureColumnsButton,
        /// <summary>
        /// This sentence is also the text of SelectedColumnsAndOrder (221) and NameWithParam (248).
        /// NameWithParam has no placeholder, so formatting it with arguments returns the sentence
        /// unchanged, because string.Format ignores extra arguments.
        /// </summary>
        [Description("Turn the toggle on to display the column in the dataset. Drag and drop the column entries to reorder the columns in the dataset.")]
        StructureDsColumnsSubCaption,
        [Description("Structure Columns")]
        StructureColumnsSubviewCaption,

        [Description("Data Quality Settings")]
        DataQualitySettings,

        [Description("Create New Report Folder...")]
        NewReportFolder,

        [Description("Associate Report...")]
        AssociateReport,

        [Description("Data Workbench Configured Report Groups")]
        DataWorkbenchExtensionGroups,

        [Description("System Content Repository")]
        SystemContentRepository,

        [Description("Property Groups")]
        PropertyGroups,

        [Description("Add New Group")]
        AddNewGroup,

        /// <summary>
        /// CurrentThemeHint (71) and UISkin_Hint (218) carry the same sentence, except that one
        /// writes Theme and the other theme.
        /// </summary>
        [Description("Current Theme")]
        CurrentTheme,

        [Description("UI Theme loaded per default on login.")]
        CurrentThemeHint,

        [Description("User Interface Themes")]
        UIThemeRootNode,

        [Description("User Interface Groups")]
        UIGroupRootNode,

        /// <summary>
        /// UI_Create_New_Theme through UI_Update_ThemeStyleGroupAttribute take 74 to 81 by
        /// position, following UIThemeRootNode (72) and UIGroupRootNode (73).
        /// </summary>
        [Description("Create New Theme")]
        UI_Create_New_Theme,

        [Description("Create New Style Group")]
        UI_Create_New_StyleGroup,

        [Description("Create Style Attribute")]
        UI_Create_StyleAttribute,
        [Description("Create Default Attributes")]
        UI_Create_Default_Attributes,

        [Description("Add Style Group")]
        UI_Add_StyleGroup,

        [Description("Set as Default Theme")]
        UI_Set_DefaultTheme,
        [Description("Set as Customer Configurable")]
        UI_Set_CustomerConfigurable,
        [Description("Update Group Attributes")]
        UI_Update_ThemeStyleGroupAttribute,
        [Description("Visualize")]
        Visualize,

        [Description("Matrix Report")]
        MatrixReport,

        [Description("Display the data as a Matrix report.")]
        MatrixReportHint,

        [Description("Data Table")]
        DataTable,

        [Description("Gantt Chart")]
        GanttChart,

        [Description("Portfolio Chart")]
        PortfolioReport,

        [Description("Portfolio Chart Settings")]
        PortfolioReportSettings,

        [Description("Card Settings")]
        CardSettings,

        [Description("Data Quality")]
        DataQuality,

        [Description("Business Charts")]
        BusinessCharts,

        [Description("Bar Chart")]
        BarChart,

        [Description("Line Chart")]
        LineChart,

        [Description("Pie Chart")]
        PieChart,

        [Description("Radar Chart")]
        RadarChart,

        [Description("Area Chart")]
        AreaChart,

        [Description("Doughnut Chart")]
        DoughnutChart,

        [Description("Business Chart Settings")]
        BusinessChartSettings,

        [Description("Gantt Settings")]
        GanttSettings,

        /// <summary>
        /// KanbanSettings is 100 and shows Matrix Settings; the text, not the member name, is what
        /// a user sees.
        /// </summary>
        [Description("Matrix Settings")]
        KanbanSettings,

        [Description("Add to Content Repository")]
        AddToContentRepository,

        /// <summary>
        /// Save Changes is the text of CA_SaveExpand (26), UpdateContentItem (102) and
        /// SaveExpandChanges (204), three separate values.
        /// </summary>
        [Description("Save Changes")]
        UpdateContentItem,

        [Description("Content Repository")]
        ContentRepository,

        [Description("Manage Content on Page")]
        AddContent,

        [Description("View Name")]
        ViewName,

        [Description("Creator")]
        Creator,

        [Description("Configuration Name")]
        ConfigName,

        [Description("Description")]
        Description,

        /// <summary>
        /// UIItem (109) shows Value Color, as does FormUsersEdit_UIItem (267). The Card members
        /// after it have twins in the 270s and 290s, such as FormDashSettings_TypeOfAction and
        /// DW_POPUP_CARDGROUPINGOPERATION for Grouping Operation.
        /// </summary>
        [Description("Value Color")]
        UIItem,
        [Description("Grouping Operation")]
        CardGroupingOperation,
        [Description("Unit")]
        CardUnit,
        [Description("Use Default Currency As Unit")]
        CardUseDefaultCurrencyAsUnit,
        [Description("Grouping Operation Column")]
        CardGroupingCol,
        [Description("Grouping Filter")]
        CardGroupingFilter,

        [Description("Configuration Type")]
        ConfigurationType,

        [Description("Show/Hide Page Items")]
        ShowHidePageItems,

        /// <summary>
        /// This text takes three arguments in order; formatting it with objects, errors and 5 gives
        /// Number of objects with errors: 5. DataQualityCaptionNumberOfObjects (288) carries the
        /// same format.
        /// </summary>
        [Description("Number of {0} with {1}: {2}")]
        DataQualityText,

        [Description("All")]
        All,

        /// <summary>
        /// EmptyValueText (119) and Empty (168) both show Empty, while EmptyValue (198) shows Not
        /// Applicable, so these similar names do not share a text.
        /// </summary>
        [Description("Empty")]
        EmptyValueText,

        [Description("Matrix Visualization Settings")]
        MatrixReportVisualizationSettings,

        [Description("Object")]
        ObjectColumn,

        [Description("Graphic Views")]
        Views,

        [Description("KPI/Metrics")]
        KPIMetrics,

        [Description("Attribute Groups")]
        AttributeGroups,

        [Description("Content Areas")]
        ContentAreas,

        [Description("Business Functions")]
        BusinessFunctions,

        [Description("Data Workbenches")]
        DataWorkbenches,

        [Description("Categorized Visual Item")]
        CategorizedVisualItem,

        [Description("My Content Items")]
        MyContentItems,

        [Description("Data Quality Findings")]
        DataQualityFindings,

        [Description("Card")]
        Card,

        [Description("Title")]
        Title,

        [Description("Mandatory Data")]
        MandatoryData,

        [Description("Additional Data")]
        AdditionalData,

        /// <summary>
        /// {0} is appended after Create New, so Order gives Create New Order;
        /// CONTROLCAPTION_MAKE_NEW (312) has the same format.
        /// </summary>
        [Description("Create New {0}")]
        CreateNew,

        [Description("Click to navigate")]
        ClickToNavigate,

        [Description("Click to navigate to {0}")]
        ClickToNavigateTo,

        [Description("Create {0}")]
        CreateInstanceHint,

        [Description("Rescan Indicators")]
        RescanIndicators,

        /// <summary>
        /// {0} can take a duration that is already formatted: TotalHours with 2 gives 2 hours, and
        /// this text then gives (2 hours since last indicator update).
        /// </summary>
        [Description("({0} since last indicator update)")]
        LastRescanIndicatorTooltip,

        /// <summary>
        /// Both long forms, TotalHours and TotalMinutes, keep the plural for any count, so 1 gives
        /// 1 hours. The short forms {0} h and {0} min are hours (203) and minutesSingular (202).
        /// </summary>
        [Description("{0} hours")]
        TotalHours,

        [Description("{0} minutes")]
        TotalMinutes,

        [Description("Restore Content Item")]
        RestoreContentItem,

        [Description("Export All Icons *.svg")]
        ExportAllIconsSVG,

        [Description("Export Selected Icon *.svg")]
        ExportSelectedIconSVG,

        [Description("Add Graphic View Item")]
        AddGraphicViewItem,

        [Description("Add Categorized Visual Item")]
        AddCategorizedVisualItem,

        [Description("Add Business Function Item")]
        AddBusinessFunctionItem,

        [Description("Select View")]
        SelectView,

        [Description("Select Categorized Visual Item")]
        SelectCategorizedVisualItem,

        [Description("Select Business Function")]
        SelectBusinessFunction,

        [Description("Add Property Group Item")]
        AddPropertyGroupItem,

        /// <summary>
        /// AuditEventColCaption through RelationColCaption take 153 to 158 by position.
        /// </summary>
        [Description("Audit Event")]
        AuditEventColCaption,

        [Description("Audit User")]
        AuditUserColCaption,

        [Description("Audit Time")]
        AuditTimeColCaption,

        [Description("Relation From")]
        RelationFromColCaption,

        [Description("Relation To")]
        RelationToColCaption,

        [Description("Relation")]
        RelationColCaption,

        [Description("Mandate Mask")]
        MandateMaskCaption,

        [Description("Rich Text")]
        RichText,

        [Description("Add New Page")]
        AddPage,

        [Description("Delete Page...")]
        DeletePage,

        [Description("Page Caption")]
        PageCaption,

        [Description("New Page")]
        NewPage,

        [Description("Edit Page Details")]
        EditPage,

        [Description("Navigate to view more information.")]
        NavigateViewMore,

        /// <summary>
        /// BlankValues (167) shows (Blanks), the same text as CONTROL_EMPTY_AND_BLANK (311), and
        /// differs from Empty just below.
        /// </summary>
        [Description("(Blanks)")]
        BlankValues,

        [Description("Empty")]
        Empty,

        /// <summary>
        /// The same sentence is stored again as MsgDataUnavailableForDisplaying (252).
        /// NoDataToDisplayPlaceHolderReadOnly below and NoData (244) share the shorter No data to
        /// display.
        /// </summary>
        [Description("No data is available to display. It may be that either no data is defined, filters are set that hide the data, or a mandatory filter is not set.")]
        NoDataToDisplayText,

        [Description("To display data, click the local filter for the view and click Update.")]
        NoDataToDisplayTextReportNotExecuted,

        [Description("No data to display")]
        NoDataToDisplayPlaceHolderReadOnly,

        [Description("Properties")]
        Properties,

        [Description("Calculated Properties")]
        CalculatedProperties,

        [Description("Class Operations")]
        ClassOperations,

        [Description("Button Operations")]
        ButtonOperations,

        [Description("Presentation Objects")]
        PresentationObjects,

        [Description("PNG")]
        ExportPNG,

        [Description("SVG")]
        ExportSVG,

        [Description("Export Page")]
        ExportPage,

        [Description("Card Template")]
        CardTemplate,
        [Description("Score")]
        Score,

        [Description("Edit Dependency")]
        EditDependencies,

        /// <summary>
        /// IsAnyOf is 183 and IsNoneOf is 184, while their twins reverse the order:
        /// IsNoneOfFilterOperationCaption is 257 and IsAnyOfFilterOperationCaption is 258.
        /// </summary>
        [Description("Is any of")]
        IsAnyOf,

        [Description("Is none of")]
        IsNoneOf,

        [Description("Class")]
        Class,

        [Description("Contract Deliverable")]
        ContractDeliverable,

        [Description("Reports")]
        Reports,

        [Description("Graphic Reports")]
        StandardReports,

        [Description("Editors")]
        Editors,

        [Description("CustomEditors")]
        CustomEditors,

        [Description("No data quality rule violations")]
        NoDQRViolations,

        [Description("Close and Continue as Guided Editing")]
        CloseAndContinueAsGuidedEditing,

        [Description("Data Entry View")]
        GuidedDataView,

        [Description("Configure Buttons")]
        Design_POSettings,

        /// <summary>
        /// This last positional member is 195, and Save below is set to 196, so the numbering runs
        /// on. One more member inserted anywhere above would make this one 196 too; C# accepts that
        /// and turns the two into aliases of one value.
        /// </summary>
        [Description("Briritor Public Favorites")]
        BriritorPublicFavorites,

        /// <summary>
        /// From Save on, each member has its own explicit number, so these values stay put when
        /// positional members are added or moved. Save and SUBMIT (200) both show Save.
        /// </summary>
        [Description("Save")]
        Save = 196,

        [Description("Last Updated")]
        LastUpdated = 197,

        [Description("Not Applicable")]
        EmptyValue = 198,

        [Description("Update Content")]
        UpdateContentText = 199,

        [Description("Save")]
        SUBMIT = 200,

        /// <summary>
        /// {0} can take a short duration such as minutesSingular with 5, giving (metrics calculated
        /// 5 min ago).
        /// </summary>
        [Description("(metrics calculated {0} ago)")]
        sCalculatedMetrics = 201,

        [Description("{0} min")]
        minutesSingular = 202,

        [Description("{0} h")]
        hours = 203,

        [Description("Save Changes")]
        SaveExpandChanges = 204,

        [Description("Recently Added")]
        RecentlyAdded = 205,

        /// <summary>
        /// NotApply_446 is 206, not the number in its name, and shows Not Applicable like
        /// EmptyValue (198).
        /// </summary>
        [Description("Not Applicable")]
        NotApply_446 = 206,

        [Description("Caption")]
        strCaption = 207,

        [Description("The control is not a value control.")]
        err_NotAValueControl = 208,

        [Description("Property name was not set for a value control.")]
        err_NoPropertyForValueControl = 209,

        [Description("View base reference was not set for a view with value controls.")]
        err_NoInstanceAssociated = 210,

        /// <summary>
        /// OK is the text of btnOk (211), Button_OkText (316) and ACCEPT (337).
        /// </summary>
        [Description("OK")]
        btnOk = 211,

        [Description("View Layout")]
        ViewLayout = 212,

        [Description("User Preferences")]
        UserPreferences = 213,

        /// <summary>
        /// UserInfo (214) shows User Settings, the same text as the positional UserSettings (2).
        /// </summary>
        [Description("User Settings")]
        UserInfo = 214,

        [Description("Email Address")]
        UserEMail = 215,

        [Description("Profile Picture")]
        UserAvatar = 216,

        [Description("Unit")]
        UNIT = 217,

        [Description("UI theme loaded per default on login.")]
        UISkin_Hint = 218,

        [Description("Card Settings")]
        UICRCARD_POPUPTITLE = 219,

        [Description("Theme")]
        Theme = 220,

        [Description("Turn the toggle on to display the column in the dataset. Drag and drop the column entries to reorder the columns in the dataset.")]
        SelectedColumnsAndOrder = 221,

        [Description("Select the visual theme of the user interface.")]
        SelectTheVisualTheme = 222,

        [Description("Select the Interface Language")]
        SelectTheInterfaceLanguage = 223,

        [Description("Select Columns to Display")]
        SelectColumnToDisplay = 224,

        [Description("Use Default Currency As Unit")]
        SCPreview_DefaultCurrencyAsUnit = 225,

        [Description("Card Template")]
        SCPreview_CardTemplate = 226,

        [Description("Retype your new password and press the Save button.")]
        RetypeYourNewPasswordAndPressTheSaveButton = 227,

        [Description("Retype Password")]
        RetypePassword = 228,

        [Description("Restore Page")]
        RestoreCAEndUserPage = 229,

        [Description("Restore Content Page")]
        RestoreCAContentPage = 230,

        [Description("Resolution")]
        Resolution = 231,

        [Description("Reports")]
        ReportsSection = 232,

        [Description("Radar Chart")]
        RadarChartType = 233,

        [Description("Radar")]
        Radar = 234,

        [Description("Attribute Groups")]
        PropGroupSection = 235,

        [Description("User profile that opens per default on login.")]
        ProfileMessage = 236,

        [Description("Profile")]
        Profile = 237,

        [Description("Pie Chart")]
        PieChartType = 238,

        [Description("Pie")]
        Pie = 239,

        /// <summary>
        /// Password (240) shows New Password, the same text as NewPassword (39) and
        /// DefineNewPassword. OldPassword (242) and CurrentPassword (35) use different words for
        /// the old one.
        /// </summary>
        [Description("New Password")]
        Password = 240,

        [Description("Page Name")]
        PageName = 241,

        [Description("Old Password")]
        OldPassword = 242,

        [Description("No violations")]
        NoViolations = 243,

        [Description("No data to display")]
        NoData = 244,

        [Description("Add New Page")]
        NewCAEndUserPage = 245,

        [Description("Navigate to the selected object to view more information.")]
        NavigateTooltip = 246,

        [Description("Navigate to Resolution")]
        NavResolution = 247,

        [Description("Turn the toggle on to display the column in the dataset. Drag and drop the column entries to reorder the columns in the dataset.")]
        NameWithParam = 248,

        [Description("My Personal Details")]
        MyPersonalDetails = 249,

        [Description("My Content Items")]
        MyContentItemsMenuCaption = 250,

        [Description("The report has not been executed yet. Press Yes to execute the report and display its data.")]
        MsgPressYesToExecuteReport = 251,

        [Description("No data is available to display. It may be that either no data is defined, filters are set that hide the data, or a mandatory filter is not set.")]
        MsgDataUnavailableForDisplaying = 252,

        [Description("Maximum Severity")]
        MaximumSeverity = 253,

        [Description("Line Chart")]
        LineChartType = 254,

        [Description("Line")]
        Line = 255,

        [Description("Language")]
        Language = 256,

        [Description("Is none of")]
        IsNoneOfFilterOperationCaption = 257,

        [Description("Is any of")]
        IsAnyOfFilterOperationCaption = 258,

        [Description("Involved Objects from Different Classes")]
        InvolvedObjectsFromDifferentClasses = 259,

        [Description("KPI/Metrics")]
        IndicatorSection = 260,

        [Description("Import View")]
        ImportThisView = 261,

        [Description("Click the arrow to upload an image of your choice as your profile picture.")]
        ImageOfYourChoice = 262,

        [Description("User profile that opens per default on login.")]
        HintProfile = 263,

        [Description("Languages")]
        GroupBox_Languages = 264,

        [Description("System Preferences")]
        GrbSystemPreferences = 265,

        [Description("Unit")]
        FormUsersEdit_Unit = 266,

        [Description("Value Color")]
        FormUsersEdit_UIItem = 267,

        [Description("Title")]
        FormMain_AlarmTitle = 268,

        [Description("Description")]
        FormLoginSettings_Description = 269,

        [Description("Grouping Operation")]
        FormDashSettings_TypeOfAction = 270,

        [Description("Grouping Filter")]
        FormAlarmsSettings_Filter = 271,

        [Description("Grouping Operation Column")]
        FormAlarmsSettings_Column = 272,

        /// <summary>
        /// A one-line form of BookMarkNotFound (30), with the same argument order, {0} caption then
        /// {1} view, and no line breaks or &lt;b&gt; tags.
        /// </summary>
        [Description("The favorite that you are trying to navigate to no longer exists. Caption: {0}, View: {1}. Do you want to delete the favorite?")]
        FavoriteItemMissing = 273,

        [Description("Export This View")]
        ExportThisView = 274,

        [Description("Export All Views")]
        ExportAllThisViews = 275,

        [Description("Expand View")]
        ExpandView = 276,

        [Description("Enter your old password and press the Save button.")]
        EnterYourOldPasswordAndPressTheSaveButton = 277,

        [Description("Enter your new password and press the Save button.")]
        EnterYourNewPasswordAndPressTheSaveButton = 278,

        [Description("Enter a new valid email address and press the Save button.")]
        EnterANewValidEmpleadoAndPressTheSaveButton = 279,

        [Description("Edit")]
        Edit = 280,

        [Description("Doughnut Chart")]
        DoughnutChartType = 281,

        [Description("Doughnut")]
        Doughnut = 282,

        [Description("Delete Page")]
        DeleteCAEndUserPage = 283,

        /// <summary>
        /// {1} sits directly between the two sentences with no space, so the second argument is the
        /// only separator; 3 and a line break give two lines. DWBBookmarksMsgDeleteMultipleGroups
        /// (294) uses the same format.
        /// </summary>
        [Description("This will delete {0} items.{1}Are you sure you want to delete?")]
        DeleteBookmarkObjectsConfirmation = 284,

        [Description("Are you sure you want to delete this item?")]
        DeleteBookmarkObjectConfirmation = 285,

        [Description("New Page")]
        DefaultEmptyPageName = 286,

        [Description("Data Workbenches")]
        DataWorkbenchesSection = 287,

        [Description("Number of {0} with {1}: {2}")]
        DataQualityCaptionNumberOfObjects = 288,

        /// <summary>
        /// Its wording, with Measurement Unit, differs from CardUseDefaultCurrencyAsUnit (112) and
        /// SCPreview_DefaultCurrencyAsUnit (225).
        /// </summary>
        [Description("Use Default Currency As Measurement Unit")]
        DW_POPUP_USEDEFAULTCURRENCYASMEASUREMENTUNIT = 289,

        [Description("Card Template")]
        DW_POPUP_CARDTEMPLATE = 290,

        [Description("Grouping Operation")]
        DW_POPUP_CARDGROUPINGOPERATION = 291,

        [Description("Grouping Filter")]
        DW_POPUP_CARDGROUPINGFILTER = 292,

        [Description("Are you sure you want to delete the selected item?")]
        DWBBookmarksMsgDeleteOnlyGroup = 293,

        [Description("This will delete {0} items.{1}Are you sure you want to delete?")]
        DWBBookmarksMsgDeleteMultipleGroups = 294,

        [Description("Customize Columns")]
        CustomizeColums = 295,

        [Description("Current Profile")]
        CurrentProfile = 296,

        [Description("Manage Content on Page")]
        ContentArea_Buttons_AddContent_Dialog_Title = 297,

        [Description("Content Areas")]
        ContentAreaSection = 298,

        [Description("Page Caption")]
        ContentAreaPageCaption = 299,

        [Description("Change Email")]
        ChangeEmail = 300,

        [Description("Categorized Visual Items")]
        CategorizedVisualItemsSection = 301,

        [Description("Configure Buttons")]
        Caption_POSettings = 302,

        [Description("Theme")]
        CaptionTheme = 303,

        [Description("Profile")]
        CaptionProfile = 304,

        [Description("Object")]
        CaptionObjectDataSet = 305,

        [Description("Manage Content on Page")]
        CaptionContentAreaAddConetnt = 306,

        [Description("Content Area Page")]
        CaPo_ContentArea_Tab_CAPO = 307,

        [Description("Page Caption")]
        CaPo_ContentArea_CAPOCaption = 308,

        [Description("Additional Data")]
        CONTROL_OPTIONALPROPERTIES = 309,

        [Description("Mandatory Data")]
        CONTROL_MANDATORYPROPERTIES = 310,

        [Description("(Blanks)")]
        CONTROL_EMPTY_AND_BLANK = 311,

        [Description("Create New {0}")]
        CONTROLCAPTION_MAKE_NEW = 312,

        [Description("Color")]
        COLOR = 313,

        [Description("Available Columns")]
        CA_AvailableColumns = 314,

        [Description("Rename Page")]
        CARenamePage = 315,

        [Description("OK")]
        Button_OkText = 316,

        [Description("Business Functions")]
        BusinessFunctionsSection = 317,

        [Description("Customize Card Settings")]
        BtnPersCustomize = 318,

        /// <summary>
        /// The public favorites caption is held at 195, 319 and 320, each a separate string.
        /// </summary>
        [Description("Briritor Public Favorites")]
        Bookmark_RootPublicFolderName = 319,

        [Description("Briritor Public Favorites")]
        BookMarkGalleryPublicFolderCaption = 320,

        [Description("Manage Favorites")]
        BookMarkGalleryAllFavoritesButtonCaption = 321,

        [Description("Bar Chart")]
        BarChartType = 322,

        [Description("Bar")]
        Bar = 323,

        [Description("Picture")]
        Avatar = 324,

        [Description("Area Chart")]
        AreaChartType = 325,

        [Description("Area")]
        Area = 326,

        [Description("Select the checkbox if the visualization of business graphics shall be animated.")]
        AnimationsInfo = 327,

        [Description("Animated Visualizations")]
        Animations = 328,

        /// <summary>
        /// The AlfaContentRepository members 329 to 333 show the section captions also used by
        /// MyContentItems, Reports, AttributeGroups, ContentAreas and KPIMetrics;
        /// AlfaContentRepositoryObjectView (332) shows Content Areas.
        /// </summary>
        [Description("My Content Items")]
        AlfaContentRepositoryRepositoryItem = 329,

        [Description("Reports")]
        AlfaContentRepositoryReport = 330,

        [Description("Attribute Groups")]
        AlfaContentRepositoryPropertyGroup = 331,

        [Description("Content Areas")]
        AlfaContentRepositoryObjectView = 332,

        [Description("KPI/Metrics")]
        AlfaContentRepositoryIndicator = 333,

        [Description("Add New Page")]
        AddPageToContentArea = 334,

        [Description("Add New Page")]
        AddNewPageCaption = 335,

        /// <summary>
        /// AUT_NO_STR is the only member whose text is No.
        /// </summary>
        [Description("No")]
        AUT_NO_STR = 336,

        [Description("OK")]
        ACCEPT = 337,
        /// <summary>
        /// GDVCelosePopup closes the explicit block at 338. The aliases below reuse earlier
        /// numbers, and the new texts resume at 339.
        /// </summary>
        [Description("Close")]
        GDVCelosePopup = 338,

        // Names of the personal info subview (UserPersonalInfoSubviewFactory) for texts above.
        [Description("Personal Info")]
        GettingRegistered = UserPersonalInfo,
        /// <summary>
        /// Like every member of this group, it is set to another member instead of a number, so it
        /// equals PictureHint (15) and repeats its text word for word. Enum.GetName or ToString on
        /// 15 may return either name. A Description read through either name gives the same string
        /// only as long as both copies are edited together.
        /// </summary>
        [Description("Click the arrow to upload a picture to Briritor. The picture can be in GIF, PNG, or JPG formats and may not be larger than 16 KB.")]
        TestDownloadProfilePicture = PictureHint,
        /// <summary>
        /// SaveProfilePicture equals UploadPicture (1), so casts, comparisons and Enum.IsDefined
        /// treat the two names as one value.
        /// </summary>
        [Description("Upload Picture")]
        SaveProfilePicture = UploadPicture,
        /// <summary>
        /// DefineEmail is 36, the value of Email.
        /// </summary>
        [Description("Email")]
        DefineEmail = Email,
        /// <summary>
        /// TestDefineEmail is 37, the value of EmailHint; its three literals must stay identical to
        /// those of EmailHint so the shared value keeps a single text.
        /// </summary>
        [Description("Enter your email address. The email address is necessary for notification emails sent" +
                       " in the context of various Briritor functionalities including, for example," +
                       " assignments and monitors.")]
        TestDefineEmail = EmailHint,
        /// <summary>
        /// SaveEmail is 11, the value of ChangeEmailAddress, and so shows Change Email Address.
        /// </summary>
        [Description("Change Email Address")]
        SaveEmail = ChangeEmailAddress,
        /// <summary>
        /// DefineOldPassword is 35, the value of CurrentPassword.
        /// </summary>
        [Description("Current Password")]
        DefineOldPassword = CurrentPassword,
        /// <summary>
        /// FieldRequired is 38, the value of CurrentPasswordHint, so its text is the
        /// current-password hint and not a required-field message.
        /// </summary>
        [Description("Enter the user’s current password.")]
        FieldRequired = CurrentPasswordHint,
        /// <summary>
        /// DefineNewPassword is 39, equal to NewPassword.
        /// </summary>
        [Description("New Password")]
        DefineNewPassword = NewPassword,
        /// <summary>
        /// DefineNewPasswordText is 40, equal to NewPasswordHint.
        /// </summary>
        [Description("Enter a new password for the user.")]
        DefineNewPasswordText = NewPasswordHint,
        /// <summary>
        /// RepeatNewPassword is 41, equal to ConfirmNewPassword.
        /// </summary>
        [Description("Confirm New Password")]
        RepeatNewPassword = ConfirmNewPassword,
        /// <summary>
        /// RepeatNewPasswordFieldRequired is 42. A member declared right after it without a number
        /// would take 43, the value of ResponsibleUser; None below avoids that with its explicit
        /// 339.
        /// </summary>
        [Description("Reenter the user’s new password.")]
        RepeatNewPasswordFieldRequired = ConfirmNewPasswordHint,
        // Names that the callers of the audit view columns (Object_Audit_ViewHandler) use for the texts above.

        // Names that the callers of the presentation model designer tree (node captions, menus, select dialogs) use for the texts above.

        // Names that the callers of the UI theme tree and its context menus (UIThemes_TreeManager, ContextMenuBuilder) use for the texts above.

        // Names that the callers of the data workbench toolbar, its menus and report designer captions use for the texts above.

        // Names that the callers of the data quality findings (notification mail, findings view) use for the texts above.

        // Names that the callers of the favorites messages and the content repository and deliverables columns use for the texts above.

        // Texts of their own that no member had (new values from 339): "None" as the label of an empty
        // value or zone, and two entries of the content area designer menu.
        [Description("None")]
        None = 339,
        /// <summary>
        /// Continues the new numbers after None (339). A member added after
        /// AddClassEntryForPropertyValues without a value would take 342.
        /// </summary>
        [Description("Add Attribute Section via Actor")]
        AttributeSectionViaActor = 340,
        /// <summary>
        /// This is the highest value in the enum.
        /// </summary>
        [Description("Add Class Entry for Property Values")]
        AddClassEntryForPropertyValues = 341,
    }
}
