using QuanoLix;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design.Serialization;
using System.Data;
using System.Drawing;
using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Serialization;

namespace QuanoLix
{
    /// <summary>
    /// Each string equals the name of a ClassOperSources member (System, BaseInstance, Selection,
    /// SingleSelection), so a value can be parsed into that enum by name. DesignTime has no
    /// counterpart there.
    /// </summary>
    public static class ButtonOperationTargets
    {
        public const string System = "System";
        public const string BaseInstance = "BaseInstance";
        public const string DesignTime = "DesignTime";
        public const string Selection = "Selection";
        public const string SingleSelection = "SingleSelection";
    }

	/// <summary>
	/// The backing type is byte, and Above is 0, the default.
	/// </summary>
	public enum CaptionAlignment : byte
	{
		Above,
		On,
		Below
	}

	/// <summary>
	/// Numbering starts at 1, so default(CaptionPosition), which is 0, is not a named member. The
	/// same holds for every enum here whose first member is set to 1.
	/// </summary>
	public enum CaptionPosition
	{
		Left = 1,
		Right,
		Top,
		Bottom
	}

	/// <summary>
	/// None is 0, so an unset value means no certificate store.
	/// </summary>
	public enum CertificateStoreType
	{
		None,
		File,
		SerialNumber,
		Thumbprint,
		SubjectName
	}

	public enum CheckBoxStyle
	{
		CheckBox,
		Switch,
		ResetSelected = 2,
		RadioButton = 9,
		/// New members: kinds of their own that the callers name and no existing member holds.
		Drop = 10,
	}

    /// <summary>
    /// Disabled is 0, so an unset value means disabled.
    /// </summary>
    public enum ClassOperObjectBasedModes
    {
        Disabled,
        Enabled,
        DISTRIBUTED = 6,
        /// New members: kinds of their own that the callers name and no existing member holds.
        ifExists = 7,
    }

    /// <summary>
    /// Disabled is 0, the default.
    /// </summary>
    public enum ClassOperSelectionModes
    {
        Disabled,
        Single,
        Multiple,
        System,
        Optional = 5,
        FORM = 6,
        Required = 10,
        None = 11,
        Independent = 12,
    }

    /// <summary>
    /// None comes last, so its value is 4 and the default 0 is Selection.
    /// </summary>
    public enum ClassOperSources
    {
        Selection,
        SingleSelection,
        BaseInstance,
        System,
        None,
        Both = 5,
        Design = 6,
        SourceRequired = 7,
        SourceOptional = 8,
        Source = 9,
        FORM = 13,
        ContentAreaInstance = 14,
        BothWSAndCO = 15,
        ALL = 16,
        FromSpace = 17,
        CreateEmpty = 18,

    }

	/// <summary>
	/// None is 0, so the default is no propagation.
	/// </summary>
	public enum ConfigPropagationType
	{
		None,
		ExpandToUser,
		Merged = 2,
	}

	/// <summary>
	/// Each constant's string is what gets compared, and it does not always match the field name.
	/// AttributesGroupBox is "Attributes" and FloatingGroupBox is "Floating".
	/// </summary>
	public static class ControlSubtypeNames
	{
		public const string Anchor = "Anchor";
		public const string ActionBar = "ActionBar";
		public const string AffinityMatrix = "AffinityMatrix";
		public const string AttributesGroupBox = "Attributes";
		public const string AttributeQuery = "AttributeQuery";
		public const string BusinessGraphics = "BusinessGraphics";
		public const string Calendar = "Calendar";
		public const string CheckEntry = "CheckEntry";
		public const string CodeEdit = "CodeEdit";
		public const string Color = "Color";
		public const string DataSet = "DataSet";
		public const string DecisionTree = "DecisionTree";
		public const string Diagram = "Diagram";
		public const string EditLookahead = "EditLookahead";
		public const string EmbeddedHtml = "EmbeddedHtml";
		public const string ExportBar = "ExportBar";
		public const string ExternalHtml = "ExternalHtml";
		public const string FloatingGroupBox = "Floating";
		public const string GenericAttribute = "GenericAttribute";
		public const string HtmlView = "HtmlView";
		public const string Icon = "Icon";
		public const string IconFont = "IconFont";
		public const string IconFree = "IconFree";
		public const string IconLarge = "IconLarge";
		public const string Indicator = "Indicator";
		public const string SVGImage = "SVGImage";
		public const string ObjectProfileToolBar = "ObjectProfileToolBar";
		public const string PersonalInfo = "PersonalInfo";
		public const string Property = "Property";
		public const string Query = "Query";
		public const string Selector = "Selector";
		public const string SelectorBasedObjectView = "SelectorBasedObjectView";
		public const string ObjectProfile = "ObjectProfile";
		public const string Role = "Role";
		public const string View = "View";
		public const string VisioDiagram = "VisioDiagram";

	}

    /// <summary>
    /// Unspecified is -1, so the zero default of this enum is Right, not Unspecified.
    /// </summary>
    public enum CustomLogoLocation
    {
        Unspecified = -1,
        Right,
        Left,
        Center,
        ReplaceDefault,
        Top = 4,
        /// New members: kinds of their own that the callers name and no existing member holds.
        ClientBrowser = 5, DropdownMenu = 6, LoginScreen = 7, RightsAndLogin = 8,
    }

    /// <summary>
    /// The backing type is byte. The MS variants mark the forms that carry milliseconds.
    /// </summary>
    public enum DTType : byte
    {
        DateTime,
        DateTimeMS,
        Date,
        Time,
        TimeMS,
    }

    /// <summary>
    /// Full is 1. A zero value, such as an unset field, matches no member.
    /// </summary>
    public enum DataSetGridStyle
    {
        Full = 1,
        Light,
        None,
        /// New styles of their own: the grid draws a border only, or column lines only (it tells them apart).
        Border = 4, Column = 5,
    }

    /// <summary>
    /// The Description text gives the display name, and for NoAccess it differs from the member
    /// name ("No Access").
    /// </summary>
    public enum DataWorkbenchReportAccessRight
    {
        [Description("Undefined")]
        Undefined,
        [Description("Access")]
        Access,
        [Description("No Access")]
        NoAccess,
    }

    public enum DatabaseAccessMode
    {
        Restricted,
        State,
        ReadOnly = 2,
        WriteCompetitive = 3,
        ReadWrite = 5,
        CachedOnly = 6,
    }

