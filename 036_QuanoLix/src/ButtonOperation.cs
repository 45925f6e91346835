namespace QuanoLix
{
    using System;
    using System.ComponentModel;

    /// <summary>
    /// Not a flags enum; values are single operation codes. Numbers are explicit with gaps and
    /// grouped in ranges, for example 500s content repository, 720s to 760s design and 130s
    /// bookmarks. Keep existing numbers unchanged when adding, and pick an unused one.
    /// </summary>
    public enum ButtonOperation
    {
        None = 0,
        Create = 1,
        CreateAsCopy = 2,
        [Description("Add Relation")]
        Add = 3,
        Delete = 4,
        [Description("Delete Relation")]
        Detach = 5,
        Edit = 6,
        GroupEdit = 7,
        Navigate = 8,
        Move = 9,
        Resize = 10,
        Action = 11,
        Show = 12,
        Message = 13,
        Click = 14, 
        Zoom = 15,
        Export = 16,
        AddToClipboard = 17,
        RemoveFromClipboard = 18,
        NavigateToFavorite = 19,
        MailTo = 20,
        ZoomIn = 21,
        ZoomOut = 22,
        Magnifier = 23,
        AddBlock = 24,
        ShowInplaceSelector = 25,
        CloseInplaceSelector = 26,
        Tree_ExpandAll = 27,
        Tree_CollapseAll = 28,
        Tree_Rescan = 29,
        NavigateToExplorerNode = 30,
        UploadFile = 31,
        DownloadFile = 32,
        WizardCreate = 33,
        WizardCreateAsCopy = 34,
        WizardEdit = 35,
        [Description("Open Report")]
        OpenReport = 36,
        EditDocument = 37,
        Save = 38,
        ShowCollaboration = 39,
        /// <summary>
        /// Declared out of numeric order, ahead of 40; the explicit value, not the position, is
        /// what counts.
        /// </summary>
        EditDependency = 42,

        [Description("Start New Workflow")]
        Workflow_Create = 40,
        WorkflowSuspend = 44,
        WorkflowResume = 45,
        WorkflowStepPerform = 46,
        WorkflowStepConfirm = 47,
        WorkflowStepDelegate = 48,
        WorkflowStepRefuse = 49,
        WorkflowGotoStep = 50,

        OpenMSVisio = 51,
        ShowCockpit = 52,
        ShowProfile = 53,

        DS_RenderMode_Grid = 54,
        DS_RenderMode_Html = 55,
        OpenDiagram = 56,
        WorkflowStepAddResponsibles = 57,
        WorkflowWithdraw = 58,
        WorkflowStepComplete = 59,
        SelectObjects = 60,
        [Description("Execute ADIF Scheme")]
        ADIF_Operation = 61,
        ADIF_Log = 62,
        CreateFromFile = 63,
        WizardCreateFromFile = 64,
        EditFromFile = 65,
        WizardEditFromFile = 66,
        DeleteObjectAssociations = 67,
        AddObjectAssociations = 68,
        WizardShow = 69,
        Cut = 70,
        Copy = 71,
        Paste = 72,
        NavigateToReportUrl = 74,
        NavigateToExternalUrl = 75,
        NavigateToDynamicWebLink = 76,
        NavigateToDataWorkbench = 77,

        PropertyGrid_ChangeContent = 80,
        PropertyGrid_ChangeView = 81,

        CloseDesign = 87,

        [Description("Trigger Event")] 
        AEMF_TriggerEvent = 90,

        // SpreadSheet Operations
        NavigateToDevExpress = 100,
        /// <summary>
        /// A shared code for several grid actions, so the operation alone does not say which action
        /// ran.
        /// </summary>
        DevExpressAction = 101,     // Generic use
        RefreshClassNavigator  = 102,
        NavigateToItemEmbeddedView = 103,

        // Chart Operations
        DevExpressDashboardInteraction = 110,

        // Async Operations
        AsyncOperationCancel = 120, 
        AsyncOperationPoll = 121, 

        // Bookmark Operations
        CreateBookmark = 130,
        DeleteBookmark = 131,
        CreateBookmarkFolder = 132,
        DeleteBookmarkFolder = 133,
        DeleteMultipleBookmark = 134,
        
        License_Show = 200,

        ShowLegend = 220,
        ShowViewFilter = 221,
        CustomizeDWColumns = 222,
        CustomizeBusinessChartSettings = 223,
        CustomizeKanbanSettings = 224,
        CustomizeGanttSettings = 225,
        UserSettings = 226,
        CustomizeDSColumns = 227,
        CustomizeDataQualitySettings = 228,
        CustomizePortfolioReportSettings = 229,
        UserPersonalInfo = 230,
        CustomizeCardSettings = 231,
        ShowGlobalFilter = 232,
        RescanIndicators = 233,
        RestoreDwbContent = 234,
        ShowDwbFilter = 235,

        ShowClientMessage = 250,

        DataCapture_GenerateTemplate = 301,
        DataCapture_DownloadTemplate = 302,
        DataCapture_UploadTemplate = 303,
        DataCapture_UploadFile = 304,

        User_ChangePassword = 350,

        Apply = 400,

        //Content Repository
        CA_Restore = 500,
        CA_RemovePage = 501,
        CA_PageItemRemove = 502,
        CA_ResetLayout = 503,
        CA_AddContent = 506,
        CA_ShowHidePage = 507,
        CA_AddPage = 510,
        CA_DeletePage = 511,
        CA_EditPage = 512,
        CA_AddToContentRepository = 513,
        CA_SaveExpand = 514,

        //DWB Operations
        DWB_SwitchPerspective = 520,

        OpenDataQualityFindingsSubview = 550,
        RecreateObjectView = 551,

        //Design CS OPERATIONS

        Design_CS_ClassOperations = 721,
        Design_CS_POSettings = 722,

        Design_CS_ViewSettings = 730,
        Design_CS_ReportSettings = 740,

        Design_CS_EditorSettings = 750,

        Design_CS_CustomEditorSettings = 760,

        /// <summary>
        /// Last code is 761; the next addition must not reuse any number above.
        /// </summary>
        [Description("Create And Add Relation")]
        CreateAndAddRelation = 761,


    }
}
