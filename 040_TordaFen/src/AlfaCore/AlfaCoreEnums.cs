/*
 * Collects the shared enums of the core, such as execution points, access and role bit masks, grid
 * column kinds, run modes, value types, bookmark and document kinds, and designer layout units.
 * Most count up from 0, but several jump to explicit values, so a member's stored number is not
 * always its position. AttributeType, BookmarkSource and AlfaGuiMode start above 0, so the default
 * value 0 names none of their members. The [Flags] types combine bits with |, and the Description
 * attributes on AlfaSystemRoles hold readable names that System.ComponentModel reflection can
 * return.
 */
namespace AlfaCore
{
    using System;

    public enum AQLExecutionType
    {
        OnTransactionBegin,
        OnTransactionEnd,
        Update = 2,
        DBMS = 3,
    }

    /// <summary>
    /// Each right is its own bit, so rights combine with |. None is bit 1, not zero, so None plus
    /// Read is 5, and only Unknown is 0.
    /// </summary>
    [Flags]
    public enum AccessRights
    {
        Unknown = 0,
        None = 1,
        NoAccess = 2,
        Read = 4,
        Edit = 8,
        Create = 16,
        Delete = 32,
        SetRights = 64,
        /// <summary>
        /// Master = 4|8|16|32|64 = 124. It leaves out None, NoAccess and GuestRead, so
        /// HasFlag(Master) is true only when all five of its rights are set.
        /// </summary>
        Master = Read | Edit | Create | Delete | SetRights,
        /// <summary>
        /// GuestRead is bit 512, outside Master's bits, so granting Master does not include it.
        /// </summary>
        GuestRead = 512,
    }

    public enum AdminUserFunctionsBulk
    {
        None,
        ClearAllPasswords,
        RegenerateEmptyPasswords,
        RegenerateAllPasswords
    }

    /// <summary>
    /// The underlying type is byte, so briritor is stored as 0 and ExternalSource as 1.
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
        Error,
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
        Picture,
        /// <summary>
        /// None to Picture run 0 to 13, and the explicit values start at 18. Numbers 14 to 17 name
        /// no member.
        /// </summary>
        ListFontDecode = 18,
        ListFont = 19,
        GridFontDecode = 21,
        GridFont = 22,
        BinDataAsIcon = 23,
        Action = 24,
        TRANSLATION = 25,
        Progress = 27,
        Text = 29,
        SplittedRightIcon = 30,
        SplittedRightColorIcon = 31,
        SplittedLeftIcon = 32,
        SplittedLeftColorIcon = 33,
        QueryResultIcon = 34,
        Link = 35,
        CustomIcon = 41,
        WriteOnlySmall = 44,
        WriteOnlyBig = 45,
        RealBar = 53,
        RatingBar = 54,
        ProgressBar = 55,
        ListProgressBar = 60,
        Indicator = 63,
        FileLink = 70,
        DbFileLink = 71,
        ComboBoxOrHyperlink = 72,
        CheckMarks = 74,
        /// A kind of its own that the callers keep apart from Image and Link (new value).
        CalendarEvent = 78,
        /// The kinds that the grid marks with a hot spot (AlfaGrid.DrawHotSpotIfAny), apart from None;
        /// Html: cells whose colours the grid leaves as stored (AlfaGrid.GetCellInfo).
        Account = 79, SubAccount = 80, Person = 81, Html = 82,
    }

    public enum AlfaDataSetLayout
    {
        Resizable,
        Fixed,
        HL = 2,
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
        GAI,
        /// <summary>
        /// From here the values are explicit: AlfaInDev is 19, ITPlan_Import is 21 and
        /// ITPlan_Export follows at 22, so 20 names no member.
        /// </summary>
        AlfaInDev = 19,
        ITPlan_Import = 21,
        ITPlan_Export,
        /// Service-registry extensions of their own that GenericServiceRegistryManager registers beside Briritor (new values).
        NLobito = 23, LDE = 24, MioPro = 25,
    }

    public enum AlfaGuiMode
    {
        /// <summary>
        /// The count starts at 2, so default(AlfaGuiMode), which is 0, matches neither member.
        /// </summary>
        Gui_30 = 2,
        Cockpit = 3,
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
        eNew,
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
        WebService,
        Web = 3,
        Service = 4,
        Client = 5,
        WinClient = 6,
        WebServerMode = 7,
        WebServer = 8,
        RunTime = 9,
        Rest = 10,
        /// <summary>
        /// The count stops at Rest 10, so Designer at 12 leaves 11 unnamed.
        /// </summary>
        Designer = 12,
    }

    public enum AlfaServerOptions_PropsToOverride
    {
        TestMailAccount,
        FailoverMailAccount,
        SystemMailAccount,
    }

    public enum AlfaSourceCodeTranslationScan
    {
        All,
        Skip,
    }

    /// <summary>
    /// Roles are bits that combine; Admin | Monitoring is 2 + 8 = 10. None is 0, so HasFlag(None)
    /// returns true for any value.
    /// </summary>
    [Flags]
    public enum AlfaSystemRoles
    {
        /// <summary>
        /// The Description text is a readable label kept apart from the identifier, read back
        /// through System.ComponentModel reflection.
        /// </summary>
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
        System,
    }

    public enum AlfaUserPresence
    {
        None,
        Teams,
        /// <summary>New kind: Skype presence, which the callers keep apart from Teams.</summary>
        Skype = 2,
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
        Design,
        /// <summary>
        /// Service jumps to 5 after Design 2, and Expand to Browser then run 6 to 9.
        /// </summary>
        Service = 5,
        Expand = 6,
        Edit = 7,
        CloudScriptEditor = 8,
        Browser = 9,
    }

    public enum Briritor_OverrideAliasSettingsTypes
    {
        AliasMailAccounts
    }

    public enum AttributeType
    {
        /// <summary>
        /// The count starts at 1, so default(AttributeType) is 0 and names no type. Url ends the
        /// run at 13, and the explicit numbers resume at 16.
        /// </summary>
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
        Url,
        SemRefArray = 16,
        SemRef = 17,
        Regexp = 18,
        atSingleReference = 19,
        atReference = 20,
        DateTime = 22,
        text_html = 23,
        dictionary = 24,
        atComplexReference = 25,
        text_red = 28,
        ReferenceC = 34,
        Reference = 35,
        Command = 37,
        Indicator = 38,
        flag = 42,
        SingleValueList = 48,
        RefImage = 50,
        ProgName = 52,
        GenericAttribute = 53,
    }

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
        /// <summary>
        /// All = 1+2+4+16+32+64+128 = 247. It omits IntegrityDelete (8), so a mask of All does not
        /// test true for that bit.
        /// </summary>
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
        Details,
    }

    public enum BookmarkSource
    {
        /// <summary>
        /// Numbering starts at 1, so the default 0 is neither Application nor Desktop.
        /// </summary>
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
        /// <summary>
        /// GuidedDataView ends the run from 0 at 9. Dashboard below is pinned at 13, so 10 to 12
        /// name no member.
        /// </summary>
        GuidedDataView,
        /// <summary>New kind: a dashboard bookmark, which the content provider keeps apart.</summary>
        Dashboard = 13,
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
        RowReference,
        /// <summary>
        /// VisibleRoot is pinned at 3, the same number it would get by position.
        /// </summary>
        VisibleRoot = 3,
    }

    public enum DataSetSelMode
    {
        None,
        Single,
        Multiple,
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
        NotAllowed,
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
        SharePointListPointer,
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
        Percent,
        Auto = 2,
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