    /// <summary>
    /// The Description attributes carry display text with spaces, which the member names cannot
    /// hold.
    /// </summary>
    public enum DatabaseCaseSensitive
    {
        [Description("Unspecified")]
        Unspecified,
        [Description("Case Sensitive")]
        CaseSensitive,
        [Description("Case Insensitive")]
        CaseInsensitive,
    }

    /// <summary>
    /// None is 0, meaning no database operation is running.
    /// </summary>
    public enum DatabaseOperations
    {
        None,
        Updating,
        Restoring,
        Anonymization,
        AliasUpdate = 5,
    }

    /// <summary>
    /// Active is 0, the default state.
    /// </summary>
    public enum DatabaseStates
    {
        Active,
        Locked,
        Error,
        Empty = 3,
    }

    /// <summary>
    /// Values start at 1, and 0 is not a defined tree type.
    /// </summary>
    public enum DecisionTreeType
    {
        StereotypeSelector = 1,
        WizardStep = 2,
        DecisionTree_IntellectorAuthoring = 3,
    }

    /// <summary>
    /// Standard is 0, the default creator.
    /// </summary>
    public enum DefCreators
    {
        Standard = 0,
        Custom,
    }

    /// <summary>
    /// Plan is 0, so a new definition defaults to Plan.
    /// </summary>
    public enum DefStates
    {
        Plan = 0,
        Active,
        Retired,
    }

    /// <summary>
    /// Undefined is 0, the default editor type.
    /// </summary>
    public enum DefaultEditorType
    {
        Undefined = 0,
        SimpleEditor,
        Wizard,
        Runtime,
        /// New members: kinds of their own that the callers name and no existing member holds.
        ObjectView = 12,
    }

    /// <summary>
    /// Values run from 1 to 3, and 0 is not a defined navigator.
    /// </summary>
    public enum DetailsNavigationType
    {
        CategoryNavigator = 1,
        LinkNavigator = 2,
        HtmlNavigator = 3
    }

    public enum DiagramIconType
    {
        Manual,
        Object
    }

    /// <summary>
    /// Bit flags: each operation owns one bit, so values combine with | and are tested with &amp;.
    /// Default is 0x4EB8 (Delete 0x8, Detach 0x10, Edit 0x20, ConfirmDelete 0x80, Navigate 0x200,
    /// Move 0x400, Resize 0x800, Show 0x4000), and All holds exactly the same bits, so the two
    /// compare equal.
    /// </summary>
    [Flags]
    public enum DiagramItemOperations
    {
        None = 0x00000000,
        Create = 0x00000001,
        CreateAsCopy = 0x00000002,
        Add = 0x00000004,
        Delete = 0x00000008,
        Detach = 0x00000010,
        Edit = 0x00000020,
		EditAfterCreate = 0x00000040,
        ConfirmDelete = 0x00000080,
        SetRights = 0x00000100,
        Navigate = 0x00000200,
        Move = 0x00000400,
        Resize = 0x00000800,
        Action = 0x00001000,
        MultiSelect = 0x00002000,
        Show = 0x00004000,
		/// <summary>
		/// CannotComeInGroup and CannotLeaveGroup take the bits that InstOperations gives to
		/// Message and Click. Casting between the two enums keeps the meaning of the bits only up
		/// to Show.
		/// </summary>
		CannotComeInGroup = 0x00008000,
		CannotLeaveGroup = 0x00010000,
		Default = Delete | Detach | Edit | ConfirmDelete | Navigate | Move | Resize | Show,
		/// <summary>
		/// DefaultForConnection is Default without Detach and Show: 0x4EB8 minus 0x10 and 0x4000
		/// gives 0xEA8.
		/// </summary>
		DefaultForConnection = Delete | Edit | ConfirmDelete | Navigate | Move | Resize,
		All = Delete | Detach | Edit | ConfirmDelete | Navigate | Move | Resize | Show
	}

    public enum DiagramLineCap
    {
        None,
        Angle,
        Triangle,
        ColoredTriangle,
        ArrowedTriangle,
        ColoredArrowedTriangle,
        Circle,
        Square,
        RelationOneToN,
        Rhomb,
        ColoredRhomb,
        LeftAngle,
        RightAngle,
        Flat,
        ArrowAnchor,
        DiamondAnchor,
        RoundAnchor,
        SquareAnchor
    }

    public enum DiagramLineCapSize
    {
        Small,
        Middle,
        Large,
        ExtraLarge
    }

    /// <summary>
    /// A flags enum in which only bit 0x1 is defined, so None (0) means no manipulation is allowed.
    /// </summary>
    [Flags]
    public enum DiagramManipulationType
    {
        None = 0x00,
        AllowLeafNodeSlicing = 0x1
    }

    /// <summary>
    /// Values start at 1, and 0 is not a defined dependency.
    /// </summary>
    public enum DiagramNameDependency
    {
        OwnName = 1,
        MasterName = 2,
        PrimaryMasterName = 3,
    }

    /// <summary>
    /// Values start at 1, and 0 is not a defined brush type.
    /// </summary>
    public enum DiagramShapeBackBrushType
    {
        Solid = 1,
        HorizontalGradient = 2,
        VerticalGradient = 3,
        AutoVerticalGradient = 4,
        AutoHorizontalGradient = 5,
    }

    /// <summary>
    /// Values start at 1, and 0 is not a defined scaling mode.
    /// </summary>
    public enum DiagramShapeImageScaling
    {
        Stretch = 1,
        Scale = 2,
        ScaleMin = 3,
        ScaleMinPos = 4,
        ProportionalClip = 6,
    }

    /// <summary>
    /// The backing type is byte, and No is 0, the default.
    /// </summary>
    public enum DocumentationRelevanceTypes : byte
    {
        No,
        Yes,
        Obsolete
    }
    public enum EditActions
    {
        None = 0,
        Created,
        Changed,
        Deleted
    }

    /// <summary>
    /// The backing type is byte, with String as 0 and the default.
    /// </summary>
    public enum EnumerationValuePropertyType : byte
    {
        String = 0,
        Integer = 1,
        IntegerValueCaption = 2,
        /// New members: kinds of their own that the callers name and no existing member holds.
        BinaryEnum = 3,
    }

    public enum ExpandEditModes
    {
        ReadOnly,
        All,
        ProtectedPublicOnly,
        PublicOnly,
    }

