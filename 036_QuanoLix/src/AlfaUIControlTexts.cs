namespace QuanoLix
{
    using System;
    using System.ComponentModel;

    /// <summary>
    /// Members have no explicit values, so each one's number comes from its position. Inserting or
    /// reordering entries renumbers everything after it and breaks any stored or exchanged numeric
    /// value. Add new entries at the end.
    /// </summary>
    [Serializable]
    public enum AlfaUIControlTexts
    {
        /// <summary>
        /// The Description attribute holds the display text; the member name is only the key used
        /// to look it up.
        /// </summary>
        [Description("Update")]
        Update,

        [Description("Upload Picture")]
        UploadPicture,

        [Description("User Settings")]
        UserSettings,

        [Description("Personal Info")]
        UserPersonalInfo,

        [Description("System Preferences")]
        SystemPreferences,
        [Description("Default User Profile")]
        DefaultUserProfile,

        /// <summary>
        /// Entries ending in "Hint" hold the explanatory text shown with the caption of the same
        /// stem.
        /// </summary>
        [Description("User profile that opens per default on login.")]
        DefaultUserProfileHint,

        [Description("Animated Visualizations")]
        AnimatedVisualizations,

        [Description("Select the checkbox if the visualization of business graphics shall be animated.")]
        AnimatedVisualizationsHint,

        [Description("User Personal Settings")]
        UserPersonalSettings,

        [Description("Change Password")]
        ChangePassword,
        [Description("Change Email Address")]
        ChangeEmailAddress,

        [Description("If you select this checkbox, the user must change his/her password during the first login. The user can subsequently change his/her password as needed by means of the Change Password functionality in the <UserName> menu.")]
        ChangePasswordHint,

        [Description("Picture")]
        Picture,

        [Description("Profile Picture")]
        ProfilePicture,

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

        /// <summary>
        /// The text "Save Changes" also belongs to UpdateContentItem, so looking a member up by its
        /// description is not unique.
        /// </summary>
        [Description("Save Changes")]
        CA_SaveExpand,

        [Description("Sync Product Changes")]
        CASyncProductChanges,

        //BookMark Strings
        [Description("This will delete {0} items.")]
        BookMarkMultipleDeleteMessage,

        [Description("Are you sure you want to delete?")]
        BookMarkDeleteMessage,

        /// <summary>
        /// Takes two format arguments, {0} for the caption and {1} for the view. The text carries
        /// &lt;b&gt; tags and CRLF breaks, so it must be shown where those are rendered.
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

        [Description("Enter your email address. The email address is necessary for notification emails sent" +
                       " in the context of various Briritor functionalities including, for example," +
                       " assignments and monitors.")]
        EmailHint,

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

        /// <summary>
        /// The text "Object" also belongs to ObjectColumn, so the two members share one text.
        /// </summary>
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

        [Description("Current Theme")]
        CurrentTheme,

        [Description("UI Theme loaded per default on login.")]
        CurrentThemeHint,

        [Description("User Interface Themes")]
        UIThemeRootNode,

        [Description("User Interface Groups")]
        UIGroupRootNode,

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

        [Description("Matrix Settings")]
        KanbanSettings,

        [Description("Add to Content Repository")]
        AddToContentRepository,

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
        /// Takes three format arguments in order; passing fewer makes the format call throw.
        /// </summary>
        [Description("Number of {0} with {1}: {2}")]
        DataQualityText,

        [Description("All")]
        All,

        /// <summary>
        /// The text "Empty" also belongs to Empty further down; keep both members, since they are
        /// separate keys.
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
        /// The {0} placeholders in this block each take one argument, for example "Create New {0}"
        /// with "Page" gives "Create New Page".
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
        /// The parentheses are part of the text, so the caller passes only the elapsed value.
        /// </summary>
        [Description("({0} since last indicator update)")]
        LastRescanIndicatorTooltip,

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

        [Description("(Blanks)")]
        BlankValues,

        [Description("Empty")]
        Empty,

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

        [Description("Briritor Public Favorites")]
        BriritorPublicFavorites,
        Save = 196,
        LastUpdated = 197,
        EmptyValue = 198,
        UpdateContentText = 199,
        SUBMIT = 200,
        sCalculatedMetrics = 201,
        minutesSingular = 202,
        hours = 203,
        SaveExpandChanges = 204,
        RecentlyAdded = 205,
        NotApply_446 = 206,
        strCaption = 207,
        err_NotAValueControl = 208,
        err_NoPropertyForValueControl = 209,
        err_NoInstanceAssociated = 210,
        btnOk = 211,
        ViewLayout = 212,
        UserPreferences = 213,
        UserInfo = 214,
        UserEMail = 215,
        UserAvatar = 216,
        UNIT = 217,
        UISkin_Hint = 218,
        UICRCARD_POPUPTITLE = 219,
        Theme = 220,
        SelectedColumnsAndOrder = 221,
        SelectTheVisualTheme = 222,
        SelectTheInterfaceLanguage = 223,
        SelectColumnToDisplay = 224,
        SCPreview_DefaultCurrencyAsUnit = 225,
        SCPreview_CardTemplate = 226,
        RetypeYourNewPasswordAndPressTheSaveButton = 227,
        RetypePassword = 228,
        RestoreCAEndUserPage = 229,
        RestoreCAContentPage = 230,
        Resolution = 231,
        ReportsSection = 232,
        RadarChartType = 233,
        Radar = 234,
        PropGroupSection = 235,
        ProfileMessage = 236,
        Profile = 237,
        PieChartType = 238,
        Pie = 239,
        Password = 240,
        PageName = 241,
        OldPassword = 242,
        NoViolations = 243,
        NoData = 244,
        NewCAEndUserPage = 245,
        NavigateTooltip = 246,
        NavResolution = 247,
        NameWithParam = 248,
        MyPersonalDetails = 249,
        MyContentItemsMenuCaption = 250,
        MsgPressYesToExecuteReport = 251,
        MsgDataUnavailableForDisplaying = 252,
        MaximumSeverity = 253,
        LineChartType = 254,
        Line = 255,
        Language = 256,
        IsNoneOfFilterOperationCaption = 257,
        IsAnyOfFilterOperationCaption = 258,
        InvolvedObjectsFromDifferentClasses = 259,
        IndicatorSection = 260,
        ImportThisView = 261,
        ImageOfYourChoice = 262,
        HintProfile = 263,
        GroupBox_Languages = 264,
        GrbSystemPreferences = 265,
        FormUsersEdit_Unit = 266,
        FormUsersEdit_UIItem = 267,
        FormMain_AlarmTitle = 268,
        FormLoginSettings_Description = 269,
        FormDashSettings_TypeOfAction = 270,
        FormAlarmsSettings_Filter = 271,
        FormAlarmsSettings_Column = 272,
        FavoriteItemMissing = 273,
        ExportThisView = 274,
        ExportAllThisViews = 275,
        ExpandView = 276,
        EnterYourOldPasswordAndPressTheSaveButton = 277,
        EnterYourNewPasswordAndPressTheSaveButton = 278,
        EnterANewValidEmpleadoAndPressTheSaveButton = 279,
        Edit = 280,
        DoughnutChartType = 281,
        Doughnut = 282,
        DeleteCAEndUserPage = 283,
        DeleteBookmarkObjectsConfirmation = 284,
        DeleteBookmarkObjectConfirmation = 285,
        DefaultEmptyPageName = 286,
        DataWorkbenchesSection = 287,
        DataQualityCaptionNumberOfObjects = 288,
        DW_POPUP_USEDEFAULTCURRENCYASMEASUREMENTUNIT = 289,
        DW_POPUP_CARDTEMPLATE = 290,
        DW_POPUP_CARDGROUPINGOPERATION = 291,
        DW_POPUP_CARDGROUPINGFILTER = 292,
        DWBBookmarksMsgDeleteOnlyGroup = 293,
        DWBBookmarksMsgDeleteMultipleGroups = 294,
        CustomizeColums = 295,
        CurrentProfile = 296,
        ContentArea_Buttons_AddContent_Dialog_Title = 297,
        ContentAreaSection = 298,
        ContentAreaPageCaption = 299,
        ChangeEmail = 300,
        CategorizedVisualItemsSection = 301,
        Caption_POSettings = 302,
        CaptionTheme = 303,
        CaptionProfile = 304,
        CaptionObjectDataSet = 305,
        CaptionContentAreaAddConetnt = 306,
        CaPo_ContentArea_Tab_CAPO = 307,
        CaPo_ContentArea_CAPOCaption = 308,
        CONTROL_OPTIONALPROPERTIES = 309,
        CONTROL_MANDATORYPROPERTIES = 310,
        CONTROL_EMPTY_AND_BLANK = 311,
        CONTROLCAPTION_MAKE_NEW = 312,
        COLOR = 313,
        CA_AvailableColumns = 314,
        CARenamePage = 315,
        Button_OkText = 316,
        BusinessFunctionsSection = 317,
        BtnPersCustomize = 318,
        Bookmark_RootPublicFolderName = 319,
        BookMarkGalleryPublicFolderCaption = 320,
        BookMarkGalleryAllFavoritesButtonCaption = 321,
        BarChartType = 322,
        Bar = 323,
        Avatar = 324,
        AreaChartType = 325,
        Area = 326,
        AnimationsInfo = 327,
        Animations = 328,
        AlfaContentRepositoryRepositoryItem = 329,
        AlfaContentRepositoryReport = 330,
        AlfaContentRepositoryPropertyGroup = 331,
        AlfaContentRepositoryObjectView = 332,
        AlfaContentRepositoryIndicator = 333,
        AddPageToContentArea = 334,
        AddNewPageCaption = 335,
        AUT_NO_STR = 336,
        ACCEPT = 337,
        [Description("Close")]
        GDVCelosePopup = 338,

        // Names of the personal info subview (UserPersonalInfoSubviewFactory) for texts above.
        [Description("Personal Info")]
        GettingRegistered = UserPersonalInfo,
        [Description("Click the arrow to upload a picture to Briritor. The picture can be in GIF, PNG, or JPG formats and may not be larger than 16 KB.")]
        TestDownloadProfilePicture = PictureHint,
        [Description("Upload Picture")]
        SaveProfilePicture = UploadPicture,
        [Description("Email")]
        DefineEmail = Email,
        [Description("Enter your email address. The email address is necessary for notification emails sent" +
                       " in the context of various Briritor functionalities including, for example," +
                       " assignments and monitors.")]
        TestDefineEmail = EmailHint,
        [Description("Change Email Address")]
        SaveEmail = ChangeEmailAddress,
        [Description("Current Password")]
        DefineOldPassword = CurrentPassword,
        [Description("Enter the user’s current password.")]
        FieldRequired = CurrentPasswordHint,
        [Description("New Password")]
        DefineNewPassword = NewPassword,
        [Description("Enter a new password for the user.")]
        DefineNewPasswordText = NewPasswordHint,
        [Description("Confirm New Password")]
        RepeatNewPassword = ConfirmNewPassword,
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
        [Description("Add Attribute Section via Actor")]
        AttributeSectionViaActor = 340,
        [Description("Add Class Entry for Property Values")]
        AddClassEntryForPropertyValues = 341,
    }
}
