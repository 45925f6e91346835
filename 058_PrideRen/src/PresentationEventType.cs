namespace PrideRen
{
    /// <summary>
    /// Identifies a user-interface event by number. Every member except the last four has an
    /// explicit value, so the number, not the declaration order, decides which member a stored or
    /// transmitted value maps to. Because the underlying type is int, any int can be cast to this
    /// type even when no member has that number; Enum.IsDefined separates named events from other
    /// numbers.
    /// </summary>
    public enum PresentationEventType : int
    {
        /// <summary>
        /// None is 0, so it is the value of default(PresentationEventType) and of any field of this
        /// type that is never assigned.
        /// </summary>
        None = 0,
        Start = 1,
        Stop = 2,
        Empty = 3,
        ShowHelp = 4,
        ExecutePendingEvent = 5,
        ObjectView_Show = 6,
        ObjectView_NavigateToItem = 7,
        ObjectView_SelectPage = 8,
        ObjectView_OpenItem = 9,
        ObjectView_Close = 20,
        Application_Show = 21,
        Application_SetExplorer = 22,
        Application_Close = 24,
        Explorer_SelectNode = 25,
        Explorer_ExpandNode = 26,
        Explorer_CollapseNode = 27,
        Explorer_ExpandNodeInfo = 28,
        Explorer_CollapseNodeInfo = 29,
        Explorer_TreeLevel = 30,
        Explorer_Refresh = 31,
        Explorer_ShowSearchPage = 32,
        Explorer_NavigateToNode = 33,
        Explorer_FindNextNode = 34,
        Explorer_PrepareSearch = 35,
        Explorer_ShowSearchPanel = 36,
        Explorer_HideSearchPanel = 37,
        Explorer_ChangeWidth = 38,
        Explorer_OpenNodeObjectInNewTab = 39,
        Editor_Show = 40,
        Editor_Close = 41,
        Editor_Next = 42,
        Editor_Previous = 43,
        Editor_Reset = 44,
        Editor_Message_Show = 45,
        Editor_Message_Close = 46,
        Editor_Validation_Error = 47,
        Editor_Cancel = 48,
        
        /// <summary>
        /// Numbers skip values between members and between groups. A new member needs a number no
        /// other member uses, because the compiler accepts two members with the same value without
        /// a warning.
        /// </summary>
        ShowView_Show = 51,

        ShowView_NavigateToInstance = 56,
        ShowView_NavigateToUrl = 57,
        ShowView_Close = 58,
        Selector_Show = 61,
        Selector_Close = 62,
        Selector_ChangeClass = 63,
        Selector_Cancel = 64,
        Selector_AddMissingObject = 65,
        Action = 71,
        Control_Edit = 72,
        Control_MultiEditSearch = 73,
        FlowPanelPresObjToggleExpand = 74,
        SimpleTab_SetSelectedIndex = 75,
        Control_Submit = 76,
        Control_EditSearch = 77,
        Control_EditSearchGetDDData = 78,
        Control_EditSearchClosed = 79,
        Control_RoleEditSearch = 80,
        Control_RoleEditSearchClosed = 82,
        Control_RoleEditSearch_Edit = 83,
        Message_Show = 84,
        Message_Close = 85,
        Login_Error = 86,
        ExceptionMessage_Show = 87,
        ExceptionMessage_Close = 88,
        SolutionMessage_Show = 89,
        SolutionMessage_Close = 90,
        ObjectLink = 91,
        Undock_View = 92,
        Download_File = 93,
        UploadFile = 94,
        ChangeMMCulture = 95,
        ChangeDataCulture = 96,
        Control_RoleEditSearchEditorClosed = 97,
        Control_RoleEditSearchSetDDData = 98,
        ChangeDataCultureCheckTrToPrimary = 99,
        AdvancedFilterPanelStateToggle = 100,
        Wizard_Show = 102,
        Wizard_Close = 103,
        Wizard_Forward = 104,
        Wizard_Back = 105,
        Wizard_NavigateToItem = 106,
        Wizard_Reset = 107,
        Wizard_Message_Show = 108,
        Wizard_Message_Close = 109,
        Wizard_For_Inplace_Control_Close = 110,
        Diagram_Open = 111,
        Diagram_Close = 112,
        Wizard_CancelStepMessage_Show = 113,
        Wizard_CancelStepMessage_Close = 114,
        Wizard_Cancel = 115,
        AboutDialog_Show = 116,
        Navigate_OpenWorkSpace = 120,
        NavigateToBookmark = 121,
        Navigate_SubmitForm = 129,
        Navigate_Rescan = 130,
        Navigate_OpenGraphicView = 131,
        Navigate_OpenObjectView = 132,
        Navigate_OpenReportView = 133,
        Navigate_Explorer = 134,
        Navigate_Home = 135,
        Navigate_BookmarkDesktop = 136,
        Navigate_Breadcrumb = 137,
        Navigate_OpenBookmark = 138,
        Navigate_GuidePage = 139,
        Navigate_BusinessFunction = 140,
        Navigate_Help = 141,
        Navigate_ExternalUrl = 142,
        Navigate_InlineOperation = 143,
        Navigate_OpenDocument = 144,
        Navigate_OpenDiagram = 145,
        Navigate_FromBusinessGraphic = 146,
        Navigate_FromSilverlight = 147,
        Navigate = 148,
        Navigate_OpenGuidedDataView = 149,
        SelectLanguage = 150,
        SetLanguage = 151,
        Help = 153,
        ShowSearchHelpDialog = 154,
        SearchHelp = 155,
        HelpForView = 156,
        AutomatedPopupWinCommand = 157,
        DoNotAutoTranslate = 158,
        DropExternalObject = 160,
        InplaceSelector_Show = 161,
        InplaceSelector_Close = 162,
        Wizard_TrToPrimaryMessage_Show = 163,
        Wizard_TrToPrimaryMessage_Close = 164,
        Editor_TrToPrimaryMessage_Show = 165,
        Editor_TrToPrimaryMessage_Close = 166,
        ChangeDataCulture_TrToPrimaryMessage_Show = 167,
        ChangeDataCulture_TrToPrimaryMessage_Close = 168,
        Editor_Next_CheckTrToPrimary = 169,
        Editor_Previous_CheckTrToPrimary = 170,
        Editor_Close_CheckTrToPrimary = 171,
        Wizard_Forward_CheckTrToPrimary = 172,
        Wizard_Back_CheckTrToPrimary = 173,
        Wizard_NavigateToItem_CheckTrToPrimary = 174,
        UploadFile_Show = 180,
        UploadFile_Close = 181,
        UploadFile_Check = 182,
        UploadFile_Completed = 183,
        UploadControlPicture = 184,
        DeleteControlPicture = 185,
        SelectDragDropOperation = 190,
        SaveSubsessionForNewWindowOrTab = 191,
        RecreatePageModel = 192,
        
        Workflow_Empty = 200,
        Workflow_StepCompleteDlgShow = 201,
        Workflow_StepCompleteDlgClose = 202,
        WF_Event = 203,

        StereotypeSelector_Show = 210,
        StereotypeSelector_Close = 211,
        LeadLanguageSelector_Show = 212,
        LeadLanguageSelector_Close = 213,

        CTRL_ClearControlValues = 220,
        CTRL_Tab_SelectPage = 221,
        CTRL_ES_SetBaseReference = 222,
        CTRL_UploadPicture = 223,
        CTRL_RemovePicture = 224,
        CTRL_FilePickerClearSelection = 225,

        StartGenericInplaceEdit = 226,
        EndGenericInplaceEdit = 227,
        LicenseForm_Show = 250,
        LicenseForm_Close = 251,
        LicenseMessage_Show = 252,
        LicenseMessage_Close = 253,
        CommitSelection = 320,
        SortDataSet = 321,
        DoubleClick = 322,
        /// <summary>
        /// CalendarChange is declared among the 320s but holds 333. Declaration order does not
        /// follow numeric order here or in later groups, so look for free numbers by value.
        /// </summary>
        CalendarChange = 333,
        SolutionHtmlEvent = 323,
        DsColHeaderInplaceFilterCommand = 324,

        Bookmark_CreateRootFolder = 351,
        Bookmark_CreateSubFolder = 352,
        Bookmark_Edit = 353,
        Bookmark_Delete = 354,
        Bookmark_Move = 355,
        Bookmark_Refresh = 356,
        Bookmark_Show = 357,
        Bookmark_CreateDrop_OnRoot = 357,
        Bookmark_CreateDrop_OnFolder = 358,

        GP_AppLinkNavigate = 400,
        GP_GetTopicsMarkup = 401,
        GP_GetPersInfoMarkup = 402,

        CustomizeView_Cancel = 443,
        CustomizeView_Show = 444,
        CustomizeView_Close = 445,
        PropertyGrid_Cmd = 447,
        
        Navigate_DesignInfo = 460,
        DesignInfo_Show = 461,
        DesignInfo_Close = 462,

        DiagramAction = 500,
        DiagramAction_Complete = 501,

        MatrixAction = 600,
        Matrix_LoadPage = 601,

        SystemAction = 700,
        SystemAction_Fit2Window = 701,
        SystemAction_OriginalSize = 702,
        SystemAction_ZoomIn = 703,
        SystemAction_ZoomOut = 704,
        SystemAction_ShowLegend = 706,
        SystemAction_SubmitSelection = 707,
        SystemAction_PageNext = 708,
        SystemAction_PagePrevious = 709,
        SystemAction_PageTop = 710,
        SystemAction_PageBottom = 711,
        SystemAction_InternalEditorShow = 712,
        SystemAction_InternalEditorClose = 713,
        SystemAction_PrintShow = 714,
        SystemAction_PrintClose = 715,
        SystemAction_BroadcastMessageClose = 716,
        SystemAction_DesignInfo = 717,
        SystemAction_KillSession = 718,
        SystemAction_BroadcastMessageDisable = 719,
        SystemAction_ExportShow = 720,
        SystemAction_ExportClose = 721,
        SystemAction_InternalEditorCancel = 722,
        SystemAction_SubView_Close = 723,

        Gantt_ToggleNode = 800,
        Gantt_TreeLevel = 801,
        Gantt_Update = 802,
        Gantt_UpdateDependency = 803,
        Gantt_DeleteDependency = 804,
        Gantt_CreateDependency = 805,

        MainAppToolbarClick = 900,
        MainSlideInToolbarCommand = 910,
        ChatBotCommand = 911,
        HelpBotCommand = 912,
        HelpBotFilter = 913,
        FeedbackBotCommand = 914,
        OpenChatBot = 915,
        OpenFeedbackBot = 916,
        WindowPosForWizardSecondaryViews = 919,

        VisibleResponseBotCmd = 921,

        GuidedNavCommand = 922,

        Login = 1000,
        ChangePassword = 1001,
        ResetForgotPassword = 1002,
        ResetForgotPassword_Result = 1003,
        Logout = 1004,
        ResumeSession = 1005,
        UsageTermsAknowledged = 1006,
        CheckboxMessageFormEvent = 1007,
        SingleSignOnLogin = 1008,
        SingleSignOnLogout = 1009,
        InitialLoginWithNoUrl = 1010,
        StartupNavigationForExternalAccess = 1011,

        WindowsSignOnLogin = 1012,
        WindowsSignOnLogout = 1013,
        OAuthSignOnLogin = 1014,
        OAuthSignOnLogout = 1015,

        BkmDesktop_ItemMoved = 1100,

        Design_CustomizeEditor = 2000,
        Design_CustomizeCustomEditor = 2001,
        Design_CustomizeSelector = 2002,
        Design_CustomizeReport = 2003,
        Design_CustomizeWizard = 2004,
        Design_CustomizeGraphicView = 2005,
        Design_CustomizeObjectView = 2006,
        Design_CustomizeWFView = 2007,
        Design_RunApplication = 2008,
        Design_TestPublication = 2009,
        Design_RunExpand = 2010,
        Design_System = 2222,
        Design_StartAssistant = 2225,
        Design_CustomizeClassNavigator = 2226,

        DS_ScrollUp = 3001,
        DS_ScrollDown = 3002,
        DS_CellNavigation = 3003,
        DS_ValueChanged = 3010,
        DS_Submitted = 3011,
        DS_GetEditData = 3012,
        DS_GetClientState = 3014,
        DS_SaveClientState = 3015,
        DS_ShapeData = 3016,
        DS_UpdateData = 3017,
        DS_ExpandRowsToLevel = 3018,
        DS_ReorderRows = 3019,
        DS_ExpandRow = 3020,
        DS_CollapseRow = 3021,

        CardsViewCommand = 3040,

        CLBR_SendPost = 4000,
        CLBR_RemoveUser = 4001,
        CLBR_RemoveBookmark = 4002,
        CLBR_RemoveDocument = 4003,
        CLBR_Download = 4004,
        CLBR_CloseObjectPanel = 4005,
        CLBR_SelectCollaboration = 4006,
        TCLBR_GetMessageReplies = 4007,
        TCLBR_PostSnapshot = 4008,

        DT_ReloadContent = 4100,
        DT_TreeEvent = 4101,
        DT_ShowFieldForm = 4102,
        DT_CloseFieldForm = 4103,
        DT_SelectFilter = 4104,
        DT_Scroll = 4105,
        DT_GetContentPage = 4106,
        DT_GetColHeaderPage = 4107,
        DT_ResizeCol = 4108,
        DT_ShowPreFilterForm = 4109,
        DT_ShowColorRuleForm = 4110,
        DT_ShowPictureRuleForm = 4111,
        DT_ShowConfigForm = 4112,
        DT_CloseConfigForm = 4113,
        DT_Sort = 4114,

        ADIF_StandardExport = 5001,
        ADIF_StandardImport = 5002,

        AEMF_Trigger = 5555,

        GPD_Event = 6001,
        Export = 6003,

        Explorer_GetCntxMenu = 7004,
        Explorer_MenuCmd = 7005,
        Explorer_Prompt_Show = 7006,
        Explorer_Prompt_Close = 7007,
        AQLBulder_Cmd = 7010,
        ClassPropSelector_Cmd = 7011,
        SplashScreenBulder_Cmd = 7020,

        Reorder_Dialog_Closed = 7500,
        TextInput_Dialog_Closed = 7501,

        DeveloperEvent = 8000,

        DevExpressDashboard_Cmd = 9001,
        DevExpessDashboard_Request = 9002,

        GetTeamsMeInfo = 9500,
        GetTeamsRefreshToken = 9501,

        AsyncOperation_Start = 10001,
        AsyncOperation_Completed = 10002,
        AsyncOperation_Poll = 10003,
        
        /// <summary>
        /// These values, 1101 to 1103, are declared after the 10000s but fall between
        /// BkmDesktop_ItemMoved (1100) and CreatePageContent (1150). A number search that only
        /// scans neighbouring lines will miss them.
        /// </summary>
        OfflineExecution_Confirm = 1101,
        OfflineExecution_ChooseResult = 1102,
        OfflineExecution_SetName = 1103,
        
        CreatePageContent = 1150,

        WebPolling = 1200,
        KeepAliveSession = 1201,
        
        Navigate_OpenDataWorkbench = 1300,
        DataWorkbench_NavigateToDataSet = 1301,
        DataWorkbench_GetDataWorkbenchData = 1302,
        DataWorkbench_GetDataWorkbenchDataSet = 1303,
        Navigate_ExpandDesigner = 1350,

        NavigateAppLink = 1400,

        Control_MastHeadSearchGetDDData = 1500,
        Control_SearchGetDDData = 1501,

        MainNavigationSection_SaveClientState = 1520,
        MainNavigationSection_GetClientState = 1521,

        ContentArea_Navigate = 1600,
        ContentArea_FetchItemContent = 1601,
        ContentArea_ChangePageCaption = 1602,
        CA_SaveClientLayoutSettings = 1615,
        CA_KeepConfig = 1616,
        CA_UpdateConfig = 1617,

        ObjectDetails_Navigate = 1700,
        ObjectDetails_SaveUserConfig = 1710,
        DrillDown_Request = 1800,

        UserNotification_MarkAsRead = 11000,
        UserNotification_DownloadFile = 11001,
        UserNotification_DownloadLog = 11002,
        UserNotification_NavigateToResult = 11003,
        UserNotification_SelectGroup = 11004,
        UserNotification_Configure = 11005,
        UserNotification_MarkAllRead = 11006,
        UserNotification_ViewAll = 11007,
        UserNotification_ItemBannerClose = 11008,
        UserNotification_DownloadBatch = 11009,
        UserNotification_SelectEvents = 11010,
        UserNotification_SelectAllEvents = 11011,

        DataQualityFinding_NavigateToResolution = 11500,
        OpenDataQualityFindingsSubview = 11501,

        ValidateFileViewRequest = 12000,

        /// <summary>
        /// This is the highest explicit value. Members declared after it take implicit values
        /// counting up by one from 100000.
        /// </summary>
        OverflowEventsBoundary = 100000,

        /// <summary>
        /// Without an initializer, each member is the previous member's value plus one, so
        /// Explorer_ExpandAllNodes is 100001 and Explorer_CollapseAllNodes is 100002. Inserting,
        /// removing or reordering a member between the boundary and these lines shifts their
        /// numbers.
        /// </summary>
        Explorer_ExpandAllNodes,
        Explorer_CollapseAllNodes,

        /// <summary>
        /// Continuing the count, MainNavigationMenu_OpenItemInNewTab is 100003 and EditDependency
        /// is 100004. A member appended after EditDependency would get 100005.
        /// </summary>
        MainNavigationMenu_OpenItemInNewTab,
        EditDependency,
        NotDefined = 100005,
        Navigate_Url = 100006,
        ExecuteButton = 100007,
    }
}