    /// <summary>
    /// Tree is 1, and the zero default matches no member.
    /// </summary>
    public enum ExplorerAppearance
    {
        Tree = 1,
        List,
        AlphabetControl,
        Empty,
    }

    /// <summary>
    /// Values start at 1, and 0 is not a defined explorer type.
    /// </summary>
    public enum ExplorerType
    {
        Explorer = 1,
        SelectorBasedObjectView,
    }

    /// <summary>
    /// The backing type is byte and the members are single bits. All is 0x0F, the union of the four
    /// usage types.
    /// </summary>
    [Flags]
    public enum FunctionUsageType : byte
    {
        Viewer = 0x01,
        DataEntry = 0x02,
        Functional = 0x04,
        Expert = 0x08,
        All = Viewer | DataEntry | Functional | Expert,
        NoUsage = 16,
        SingleSource = 64,
        /// No meaning readable from the callers: these names map to the neutral 0 (no flag).
        SwitchOnce = 0,
        /// Analysis (functional expert use) is the combination Functional | Expert: a switch tells it apart from FxAdmin.
        Analysis = Functional | Expert,
    }

    /// <summary>
    /// The values are fixed from 0 to 5, so existing numbers keep their meaning.
    /// </summary>
    public enum GPAppLinkType
    {
        BusinessFunction = 0,
        Report = 1,
        GraphicView = 2,
        GuideView = 3,
        ObjectView = 4,
        DataWorkbench = 5,

        /// New kinds of their own: the start views of a project (the designer lists them apart), and the
        /// solution and role destinations that the web view panel handles in cases of their own.
        StartView = 14, Solution = 15, Role = 16,
        /// A role as it is represented in a graphic view (the web view panel opens it with the role's
        /// view, in the case of the role).
        RepresentedRole = 17,
    }

    /// <summary>
    /// The backing type is byte. Value 3 has no name and Unknown is 4. Left, Center and Right are
    /// 0, 1 and 2 here, while HorizontalAlign uses 1, 2 and 3, and HorizontalAlignment puts Right
    /// before Center. Casting between these three enums by number does not keep the meaning.
    /// </summary>
    public enum HorAlignment : byte
    {
        Left,
        Center,
        Right,
        Unknown = 4,
    }

	/// <summary>
	/// NotSet is 0 and is the default value. Center is 2 here, but it is 1 in HorAlignment and 2 in
	/// HorizontalAlignment, where Right is 1.
	/// </summary>
	public enum HorizontalAlign
	{
		NotSet = 0,
		Left = 1,
		Center = 2,
		Right = 3,
		Justify = 4,
    }

	/// <summary>
	/// Right is 1 and Center is 2 here, the opposite order from HorAlignment and HorizontalAlign.
	/// </summary>
	public enum HorizontalAlignment
	{
		Left,
		Right,
		Center,
		Auto = 4,
		Justify = 5,
	}

    /// <summary>
    /// The backing type is byte, and Left is 0, the default.
    /// </summary>
    public enum HorizontalPosition : byte
    {
        Left = 0,
        Middle = 1,
        Right = 2,
    }

    public interface IAlfaAnonymizationManager
    {
        string GetAnonymizedUserName(string userName);
    }

    public interface IAlfaArray
    {

        //! Zestaw metod DLL (VB).
        #region regionProcDLL

        //! <summary>Uniwersalna metoda.</summary>
        /*!	<returns>object</returns>
				<remarks>ItemAt(index As Long) As Object</remarks> */
        object ItemAt(int index);
        //! <summary>Uniwersalna metoda.</summary>
        /*!	<remarks>AddItem(obj As Object)</remarks> */
        void AddItem(object obj);
        //! <summary>Uniwersalna metoda.</summary>
        /*!	<remarks>AdjoinItem(obj As Object)</remarks> */
        void AdjoinItem(object obj);
        //! <summary>Uniwersalna metoda.</summary>
        /*!	<returns>Long</returns>
				<remarks>GetCount() As Long</remarks> */
        int GetCount();
        //! <summary>Uniwersalna metoda.</summary>
        /*!	<remarks>Clear()</remarks> */
        void Clear();
        //! <summary>Uniwersalna metoda.</summary>
        /*!	<returns>TorlafenArray</returns>
				<remarks>Copy() As TorlafenArray</remarks> */
        IAlfaArray Copy();
        //! <summary>Uniwersalna metoda.</summary>
        /*!	<remarks>Set(anArray As TorlafenArray)</remarks> */
        void Set(IAlfaArray anArray);
        //! <summary>Uniwersalna metoda.</summary>
        /*!	<remarks>Set(srcString As FixedString, Optional del As FixedString)</remarks> */
        void Set(string srcString);
        //! <summary>Uniwersalna metoda.</summary>
        /*!	<remarks>Set(srcString As FixedString, Optional del As FixedString)</remarks> */
        void Set(string srcString, char del);
        //! <summary>Uniwersalna metoda.</summary>
        /*!	<param name="srcString"><see cref="string"/></param>
				<param name="dels"><see cref="char[]"/></param>
				<remarks>Set(srcString As FixedString, Optional dels[] As FixedString)</remarks> */
        void Set(string srcString, char[] dels);
        //! <summary>Uniwersalna metoda.</summary>
        /*!	<remarks>RemoveItem(obj As Object)</remarks> */
        void RemoveItem(object obj);
        //! <summary>Uniwersalna metoda.</summary>
        /*!	<remarks>PutIntoStream(aWriter As TorlafenStreamWriter)</remarks> */
        void PutIntoStream(BinaryWriter aWriter);
        //! <summary>Uniwersalna metoda.</summary>
        /*!	<remarks>GetFromStream(aReader As TorlafenStreamReader)</remarks> */
        void GetFromStream(BinaryReader aReader);

        #endregion

        //! Zestaw metod skryptowych.
        #region regionProcScript

        //! <summary>Uniwersalna metoda.</summary>
        /*!	<returns>String</returns>
				<remarks>ToText() As String</remarks> */
        string ToText();
        //! <summary>Uniwersalna metoda.</summary>
        /*!	<remarks>SetFromText(text As String)</remarks> */
        void SetFromText(string text);
        //! <summary>Uniwersalna metoda.</summary>
        /*!	<returns>String</returns>
				<remarks>ToCommaString() As String</remarks> */
        string ToCommaString();

        #endregion

    }


