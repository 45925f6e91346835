namespace AlfaCore
{
    using System;

    public enum AQLExecutionType
    {
        OnTransactionBegin,
        OnTransactionEnd
    }

    /// <summary>
    /// Master is 4+8+16+32+64 = 124 and does not include None or NoAccess; test rights with bitwise
    /// AND.
    /// </summary>
    [Flags]
    public enum AccessRights
    {
        Unknown = 0,
        /// <summary>
        /// None is 1, not 0, so it is a real bit and is distinct from Unknown.
        /// </summary>
        None = 1,
        NoAccess = 2,
        Read = 4,
        Edit = 8,
        Create = 16,
        Delete = 32,
        SetRights = 64,
        Master = Read | Edit | Create | Delete | SetRights
    }

    public enum AdminUserFunctionsBulk
    {
        None,
        ClearAllPasswords,
        RegenerateEmptyPasswords,
        RegenerateAllPasswords
    }

    /// <summary>
    /// The byte base type keeps stored values in the range 0 to 255.
    /// </summary>
    public enum AlfaClassKeyCreator : byte
    {
        briritor,
        ExternalSource
    }

    public enum AlfaClassRebuildOperation
    {
        None,
        RenameAttribute,
        RenameRelation,
        DeleteAttribute,
        DeleteRelation,
        ChangePropertyType,
        AddAttribute,
        AddRelation
    }

    public enum AlfaDataSetCellHintType
    {
        Regular,
        Error
    }

    public enum AlfaDataSetColSubType
    {
        None,
        Icon,
        IconText,
        TextIcon,
        SysIcon,
        SysIconText,
        TextSysIcon,
        Url,
        HotSpot,
        HotSpotRow,
        HotSpotCell,
        Color,
        Rectangle,
        Picture
    }

    public enum AlfaDataSetLayout
    {
        Resizable,
        Fixed
    }

    public enum AlfaExtensions
    {
        None,
        CORE,
        AWS,
        ARIS,
        CentraSite,
        ServiceNow,
        Cumulocity,
        Azure,
        CommandCentral,
        MSPP,
        JIRA,
        APIP,
        APIG,
        SAP,
        WMTN,
        APIGEE,
        ADO,
        APPTIO,
        GAI
    }

    public enum AlfaGuiMode
    {
        /// <summary>
        /// The only member is 2; a zero default does not match any named mode.
        /// </summary>
        Gui_30 = 2
    }

    public enum AlfaHttpVerb
    {
        GET,
        POST,
        PUT,
        DELETE
    }

    public enum AlfaInstImportType
    {
        eSubstitute,
        eMerge,
        eNew
    }

    public enum AlfaInstTSState
    {
        NotFound,
        Changed,
        UnChanged
    }

    public enum AlfaMode
    {
        Standalone,
        Server,
        WebService
    }

    public enum AlfaServerOptions_PropsToOverride
    {
        TestMailAccount,
        FailoverMailAccount,
        SystemMailAccount
    }

    public enum AlfaSourceCodeTranslationScan
    {
        All,
        Skip
    }

    /// <summary>
    /// Roles combine bitwise, for example REST | Admin is 3; the Description texts are what the
    /// user sees.
    /// </summary>
    [Flags]
    public enum AlfaSystemRoles
    {
        [System.ComponentModel.Description("None")]
        None = 0,
        [System.ComponentModel.Description("REST API Access")]
        REST = 1,
        [System.ComponentModel.Description("Administration")]
        Admin = 2,
        [System.ComponentModel.Description("Web Administration")]
        WebAdmin = 4,
        [System.ComponentModel.Description("Monitoring")]
        Monitoring = 8
    }

    public enum AlfaUserAccounts
    {
        Standard,
        System
    }

    public enum AlfaUserPresence
    {
        None,
        Teams
    }

    public enum AlfaUserState
    {
        Unspecified,
        Blocked
    }

    public enum AlfaWebAppMode
    {
        View,
        Full,
        Design
    }

    public enum Briritor_OverrideAliasSettingsTypes
    {
        AliasMailAccounts
    }

    /// <summary>
    /// Values start at 1, so zero is not a valid attribute type.
    /// </summary>
    public enum AttributeType
    {
        String = 1,
        Integer,
        Real,
        Date,
        Boolean,
        Text,
        StringEnum,
        ObjectEnum,
        Selector,
        Color,
        Icon,
        Range,
        Url
    }

    /// <summary>
    /// All is 247 and leaves out IntegrityDelete (8), which must be asked for separately.
    /// </summary>
    [Flags]
    public enum AuditOperation
    {
        None = 0,
        Create = 1,
        Update = 2,
        Delete = 4,
        IntegrityDelete = 8,
        CreateRelation = 16,
        DeleteRelation = 32,
        UpdateSql = 64,
        DeleteSql = 128,
        All = Create | Update | Delete | CreateRelation | DeleteRelation | UpdateSql | DeleteSql
    }

    public enum AutoTranslator
    {
        None,
        Azure,
        AWS,
        Google,
        Test,
        DeepL,
        GoogleAdvanced,
        AzureCognitive
    }

    public enum BookmarkDesktopViewType
    {
        Icons,
        Details
    }

    /// <summary>
    /// Values start at 1, so zero means no source.
    /// </summary>
    public enum BookmarkSource
    {
        Application = 1,
        Desktop = 2
    }

    public enum BookmarkType
    {
        Unknown,
        Explorer,
        Report,
        GraphicView,
        ObjectView,
        SelectorBasedObjectView,
        BusinessFunction,
        Application,
        DataWorkbench,
        GuidedDataView
    }

    public enum CollaborationMode
    {
        Default,
        Yes,
        No
    }

    public enum CsvDelimiter
    {
        COMMA,
        SEMICOLON
    }

    public enum DSRenderType
    {
        Data,
        HTML,
        List
    }

    public enum DSTreeInfoType
    {
        RowId,
        RowNumber,
        RowReference
    }

    public enum DataSetSelMode
    {
        None,
        Single,
        Multiple
    }

    public enum DbWriteOperation
    {
        Insert,
        InsertBatch,
        Update
    }

    public enum DocErrorType
    {
        None,
        Exist,
        NotExist,
        Protected,
        Deleted,
        NotAllowed
    }

    public enum DocNodeType
    {
        VirtualRoot,
        Document,
        Folder,
        SharePointVirtualRoot,
        SharePointList,
        SharePointSite,
        SharePointSiteUnreachable,
        SharePointListPointer
    }

    public enum ExternalAccess
    {
        NotAllowed,
        AllowedAsVisitor,
        AllowedAsAuthenticatedUser
    }

    public enum GPAlign
    {
        Left,
        Center,
        Right
    }

    public enum GPDesignerNodeType
    {
        Unknown,
        PlainText,
        TopMenuItem,
        TopMenu,
        WelcomePane,
        Topic,
        PersTopic,
        Link,
        AppLink,
        InternalLink,
        ExternalLink,
        HelpLink,
        IDocLink,
        NavigatorItem,
        NavigatorAppLink,
        Navigator,
        Project,
        Style,
        Styles,
        Images,
        TopicImages,
        TopicsContainer,
        StartPage,
        GuideView,
        Search
    }

    public enum GPElementSizeUnit
    {
        Px,
        Percent
    }

    public enum GPFontSizeUnit
    {
        Px,
        Pt
    }

    public enum GPIncludedObjectType
    {
        Report,
        GraphicView
    }

    public enum GPValign
    {
        Top,
        Middle,
        Bottom
    }
}