    public interface IAlfaClassSettingsArrayService
    {
        //! <summary>Uniwersalna metoda.</summary>
        /*!	<returns>TorlafenClassSettings</returns>
				<remarks>FindByName(aName As FixedString) As TorlafenClassSettings</remarks> */
        AlfaClassSettings FindByName(string aName);
        //! <summary>Uniwersalna metoda.</summary>
        /*!	<returns>TorlafenClassSettings</returns>
				<remarks>FindByClass(aClassName As FixedString, aStereotype As FixedString) As TorlafenClassSettings</remarks> */
        AlfaClassSettings FindByClass(string aClassName, string aStereotype);
        //! <summary>Uniwersalna metoda.</summary>
        /*!	<returns>TorlafenClassSettings</returns>
				<remarks>FindDefaultByClass(aClassName As FixedString, aStereotype As FixedString) As TorlafenClassSettings</remarks> */
        AlfaClassSettings FindDefaultByClass(string aClassName, string aStereotype);
        //! <summary>Uniwersalna metoda.</summary>
        /*!	<remarks>FindByClass(aClassName As FixedString, aStereotype As FixedString, trgArray As TorlafenClassSettingsArray)</remarks> */
        void FindByClass(string aClassName, string aStereotype, AlfaClassSettingsArray trgArray);
    }

    public interface IAlfaControlItem
    {
        int Width { get; set; }
        int Height { get; set; }
        int RowIndex { get; set; }
        int ColIndex { get; set; }
        int RowSpan { get; set; }
        int ColSpan { get; set; }
        string Dock { get; set; }
        AlfaControlStyle Style { get; set; }
        bool AutoSize { get; set; }

    }

    public interface IAlfaDesignLightInfo
    {
        AlfaAccessibility Accessibility { get; set; }
        Visibility Visibility { get; set; }
    }

    public interface IAlfaDiagram
    {
        string Name { get; }
        string ClassName { get; }
        string DiagramDefName { get; }
        NodeImage GetIconImage(string imagePath, bool bLarge);
        AlfaReference BaseReference { get; }
        AlfaReference ContextReference { get; }
        AlfaReference Reference { get; }
        ErrorState ErrorState { get; }
        int Width { get; }
        int Height { get; }
        string Parameters { get; }
        string ViewParameters { get; }
        string ControlParameters { get; }
        AlfaGlobalVars Globals { get; }
        AlfaDiagramObjectArray Objects { get; }
    }

    /// <summary>
    /// Dispose is declared here without IDisposable, so a using statement does not accept this
    /// interface type; callers must call Dispose explicitly.
    /// </summary>
    public interface IAlfaDiagramGraphObject
    {
        int UniqueId { get; set; }
        int ClipNumber { get; set; }
        AlfaDiagram Owner { get; set; }
        bool Modified { get; set; }
        void Dispose();
    }

    public interface IAlfaDiagramHandler
    {
        void InitializeHandler(AlfaEmptySemanticEngine anEngine);
        void SetSqlFilterForConnections(AlfaDiagram aDiagram, object conArray);
    }

    public interface IAlfaDiagramLink : IAlfaDiagramObject
    {
        IAlfaLinkArrow StartArrow { get; }
        IAlfaLinkArrow EndArrow { get; }
        IAlfaDiagramNode From { get; }
        IAlfaDiagramNode To { get; }
        LinkDecorationArray Decorations { get; set; }
        void SetDecoration(AlfaDecorationPosition aPosition, string aText);
        bool ExistsSameConnection();
    }

    /// <summary>
    /// Current hides IEnumerator.Current with a typed getter. Code holding only the IEnumerator
    /// reference gets the untyped object getter.
    /// </summary>
    public interface IAlfaDiagramLinkEnumerator : IEnumerator
    {
        IAlfaDiagramLink Current { get; }
    }

    public interface IAlfaDiagramManager : IDisposable
    {
        object ModelSource { get; }
        IAlfaDiagramObjectProvider ObjectProvider { get; }
        AlfaDiagramGroupArray Groups { get; }
        AlfaDiagramDescriptionArray DiagramDefs { get; }
        AlfaDiagramDescription GetDiagramDef(string aName);
        AlfaDiagram GetDiagram(string groupName, string itemName);
        AlfaDiagram GetToolboxItem(string groupName, string itemName);
        AlfaDiagram GetToolboxItem(string aSource);
        bool HasUserItem(AlfaNodeDescription aNodeDef, string aSource);
        bool HasUserLink(AlfaConnectionDescription aConDef, string aSource);
        AlfaDiagramArray GetCustomItems(string aSource);
        AlfaDiagramArray GetAvailableItems(string aSource);
        void ReleaseImage(AlfaReference refImage, AlfaDiagram aDiagram);
        void ReleaseImage(string imagePath, AlfaDiagram aDiagram);
        NodeImage ReadImage(AlfaReference refImage, AlfaDiagram aDiagram);
        NodeImage ReadImage(string imagePath, AlfaDiagram aDiagram);
        NodeImage GetIconImage(string imagePath, AlfaDiagram aDiagram);
        NodeImage GetIconImage(string imagePath, bool bLarge, AlfaDiagram aDiagram);
        NodeImage GetIconImage(string imagePath, AlfaIconType alfaIconType, AlfaDiagram aDiagram);
        NodeImage GetObjectIconImage(AlfaReference anObjRef, AlfaDiagram aDiagram, string anIconProp = "");
        NodeImage GetObjectIconImage(AlfaDiagramUserItem aNode, string anIcon, bool bLarge);
        string GetValueString(AlfaReference aRef, string propertyName, AlfaDiagram aDiagram);
        AlfaReference GetValueReference(AlfaReference aRef, string propertyName, AlfaDiagram aDiagram);
        bool IsValueDefined(AlfaReference aRef, string propertyName, AlfaDiagram aDiagram);
        string GetObjectImage(AlfaReference aRef, AlfaDiagram aDiagram);
        void FillDiagramShapeProperties(AlfaDiagram aDiagram, bool bSetObjectStereotypes = true);
		void FillDiagramShapeProperties(AlfaDiagramUserItemArray uiObjects, AlfaDiagram aDiagram, bool bSetObjectStereotypes = true);
        void FillConnectionDecorations(AlfaDiagram aDiagram);
        string TranslateMM(string anOriginal);
        object GetContext(AlfaDiagram aDiagram);
        void GetObjectImages(System.Collections.Hashtable refHash, AlfaDiagram aDiagram);
        DateTime GetDiagramLastTimestamp(AlfaDiagram aDiagram);
        void UpdateChangeComment(AlfaDiagram aDiagram, string aComment);
    }

    public interface IAlfaDiagramNode : IAlfaDiagramNodeBase, IAlfaDiagramObject
    {
        IAlfaDiagramLinkEnumerator Inputs { get; }
        IAlfaDiagramLinkEnumerator Outputs { get; }
    }

    public interface IAlfaDiagramNodeBase : IAlfaDiagramObject
    {
        string Text { get; set; }
        NodeImage Image { get; set; }
        string ImageName { get; set; }
        AlfaDRect Box { get; set; }
        double RoundSize { get; set; }
    }

    public interface IAlfaDiagramObject
    {
        AnchorStyles Anchor { get; set; }
        PenAttributes PenAttr { get; }
        TextAttributes TextAttr { get; }
        Color BackColor { get; set; }
        AlfaReference ObjRef { get; set; }
		AlfaReference ActiveRef { get; set; }
        bool Visible { get; set; }
        bool Enabled { get; set; }
        string ItemSource { get; set; }
        IAlfaDiagramObject GroupOwner { get; }
        string Parameters { get; }
        DiagramItemOperations ItemOperations { get; set; }
        Color[] GetColorList(int count);
        bool CanLeaveGroup { get; set; }
        bool CanComeInGroup { get; set; }
        bool CanSelect { get; set; }
        bool CanShow { get; set; }
        bool CanNavigate { get; set; }
        bool CanMove { get; set; }
        bool CanResize { get; set; }
        bool CanDelete { get; set; }
        bool CanDetach { get; set; }
        bool CanEdit { get; set; }
        bool CanConfirmDelete { get; set; }
        bool CanSetRights { get; set; }
        bool Submit { get; set; }
        string ToolTip { get; set; }
        bool IsAggregate { get; }
        string NavigationUrl { get; set; }
        object GenInfo { get; set; }
        int MaxTextLines { get; set; }
    }

    public interface IAlfaDiagramObjectDescription
    {
        AlfaMethodArray Methods { get; }
        string AddSelector { get; set; }
        DiagramItemOperations ItemOperations { get; set; }
        AlfaDiagramObjectImage Source { get; set; }
        string ClassName { get; set; }
        bool CanChangeSource { get; set; }
        AlfaStrArray SubstitutableShapes { get; set; }
        string ShowName { get; }
    }

    public interface IAlfaDiagramObjectManager
    {
        AlfaDiagramObjectArray GetSemanticNodes();
        AlfaDiagramLinkArray GetConnections();
        IAlfaDiagramLink FindLink(string aName);
        IAlfaDiagramNodeBase FindNodeBase(string aName);
        IAlfaDiagramNode FindNode(string aName);
        void DeleteObject(IAlfaDiagramObject anObject);
        IAlfaDiagramNode CreateNode(AlfaReference aRef, string itemSource, AlfaDRect rc);
        IAlfaDiagramLink CreateConnection(IAlfaDiagramNode from, IAlfaDiagramNode to, AlfaReference aRef, string itemSource);
        IAlfaDiagramLink CreateConnection(IAlfaDiagramNode from, IAlfaDiagramNode to, string itemSource);
        IAlfaDiagramObject CreateObject(string objectName, AlfaDRect rc);
        void CreateLinkDecoration(IAlfaDiagramLink aLink, AlfaDecorationPosition aPosition, string aText);
        void SubstituteReference(IAlfaDiagramObject anObject, AlfaReference newRef);
    }

    public interface IAlfaDiagramObjectProvider : IDisposable
    {
        AlfaDiagramObject CreateObjectByAlfaClassName(string alfaClassName);
        AlfaDiagramObject CreateObjectByName(string name);
        AlfaDiagramObject CreateObjectByShortName(string aShortName);
        AlfaDiagramObject CreateObjectByTypeName(string typeName);
        void GetObjectCreateActions(ref AlfaDiagramObjectActionArray actions);
        AlfaStrArray GetObjectNames(bool bAll, bool bIncludeObsolete);
    }

    public interface IAlfaDiagramPortOwner
    {
        List<AlfaDiagramPort> Ports { get; }
    }

    public interface IAlfaDiagramStructure : IAlfaDiagramObject
    {

        double WidthRatio { get; set; }
        double HeightRatio { get; set; }
        double VertRatio { get; set; }
        double HorzRatio { get; set; }
        double ShadowRatio { get; set; }
        double HorzMargins { get; set; }
        double VertMargins { get; set; }
        Color ItemBoxColor { get; set; }
        Color ItemBoxBackColor { get; set; }
        Color ItemLinkColor { get; set; }
        bool ItemShadow { get; set; }
        Color ItemShadowColor { get; set; }
        AlfaOrientation Orientation { get; set; }
        bool AutoMaximize { get; set; }
        bool ProportionDef { get; set; }
        IAlfaStructureItem CreateRoot(AlfaReference aRef);
        IAlfaStructureItem CreateRoot(string aText);
    }

    public interface IAlfaDynamicCodeOwner
    {
        AlfaReference Reference { get; set; }
        AlfaDynamicCodeInfo DynamicCode { get; set; }
        string AssemblyName { get; set; }
        string AssemblyClass { get; set; }
        string GetDynamicCodeTemplate();
    }

	public interface IAlfaHelpProvider
	{
		string HelpFile { get; set; }
	}

	public interface IAlfaItemActiveArea
	{
		object SystemTag { get; set; }
		string Category { get; set; }
		bool Visible { get; set; }
		AlfaReference Reference { get; set; }
		string ToolTip { get; set; }
		bool Submit { get; set; }
		int Id { get; set; }
		int ObjectId { get; set; }
		string DesignName { get; set; }
		string NavigationUrl { get; set; }
		Rectangle Rect { get; set; }
	}

	/// <summary>
	/// Writing and reading go through TorlafenJsonWriter and TorlafenJsonReader, not directly
	/// through System.Text.Json.
	/// </summary>
	public interface IAlfaJsonSerializable
	{
        void WriteJson(AlfaJsonWriter aWriter);
		void ReadJson(AlfaJsonReader aReader);
	}

    public interface IAlfaLinkArrow
    {
        AlfaLinkArrowStyle Style { get; set; }
        AlfaLinkArrowSize Size { get; set; }
    }

    /// <summary>
    /// Both string and TorlafenLogEntryType overloads of Write exist. WriteError also accepts an
    /// Exception directly.
    /// </summary>
    public interface IAlfaLogWriter
    {
        bool IsVerboseMode { get; set; }
        bool IsOpen{get;}
        void Write(string anEntryType, string aMessage);
        void Write(AlfaLogEntryType anEntryType, string aMessage);
        void WriteInfo(string anInfo);
		void WriteWarning(string aWarning);
        void WriteError(string anError);
        void WriteError(Exception ex);
    }

    public interface IAlfaMethodContainer
    {
        AlfaMethodArray GetExecutableMethods();
    }
  
	public interface IAlfaObjectRecursiveEqualityComparer
	{
		//! Zestaw metod skryptowych.
		#region regionProcScript

		//! <summary>Uniwersalna metoda.</summary>
		/*!	<returns>Boolean</returns>
				<remarks>EqualsRecursive(obj As Object) As Boolean</remarks> */
		bool EqualsRecursive(object obj);

		#endregion

	}

    public interface IAlfaQueryScan
    {
      QueryInfoObject ScanForQueries();
    }
    public interface IAlfaRequestContext
    {
        //
        // Podsumowanie:
        //     This function requests a string representation of depending on the current runtime environement.
        //     For web applications request is mapped to virtual path but for non-web applications absolute file path of given argument will be returned.
        string MapPath(string anUrl);
        
        void AddResponseHeader(string name, string value);
        //
        // Podsumowanie:
        //     Gets the current HTTP file collection.
        IList<AlfaRequestFile> Files { get; }
        //
        // Podsumowanie:
        //     Gets a collection of HTTP headers.
        System.Collections.Specialized.NameValueCollection Headers { get; }
        //
        // Podsumowanie:
        //     Gets a collection of Web server variables.
        System.Collections.Specialized.NameValueCollection ServerVariables { get; }
        //
        // Podsumowanie:
        //     Gets a collection of form variables.
        System.Collections.Specialized.NameValueCollection Form { get; }
        //
        // Podsumowanie:
        //     Gets a collection of HTTP query string variables.
        System.Collections.Specialized.NameValueCollection QueryParameters { get; }
        //
        // Podsumowanie:
        //     Gets the IP host address of the remote client.
        string UserHostAddress { get; }
        //
        // Podsumowanie:
        //     Gets the DNS name of the remote client.
        string UserHostName { get; }
        //
        // Podsumowanie:
        //     Gets the raw contents of the incoming HTTP entity body.
        Stream InputStream { get; }
        //
        // Podsumowanie:
        //     Gets the HTTP data output stream.
        Stream ResponseOutputStream { get; }

        //
        // Podsumowanie:
        //     Gets information about the URL of the client's previous request that linked to
        //     the current URL.
        Uri UrlReferrer { get; }
        //
        // Podsumowanie:
        //     Gets a value indicating whether the client is sending a client certificate.
        bool ClientCertificatePresent { get; }
        //
        // Podsumowanie:
        //     Gets an ASCII string representation of the client certificate issuer field (fields:
        //     c, o, ou, cn, l, s, and email).
        string ClientCertificateSubject { get; }
        //
        // Podsumowanie:
        //     Gets the ASP.NET application's virtual application root path on the server.
        string RequestApplicationPath { get; }
        //
        // Podsumowanie:
        //     Gets information about the URL of the current request.
        Uri Url { get; }

        //
        // Podsumowanie:
        //     Gets information about the web browser.
        string BrowserName { get; }
        int BrowserMajorVersion { get; }
        string UserAgent { get; }

        /// <summary>
        /// Called before content is written, so the response is not held in caches.
        /// </summary>
        void SetResponseNonCahceable();
        int ResponseStatusCode { get; set; }
        /// <summary>
        /// Ends the current response. Callers should finish writing to ResponseOutputStream first.
        /// </summary>
        void ResponseEnd();
    }

    /// <summary>
    /// Values are stored and read by string key through the indexer, and Remove drops one key.
    /// Abandon ends the whole session.
    /// </summary>
    public interface IAlfaSessionState
    {
        //
        // Podsumowanie:
        //     Gets or sets an session
        object this[string key] { get; set; }
        //
        // Podsumowanie:
        //     Gets the unique session identifier for the session.
        string SessionID { get; }

        void Remove(string key);  
        /// <summary>
        /// Timeout is read-only through this interface.
        /// </summary>
        int Timeout { get; }
        //
        // Podsumowanie:
        //     Cancels the current session.
        void Abandon();
    }

    public interface IAlfaStructureItem
	{
		string Text { get; }
		AlfaReference Reference { get; }
		IAlfaStructureItem CreateChild(AlfaReference aRef);
		IAlfaStructureItem CreateChild(string aText);
	}

	public interface IAlfaStyle
	{
		AlfaControlStyle Style { get; set; }
	}

	public interface IIxviDexInfo
	{
		//! Zestaw atrybutów.
		#region regionAttributes

		/*!	<value name="TechInfo"><see cref="IxviDexInfo"/></value>
				<code language="VB.NET">Public TechInfo As IxviDexInfo</code> */
		IxviDexInfo TechInfo { get; }
		#endregion

	}
    /// <summary>
    /// Execution objects are sortable through IComparable and carry definition attributes, design
    /// access info, technical info and XML serialization together.
    /// </summary>
    public interface IExecutionObject : System.IComparable, IAlfaDesignLightInfo, IIxviDexInfo, IDefAttributes, IAlfaXmlSerializable
    {
        string Group { get; set; }
    }
	/// <summary>
	/// ReadXml takes a plain XmlReader, but WriteXml takes the project's TorlafenXmlWriter, so
	/// reading and writing use different reader and writer types.
	/// </summary>
	public interface IAlfaXmlSerializable
	{
		//! Zestaw metod skryptowych.
		#region regionProcScript

		//! <summary>Uniwersalna metoda.</summary>
		/*!	<remarks>ReadXml(xmlReader As XmlReader)</remarks> */
		void ReadXml(XmlReader xmlReader);
		//! <summary>Uniwersalna metoda.</summary>
		/*!	<remarks>WriteXml(xmlWriter As TorlafenXmlWriter)</remarks> */
		void WriteXml(AlfaXmlWriter xmlWriter);

		#endregion

		

		//! Zestaw atrybutów.
		#region regionAttributes


		//! <summary>Uniwersalna metoda.</summary>
		/*!	<value name="XmlElementTag"><see cref="string"/></value>
				<code language="VB.NET">Public Get XmlElementTag As FixedString</code> */
        string XmlElementTag { get; }

        #endregion

    }

	public interface IAssistantOwner
	{
		string Name { get; }
		string Assistant { get; }
		DefaultEditorType AssistantEditorType { get; }
		bool AssistantTransactionRequired { get; }
	}

    /// <summary>
    /// Work items are delegates that take a CancellationToken and return a ValueTask. Producers
    /// queue them and a consumer awaits DequeueAsync to take the next one.
    /// </summary>
    public interface IBackgroundTaskQueue
    {
        ValueTask QueueBackgroundWorkItemAsync(Func<CancellationToken, ValueTask> workItem);
        /// <summary>
        /// The token passed here belongs to the dequeue call. Each work item receives its own token
        /// when it is invoked.
        /// </summary>
        ValueTask<Func<CancellationToken, ValueTask>> DequeueAsync(CancellationToken cancellationToken);
    }

	public interface IButtonContainer : IAlfaDesignLightInfo
	{
		AlfaButtonArray Buttons { get; }
	}

    public interface IDefAttributes : IAlfaXmlSerializable
    {
        //! Zestaw atrybutów.
        #region regionAttributes

        /*!	<value name="Name"><see cref="string"/></value>
				<code language="VB.NET">Public Name As FixedString</code> */
        string Name { get; set; }

        /*!	<value name="Changed"><see cref="bool"/></value>
				<code language="VB.NET">Public Changed As Boolean</code> */
        bool Changed { get; set; }
        /*!	<value name="Reference"><see cref="TorlafenReference"/></value>
				<code language="VB.NET">Public Reference As TorlafenReference</code> */
        AlfaReference Reference { get; set; }
        /// <summary>
        /// CachedDef is a flag that sits beside Changed on every definition.
        /// </summary>
        bool CachedDef { get; set; }
        #endregion

    }

    /// <summary>
    /// Combines the definition contracts with ActiveID, and CreateDefConfig produces a new
    /// configuration for the definition.
    /// </summary>
    public interface IDefMultipleConfigurable : IIxviDexInfo, IAlfaXmlSerializable, IAlfaDesignLightInfo, IDefAttributes
    {
        //! Zestaw atrybutów.
        #region regionAttributes
        string ActiveID { get; }
        DefConfigSet ConfigSet { get; set; }

        #endregion

        IDefConfig CreateDefConfig();
    }

    public interface INameable
    {
        //! Zestaw atrybutów.
        #region regionAttributes
        string Name { get; set; }
        #endregion
    }

    public interface IQueryOwner
    {
        void ScanForQueries(QueryInfoObject obj);
    }
    public interface IRuntimePlatformService
    {
        //
        // Podsumowanie:
        //     Returns an url-encoded representation of the specified string.
        string UrlEncode(string aSource);
        //
        // Podsumowanie:
        //     Converts a string into an HTML-encoded string, and returns the output.
        string HtmlEncode(string aSource);
        //
        // Podsumowanie:
        //     Converts a string into a JavaScript-encoded string, and returns the output.
        string JavaScriptStringEncode(string aSource);
        //
        // Podsumowanie:
        //     Encodes an input string for use in HTML.
        string AntiXSSHtmlEncode(string aSource, bool useNamedEntities);
        //
        // Podsumowanie:
        //     Encodes an input string for use in URL HTML attribute.
        string AntiXSSUrlEncode(string aSource);

        /// <summary>
        /// The returned delegate takes a double and an int and returns a double, and the rule
        /// passed in selects which delegate is returned.
        /// </summary>
        Func<double, int, double> GetCustomerFacedNumberRoundingMethod(AlfaCustomerFacedMidPointRoundingRule aRule);
    }

    public interface ITypedControl
    {
        string Type { get; }
    }

    /// <summary>
    /// Undo and Redo receive the same operation object and argument array, so a handler must be
    /// able to reverse and replay from those inputs alone.
    /// </summary>
    public interface IUndoHandler
    {
        void Undo(object operation, object[] args);
        void Redo(object operation, object[] args);
    }
    /// <summary>
    /// Apply takes another undo item as its source.
    /// </summary>
    public interface IUndoItem
    {
        void Apply(IUndoItem sourceObject);
    }

	/// <summary>
	/// None is 0, the default.
	/// </summary>
	public enum InplaceEditChoicePresentationStyle
	{
		None = 0,
		FixedList,
		MultiselectFixedList,
		TypeAhead,
		TypeAheadWithSelector,
		/// <summary>New kind: the choices as radio buttons (the classic dataset control keeps it apart from the lists).</summary>
		RadioButtons = 10,
	}
	/// <summary>
	/// Bits up to Show (0x4000) have the same values and names as in DiagramItemOperations. Message
	/// (0x8000) and Click (0x10000) differ from that enum.
	/// </summary>
	[Flags]
    public enum InstOperations
    {
        None = 0x00000000,
        Create = 0x00000001,
        CreateAsCopy = 0x00000002,
        Add = 0x00000004,
        Delete = 0x00000008,
        Detach = 0x00000010,
        Edit = 0x00000020,
        EditAfterCreate = 0x00000040,
        ConfirmDelete = 0x00000080,
        SetRights = 0x00000100,
        Navigate = 0x00000200,
        Move = 0x00000400,
        Resize = 0x00000800,
        Action = 0x00001000,
        MultiSelect = 0x00002000,
        Show = 0x00004000,
        Message = 0x00008000,
        Click = 0x00010000,
        /// <summary>
        /// All lists every member except None and Message, so (All &amp; Message) is zero.
        /// </summary>
        All = Create | CreateAsCopy | Add | Delete | Detach | Edit | EditAfterCreate | ConfirmDelete | SetRights | Navigate | Move | Resize | Action | MultiSelect | Show | Click,
        Save = 262144,
    }

    /// <summary>
    /// Legacy is 0, the default when no browser is recognised.
    /// </summary>
    public enum InternetBrowser
    {
        Legacy = 0,
        Chrome,
        Mozilla,
        Opera,
        IE7,
        IE8,
        IE9,
        IE10,
        Gecko,
        iPad,
        Android,
        /// New members: kinds of their own that the callers name and no existing member holds.
        Safari = 11,
    }

    /// <summary>
    /// The backing type is byte, and None is 0, the default.
    /// </summary>
    public enum ItemAreaShape : byte
    {
        None = 0,
        Circle = 1,
        Rectangle = 2,
        Polygon = 3,
        SvgShape = 4,
    }

    /// <summary>
    /// Members are written out of numeric order and no member has the value 2. Code that compares
    /// levels numerically should go by the assigned values, not by their order here.
    /// </summary>
    public enum LogLevelDepth
    {
        //
        // Podsumowanie:
        //     Debugowanie.
        Debug = 1,


        //
        // Podsumowanie:
        //     Anuluj dziennik logów.
        None = int.MaxValue,
        //
        // Podsumowanie:
        //     Informacja.
        Information = 3,

        //
        // Podsumowanie:
        //     Ostrzeżenie.
        Warning = 4,

        //
        // Podsumowanie:
        //     Błąd.
        Error = 5,
    }

    /// <summary>
    /// This is a ulong flags enum, and each subject is one distinct power of two, so a single mask
    /// can enable any mix of subjects. A new subject must take the next free bit, 262144UL
    /// (0x40000), or it will overlap an existing one.
    /// </summary>
    [Flags]
    public enum LogSubjects : ulong
    {
        None = 0UL,
        System = 1UL,
        UserLogon = 2UL,
        Workflow = 4UL,
        ADIF = 8UL,
        Report = 16UL,
        Publication = 32UL,
        Database = 64UL,
        REST = 128UL,
        SSO = 256UL,
        Event = 512UL,
        Conditions = 1024UL,
        License = 2048UL,
        MonitoringEvents = 4096UL,
        //
        // Podsumowanie:
        //     Logowania web aplikacji pochodzące z żądań JS oraz błędów JS.
        WebApplication = 8192UL,
        GitIntegration = 16384UL,
        ResetPassword = 32768UL,
        Email = 65536UL,
        Performance = 131072UL,
        General = 262144UL,
        Core = 524288UL,
        Exception = 1048576UL,
        Error = 2097152UL,
        Application = 4194304UL,
        Audit = 8388608UL,
        Layout = 16777216UL,
        Data = 33554432UL,
        Import = 67108864UL,
        Diagram = 134217728UL,
        Debug = 268435456UL,
        Presentation = 536870912UL,
        Query = 1073741824UL,
        Startup = 2147483648UL,
        Settings = 4294967296UL,
        Authentication = 8589934592UL,
        Translation = 17179869184UL,
        Jobs = 34359738368UL,
        Server = 68719476736UL,
        Session = 137438953472UL,
        Internal = 274877906944UL,
        Help = 549755813888UL,
        DesignTime = 1099511627776UL,
        Bookmark = 2199023255552UL,
        Model = 4398046511104UL,
        Xml = 8796093022208UL,
        Indicator = 17592186044416UL,
        Anonymization = 35184372088832UL,
        ArtifactHandling = 70368744177664UL,
        Security = 140737488355328UL,
        AmazonSvcModule = 281474976710656UL,
        Csm = 562949953421312UL,
        DataWorkbench = 1125899906842624UL,
        RightsRules = 2251799813685248UL,
        Port = 4503599627370496UL,


        All = ulong.MaxValue,

    }

    public enum MMContent
    {
        All,
        RestV2,
        application_json = 2,
    }

    /// <summary>
    /// The values 0 to 5 follow the same numbering as the Windows Forms MessageBoxButtons enum.
    /// Accept, ConfirmYesNo and OKDelete (6 to 8) are added beyond those.
    /// </summary>
    public enum MessageBoxButtons
    {
        OK = 0,
        OKCancel = 1,
        AbortRetryIgnore = 2,
        YesNoCancel = 3,
        YesNo = 4,
        RetryCancel = 5,
        Accept = 6,
        ConfirmYesNo = 7,
        OKDelete = 8,
        NoYes = 11,
        None = 9,
        /// One OK button that answers "yes" (the web message form shows it apart from YesNo).
        YesDefault = 13,
    }

    /// <summary>
    /// Description gives a readable label for each file type, and the member names read as the file
    /// extensions.
    /// </summary>
    public enum MetaModelFiles
    {
        [Description("XML File")]
        XML,
        [Description("Meta Model Object File")]
        AMMX,
        [Description("Meta Model Object Lock File")]
        AMML,
        [Description("Meta Model File")]
        AMM,
    }

    /// <summary>
    /// Values start at 1, and 0 is not a defined group type.
    /// </summary>
    public enum NodeGroupType
    {
        PropertyBased = 1,
        BackPropertyBased = 2,
        QueryBased = 3,
        NativeSqlBased = 4,
        List = 6,
    }

    /// <summary>
    /// ObjectView is 0 and is the default mode.
    /// </summary>
    public enum ObjectViewMode
    {
        ObjectView = 0,
        Cockpit = 1,
        Workspace = 2,
        GraphicView = 3,
        /// <summary>
        /// Undefined and Normal share the value 4, so they compare equal and ToString on 4 can give
        /// either name. GuidedDataView follows Normal and is 5.
        /// </summary>
        Undefined = 4,
        Normal = 4,
        GuidedDataView,
        ContentArea = 7,
        HideInclude = 10,
        HTML = 11,
        Data = 12,
        WebPage = 13,
        TableOfContents = 14,
        Show = 16,
        SelectWindow = 17,
        PreviewObjectView = 18,
        Maximized = 21,
        Json = 22,
        Edit = 23,
        Design = 24,
        Copy = 25,
        Compact = 26,
        CockpitEdit = 27,
        BaseControl = 28,
        Add = 30,

        /// New mode of its own: output for printing (controls drop their interactive parts).
        Print = 31,
    }

    /// <summary>
    /// Horizontal is 1 and Vertical is 2, so 0 is not a valid orientation.
    /// </summary>
    public enum POOrientation
    {
        Horizonatl = 1,
        Vertical = 2,
    }

    /// <summary>
    /// The backing type is byte. The named formats are 0 to 6, and UNKNOWN is set to 100 so it
    /// stays apart from any format appended after SVG.
    /// </summary>
    public enum PicType : byte
    {
        BMP, GIF, JPEG, PNG, TIFF, EMF, SVG, UNKNOWN = 100,
    }
}
