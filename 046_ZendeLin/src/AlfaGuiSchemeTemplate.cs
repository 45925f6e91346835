/*
 * Declares a GUI scheme's design-time settings as public fields, each tagged with an AlfaDMember
 * attribute that pairs a caption with an identifier-like key and can add a group, an editor kind,
 * a converter type or the name of a template type that edits it. There are no methods: the empty
 * constructor leaves every field at its language default, and code outside the class both fills
 * and reads the fields, so no call order applies here. Values come as Color structs, strings
 * holding colors or free text, ints edited through named templates, bools and enums, and one kind
 * of setting does not always use one shape. The nested GroupNames class supplies some group
 * captions as constants, while other groups are spelled as literals in each attribute. Nothing in
 * the class checks a value or keeps related fields consistent.
 */
using System;
using QuanoLix;
using System.Drawing;
using AlfaCore;

namespace ZendeLin
{
	/// <summary>
	/// The AlfaClass tag carries the string given and nothing more is defined here; the class has
	/// only fields and one nested constant holder. Every value is therefore set and read from
	/// outside, and adding a setting means adding a field plus its attribute, with no other code to
	/// update in this class.
	/// </summary>
	[AlfaClass("AlfaDesignTemplate")]
	public class AlfaGuiSchemeTemplate
	{

		/// <summary>
		/// Assigns nothing, so a new instance starts with null in each string field, false in each
		/// bool, 0 in each int, the zero value of each enum and default(Color), equal to
		/// Color.Empty, in each Color field. Any real starting values must come from whoever fills
		/// the object.
		/// </summary>
		public AlfaGuiSchemeTemplate()
		{
		}
		/// <summary>
		/// Group captions reused by several members below. They are const, so C# copies each value
		/// into every attribute that names it at compile time; changing a value here regroups only
		/// the members that refer to the constant, not members that write the same text as a
		/// literal.
		/// </summary>
		internal class GroupNames
		{
			/// <summary>
			/// Group for every automated-assistant position field, from the default position
			/// through guided navigation; all of them also name the same position template, so a
			/// new field in this group takes both values from its neighbours.
			/// </summary>
			internal const string AutAssistWinPos = "Automated Assistant Positions";
			/// <summary>
			/// Group for the int skin fields of the assistant and bot windows; the Teams panel skin
			/// is declared among them but uses TeamsWinStyles, so it falls into its own group.
			/// </summary>
			internal const string AutWinSkins = "Secondary Window Skins";
			/// <summary>
			/// Referred to by one member only, teamsCollaborationPanelSkin.
			/// </summary>
			internal const string TeamsWinStyles = "MS Teams Collaboration Panel";
			/// <summary>
			/// No member refers to this constant: the four slide-in fields write the same text as a
			/// literal. Changing this value therefore moves no member, and changing the literal
			/// there makes the two texts differ.
			/// </summary>
			internal const string MainSlideInBar = "Slide-In Toolbar";
			/// <summary>
			/// Shared by the presentation-object and object-profile toolbar style ints, which also
			/// share one template.
			/// </summary>
			internal const string ToolbarStyles = "Toolbars";
			/// <summary>
			/// Referred to only by datasetHeaderSkin; the row highlighting colors use their own
			/// literal groups, 'Dataset Rows Highlighting' and its WAI_ARIA variant.
			/// </summary>
			internal const string Dataset = "Dataset Header Design";
			/// <summary>
			/// Identifier spelled as it stands. The Gantt width, the three separator styles and the
			/// header row style refer to it, so renaming the identifier means editing those five
			/// attributes, while changing the text only changes their shared group caption.
			/// </summary>
			internal const string PresantationGantt = "Presentation Gantt";

		}

		/// <summary>
		/// Three font names form a primary and two fallbacks, and only these three set IsEditable =
		/// true beside a DropDown font-name editor. Each is a plain string, so nothing here checks
		/// that a name exists as a font or that the fallbacks differ from the primary.
		/// </summary>
		[AlfaDMember("Application Font", "AppFontFamily", Group = "Application", EditInExpand = ExpandEditModes.ReadOnly, IsEditable = true, EditStyle ="DropDown",
		  DesignEditorType = AlfaPropGridEditorTypes.FontNameEditor)]
		public string fontFamily; // Name

		[AlfaDMember("Application Font Fallback 1", "AppFallbackFontFamily1", Group = "Application", EditInExpand = ExpandEditModes.ReadOnly, IsEditable = true, EditStyle = "DropDown",
		  DesignEditorType = AlfaPropGridEditorTypes.FontNameEditor)]
		public string fontFamily1; // Name

		/// <summary>
		/// Second fallback, with the same editor settings as the primary and the first fallback;
		/// only caption, key and field name differ.
		/// </summary>
		[AlfaDMember("Application Font Fallback 2", "AppFallbackFontFamily2", Group = "Application", EditInExpand = ExpandEditModes.ReadOnly, IsEditable = true, EditStyle = "DropDown",
		  DesignEditorType = AlfaPropGridEditorTypes.FontNameEditor)]
		public string fontFamily2; // Name

		/// <summary>
		/// Both application font colors are declared as string although the attribute names a color
		/// editor and ColorConverter, unlike the Color-typed focus and header colors further down.
		/// Code reading these gets text and has to convert it itself.
		/// </summary>
		[AlfaDMember("Primary Application Font Color", "AppFontColor", Group = "Application", EditInExpand = ExpandEditModes.ReadOnly,
		  DesignEditorType = AlfaPropGridEditorTypes.ColorEditor, ConverterType = typeof(ColorConverter))]
		public string appFontColor;

		/// <summary>
		/// Same shape as the primary color: a string with a color editor, kept in the 'Application'
		/// group.
		/// </summary>
		[AlfaDMember("Secondary Application Font Color", "SecondaryAppFontColor", Group = "Application", EditInExpand = ExpandEditModes.ReadOnly,
		  DesignEditorType = AlfaPropGridEditorTypes.ColorEditor, ConverterType = typeof(ColorConverter))]
		public string secondaryAppFontColor;

		/// <summary>
		/// Editing is delegated to the type named in DesignTemplate by a 'Namespace.Type,Assembly'
		/// string. The compiler does not check such strings, so renaming or moving that type leaves
		/// this attribute naming a type that no longer exists; the same holds for every
		/// DesignTemplate below.
		/// </summary>
		[AlfaDMember("Visual Selection Layout", "MatrixVisualSelectionLayout", Group = "Application", EditInExpand = ExpandEditModes.ReadOnly,
		   DesignTemplate = "ZendeLin.VisualSelectorStyleDesignTemplate,ZendeLin")]
		public string VisualSelectionLayout;

		/// <summary>
		/// View caption colors are strings; 'Caption Styling' is written as a literal here and in
		/// each font-style member after it, with no GroupNames constant behind it.
		/// </summary>
		[AlfaDMember("View Caption Font Color", "ViewCaptionFontColor", Group = "Caption Styling", EditInExpand = ExpandEditModes.ReadOnly,
		  DesignEditorType = AlfaPropGridEditorTypes.ColorEditor, ConverterType = typeof(ColorConverter))]
		public string viewCaptionFontColor;

		[AlfaDMember("View Sub-Caption Font Color", "ViewSubcaptionFontColor", Group = "Caption Styling", EditInExpand = ExpandEditModes.ReadOnly,
		  DesignEditorType = AlfaPropGridEditorTypes.ColorEditor, ConverterType = typeof(ColorConverter))]
		public string viewSubcaptionFontColor;

		/// <summary>
		/// Six caption font members share GSFontStyleTemplate and each holds a string. The class
		/// stores whatever string it is given and parses none of them.
		/// </summary>
		[AlfaDMember("Value Control Caption Font", "ValueControlCaptionFontStyle", Group = "Caption Styling",
		  EditInExpand = ExpandEditModes.ReadOnly, DesignTemplate = "ZendeLin.GSFontStyleTemplate,ZendeLin")]
		public string valueControlCaptionFontStyle;

		[AlfaDMember("Attributes Group Caption Font", "AttributesGroupCaptionFontStyle", Group = "Caption Styling",
		  EditInExpand = ExpandEditModes.ReadOnly, DesignTemplate = "ZendeLin.GSFontStyleTemplate,ZendeLin")]
		public string attributesGroupCaptionFontStyle;
		/// <summary>
		/// Key and caption differ in abbreviation: the key shortens to HlpCtrl while the caption
		/// spells out the control, so a search by caption text will not find the key.
		/// </summary>
		[AlfaDMember("Editor Help Control Caption Font", "HlpCtrlCaptionFontStyle", Group = "Caption Styling",
		  EditInExpand = ExpandEditModes.ReadOnly, DesignTemplate = "ZendeLin.GSFontStyleTemplate,ZendeLin")]
		public string hlpCtrlCaptionFontStyle;
		[AlfaDMember("Preview Property Caption Font", "PreviewPropCaptionFontStyle", Group = "Caption Styling",
		  EditInExpand = ExpandEditModes.ReadOnly, DesignTemplate = "ZendeLin.GSFontStyleTemplate,ZendeLin")]
		public string previewPropCaptionFontStyle;
		/// <summary>
		/// Key shortens to FlPnlPres; the field name follows the key rather than the caption.
		/// </summary>
		[AlfaDMember("Flow Panel Presentation Object Caption Font", "FlPnlPresCaptionFontStyle", Group = "Caption Styling",
		  EditInExpand = ExpandEditModes.ReadOnly, DesignTemplate = "ZendeLin.GSFontStyleTemplate,ZendeLin")]
		public string flPnlPresCaptionFontStyle;
		[AlfaDMember("Workspace Caption Font", "WorkspaceCaptionFontStyle", Group = "Caption Styling",
		  EditInExpand = ExpandEditModes.ReadOnly, DesignTemplate = "ZendeLin.GSFontStyleTemplate,ZendeLin")]
		public string workspaceCaptionFontStyle;
		/// <summary>
		/// Sole member of the 'Windows Caption Styling' group, whose text equals its caption.
		/// </summary>
		[AlfaDMember("Windows Caption Styling", "WinCaptStyles", Group = "Windows Caption Styling",
		  EditInExpand = ExpandEditModes.ReadOnly, DesignTemplate = "ZendeLin.WindowsCaptionStylesTemplate,ZendeLin")]
		public string windowsCaptionStyling; //WindowsCaptionStyles
		/// <summary>
		/// Sole member of the 'Cockpits' group. The key and field spell Behaviour while the caption
		/// spells Behavior, so a search by one spelling misses the other.
		/// </summary>
		[AlfaDMember("Cockpit Contained Objects Behavior", "CockpitContObjsBehaviour", Group = "Cockpits",
		 EditInExpand = ExpandEditModes.ReadOnly, DesignTemplate = "ZendeLin.CockpitContainedObjectsBehaviourTemplate,ZendeLin")]
		public string cockpitContObjsBehaviour;
		/// <summary>
		/// Its Group is 'Application', unlike the caption members declared around it; a string
		/// edited through its own padding template.
		/// </summary>
		[AlfaDMember("Tab Bottom Paddings", "TabBottomPaddings", Group = "Application", EditInExpand = ExpandEditModes.ReadOnly,
		  DesignTemplate = "ZendeLin.TabBottomPaddingStyleTemplate,ZendeLin")]
		public string tabBottomPaddings;

		/// <summary>
		/// The product logo image and URL are plain strings with no editor type, so they accept any
		/// text; only the custom, expiration and login files use a file picker.
		/// </summary>
		[AlfaDMember("Product Logo Image", "SagLogoImage", Group = "Logos", EditInExpand = ExpandEditModes.ReadOnly)] //Picture Options
		public string sagLogoImage;
		[AlfaDMember("Product Logo URL", "ProductLogoURL", Group = "Logos", EditInExpand = ExpandEditModes.ReadOnly)]
		public string productLogoURL; //Picture Options
		/// <summary>
		/// One of three file-picker members (custom logo, expiration page, login page); all three
		/// set FileMustExist and the same png filter. The field is a plain string, and nothing in
		/// this class opens or checks the file.
		/// </summary>
		[AlfaDMember("Custom Logo", "CustomLogoFileDesign", Group = "Logos",
		  DesignEditorType = AlfaPropGridEditorTypes.OpenFileDialog, FileMustExist = true, FileFilter = "Certificate Files (*.png)|*.png", EditInExpand = ExpandEditModes.ReadOnly)]
		public string customLogoFile; //Picture Options
		[AlfaDMember("Product Logo Tooltip", "ProductLogoTooltip", Group = "Logos", EditInExpand = ExpandEditModes.ReadOnly)]
		public string productLogoTooltip; //Picture Options
		/// <summary>
		/// Custom logo URL and tooltip mirror the product logo URL and tooltip, so each logo
		/// carries its own link text and hover text.
		/// </summary>
		[AlfaDMember("Custom Logo URL", "CustomLogoURL", Group = "Logos", EditInExpand = ExpandEditModes.ReadOnly)]
		public string customLogoURL; //Picture Options
		[AlfaDMember("Custom Logo Tooltip", "CustomLogoTooltip", Group = "Logos", EditInExpand = ExpandEditModes.ReadOnly)]
		public string customLogoTooltip; //Picture Options
		/// <summary>
		/// Enum-typed; after the empty constructor it holds the zero value of CustomLogoLocation.
		/// </summary>
		[AlfaDMember("Custom Logo Location", "CustomLogoLocation", Group = "Logos", EditInExpand = ExpandEditModes.ReadOnly)]
		public CustomLogoLocation customLogoLocation; //Custom Logo Location
		/// <summary>
		/// Two independent link-to-home flags, one per logo. Both start false, and nothing here
		/// ties either flag to whether the matching logo or URL is set.
		/// </summary>
		[AlfaDMember("Custom Logo Linked To Home", "CustomLogoLinkedToHome", Group = "Logos", EditInExpand = ExpandEditModes.ReadOnly)]
		public bool customLogoLinkedToHome;
		[AlfaDMember("Product Logo Linked To Home", "ProductLogoLinkedToHome", Group = "Logos", EditInExpand = ExpandEditModes.ReadOnly)]
		public bool productLogoLinkedToHome;

		/// <summary>
		/// Expiration page image, picked the same way as the custom logo, with FileMustExist and
		/// the png filter.
		/// </summary>
		[AlfaDMember("Expiration Page Image", "ExpireLogoFileDesign", Group = "Logos",
		  DesignEditorType = AlfaPropGridEditorTypes.OpenFileDialog, FileMustExist = true,
		  FileFilter = "Certificate Files (*.png)|*.png", EditInExpand = ExpandEditModes.ReadOnly)]
		public string expireLogoFile; //Picture Options
		/// <summary>
		/// Login page logo, the third file-picker member in 'Logos'.
		/// </summary>
		[AlfaDMember("Login Page Logo", "LoginLogoFileDesign", Group = "Logos",
		  DesignEditorType = AlfaPropGridEditorTypes.OpenFileDialog, FileMustExist = true,
		  FileFilter = "Certificate Files (*.png)|*.png", EditInExpand = ExpandEditModes.ReadOnly)]
		public string loginLogoFile; //Picture Options
									 //---------------------------------------------------

		[AlfaDMember("Focus Outline Color", "FocusOutlineColor", Group = "Application", EditInExpand = ExpandEditModes.ReadOnly,
		  DesignEditorType = AlfaPropGridEditorTypes.ColorEditor, ConverterType = typeof(ColorConverter))]
		public Color focusOutlineColor;
		/// <summary>
		/// Width and style of the focus outline are free strings beside a Color-typed outline
		/// color, so a unit or keyword is not checked here; '2px' and '2' are both kept exactly as
		/// given.
		/// </summary>
		[AlfaDMember("Focus Outline Line Width", "FocusOutlineWidth", Group = "Application", EditInExpand = ExpandEditModes.ReadOnly)]
		public string focusOutlineWidth;
		[AlfaDMember("Focus Outline Line Style", "FocusOutlineStyle", Group = "Application", EditInExpand = ExpandEditModes.ReadOnly)]
		public string focusOutlineStyle;
		/// <summary>
		/// Focus colors are Color structs rather than strings; one left unset stays at
		/// default(Color), equal to Color.Empty.
		/// </summary>
		[AlfaDMember("Focus Background Color", "FocusBackgroundColor", Group = "Application", EditInExpand = ExpandEditModes.ReadOnly,
		  DesignEditorType = AlfaPropGridEditorTypes.ColorEditor, ConverterType = typeof(ColorConverter))]//ColorConverter
		public Color focusBackgroundColor;
		[AlfaDMember("Focus Foreground Color", "FocusForegroundColor", Group = "Application", EditInExpand = ExpandEditModes.ReadOnly,
		  DesignEditorType = AlfaPropGridEditorTypes.ColorEditor, ConverterType = typeof(ColorConverter))] //ColorConverter
		public Color focusForegroundColor;

		/// <summary>
		/// Header button colors cover only the drop-down-shown state; the header panel colors
		/// follow separately.
		/// </summary>
		[AlfaDMember("Button Background Color Drop-Down Shown", "AppHeaderBtnBackColorDropDownShown", Group = "Application Header", EditInExpand = ExpandEditModes.ReadOnly,
		  DesignEditorType = AlfaPropGridEditorTypes.ColorEditor, ConverterType = typeof(ColorConverter))]
		public Color appHeaderBtnBackColorDropDownShown;
		[AlfaDMember("Button Foreground Color Drop-Down Shown", "AppHeaderBtnForeColorDropDownShown", Group = "Application Header", EditInExpand = ExpandEditModes.ReadOnly,
		  DesignEditorType = AlfaPropGridEditorTypes.ColorEditor, ConverterType = typeof(ColorConverter))]
		public Color appHeaderBtnForeColorDropDownShown;

		/// <summary>
		/// Plain bool in the header group, false after construction.
		/// </summary>
		[AlfaDMember("Use Class Setting for User Menu Caption", "UserMenuCaptionFromClassSetting", Group = "Application Header", EditInExpand = ExpandEditModes.ReadOnly)]
		public bool userMenuCaptionFromClassSetting;

		/// <summary>
		/// Panel colors for the header, as Color structs with the color editor and converter.
		/// </summary>
		[AlfaDMember("Panel Background Color", "AppHeaderBackColor", Group = "Application Header", EditInExpand = ExpandEditModes.ReadOnly,
		  DesignEditorType = AlfaPropGridEditorTypes.ColorEditor, ConverterType = typeof(ColorConverter))]
		public Color appHeaderBackColor;
		[AlfaDMember("Panel Foreground Color", "AppHeaderForeColor", Group = "Application Header", EditInExpand = ExpandEditModes.ReadOnly,
		  DesignEditorType = AlfaPropGridEditorTypes.ColorEditor, ConverterType = typeof(ColorConverter))]
		public Color appHeaderForeColor;

		/// <summary>
		/// Header button images are icon names stored as strings, picked with IconSelector and
		/// HasPicture. Each also carries a Description, which none of the header color members
		/// have.
		/// </summary>
		[AlfaDMember("Button Image: Home", "AppHeaderBtnImgHome", EditInExpand = ExpandEditModes.ReadOnly, Group = "Application Header",
		  HasPicture = true, DesignEditorType = AlfaPropGridEditorTypes.IconSelector, EditStyle = "DropDown",
		  Description = "Defines the name of the icon for 'Home' button.")]
		public string appHeaderBtnImgHome;
		[AlfaDMember("Button Image: Bookmark", "AppHeaderBtnImgBookmark", EditInExpand = ExpandEditModes.ReadOnly, Group = "Application Header",
		  HasPicture = true, DesignEditorType = AlfaPropGridEditorTypes.IconSelector, EditStyle = "DropDown",
		  Description = "Defines the name of the icon for 'Bookmark' button.")]
		public string appHeaderBtnImgBookmark;
		[AlfaDMember("Button Image: Bookmarks for Current View", "AppHeaderBtnImgBookmarkCurrentView", EditInExpand = ExpandEditModes.ReadOnly, Group = "Application Header",
		  HasPicture = true, DesignEditorType = AlfaPropGridEditorTypes.IconSelector, EditStyle = "DropDown",
		  Description = "Defines the name of the icon for 'Bookmarks for Current View' button.")]
		public string appHeaderBtnImgBookmarkCurrentView;
		/// <summary>
		/// The Description speaks of the 'Expand Designers' button while caption and key say only
		/// Designers.
		/// </summary>
		[AlfaDMember("Button Image: Designers", "AppHeaderBtnImgDesigners", EditInExpand = ExpandEditModes.ReadOnly, Group = "Application Header",
		  HasPicture = true, DesignEditorType = AlfaPropGridEditorTypes.IconSelector, EditStyle = "DropDown",
		  Description = "Defines the name of the icon for 'Expand Designers' button.")]
		public string appHeaderBtnImgDesigners;
		[AlfaDMember("Button Image: Meta-Model", "AppHeaderBtnImgMetamodel", EditInExpand = ExpandEditModes.ReadOnly, Group = "Application Header",
		  HasPicture = true, DesignEditorType = AlfaPropGridEditorTypes.IconSelector, EditStyle = "DropDown",
		  Description = "Defines the name of the icon for 'Metamodel' button.")]
		public string appHeaderBtnImgMetamodel;
		[AlfaDMember("Button Image: User", "AppHeaderBtnImgUser", EditInExpand = ExpandEditModes.ReadOnly, Group = "Application Header",
		  HasPicture = true, DesignEditorType = AlfaPropGridEditorTypes.IconSelector, EditStyle = "DropDown",
		  Description = "Defines the name of the icon for 'User' button.")]
		public string appHeaderBtnImgUser;
		[AlfaDMember("Button Image: Help", "AppHeaderBtnImgHelp", EditInExpand = ExpandEditModes.ReadOnly, Group = "Application Header",
		  HasPicture = true, DesignEditorType = AlfaPropGridEditorTypes.IconSelector, EditStyle = "DropDown",
		  Description = "Defines the name of the icon for 'Help' button.")]
		public string appHeaderBtnImgHelp;
		/// <summary>
		/// The 12x12 size appears only in the caption; nothing here checks the size of the icon
		/// chosen.
		/// </summary>
		[AlfaDMember("Drop-Down Sign Image (12x12)", "AppHeaderDDSignImg", EditInExpand = ExpandEditModes.ReadOnly, Group = "Application Header",
		  HasPicture = true, DesignEditorType = AlfaPropGridEditorTypes.IconSelector, EditStyle = "DropDown",
		  Description = "Defines the name of the icon for the drop-down sign image.")]
		public string appHeaderDDSignImg;
		[AlfaDMember("Sub-Menu Item Indicator Image (12x12)", "AppHeaderSubmenuRightArrowImg", EditInExpand = ExpandEditModes.ReadOnly, Group = "Application Header",
		  HasPicture = true, DesignEditorType = AlfaPropGridEditorTypes.IconSelector, EditStyle = "DropDown",
		  Description = "Defines the name of the icon for the indicator in the sub-menu.")]
		public string appHeaderSubmenuRightArrowImg;

		/// <summary>
		/// Menu item images use the same icon-selector settings as the button images above.
		/// </summary>
		[AlfaDMember("Menu Item Image: Show Bookmarks", "AppHeaderMnuImgShowBookmark", EditInExpand = ExpandEditModes.ReadOnly, Group = "Application Header",
		  HasPicture = true, DesignEditorType = AlfaPropGridEditorTypes.IconSelector, EditStyle = "DropDown",
		  Description = "Defines the name of the icon for the menu item 'Show Bookmark'.")]
		public string appHeaderMnuImgShowBookmark;
		/// <summary>
		/// From here the captions write 'Menu item' with a lower-case i, unlike 'Menu Item Image:
		/// Show Bookmarks'; keys and fields keep their own spelling.
		/// </summary>
		[AlfaDMember("Menu item Image: Bookmarks Tree Root", "AppHeaderMnuImgBmkTreeRoot", EditInExpand = ExpandEditModes.ReadOnly, Group = "Application Header",
		  HasPicture = true, DesignEditorType = AlfaPropGridEditorTypes.IconSelector, EditStyle = "DropDown",
		  Description = "Defines the name of the icon for the root item of the Bookmarks menu option.")]
		public string appHeaderMnuImgBmkTreeRoot;
		[AlfaDMember("Menu item Image: Create Bookmarks", "AppHeaderMnuImgCreateBookmark", EditInExpand = ExpandEditModes.ReadOnly, Group = "Application Header",
		  HasPicture = true, DesignEditorType = AlfaPropGridEditorTypes.IconSelector, EditStyle = "DropDown",
		  Description = "Defines the name of the icon for the menu item 'Create Bookmark'.")]
		public string appHeaderMnuImgCreateBookmark;
		[AlfaDMember("Menu item Image: Send Express View", "AppHeaderMnuImgSendExprView", EditInExpand = ExpandEditModes.ReadOnly, Group = "Application Header",
		  HasPicture = true, DesignEditorType = AlfaPropGridEditorTypes.IconSelector, EditStyle = "DropDown",
		  Description = "Defines the name of the icon for the menu item 'Send Express View'.")]
		public string appHeaderMnuImgSendExprView;
		[AlfaDMember("Menu item Image: Edit Splash Screen", "AppHeaderMnuImgEditSplashScreen", EditInExpand = ExpandEditModes.ReadOnly, Group = "Application Header",
		  HasPicture = true, DesignEditorType = AlfaPropGridEditorTypes.IconSelector, EditStyle = "DropDown",
		  Description = "Defines the name of the icon for the Edit Splash Screen menu option.")]
		public string appHeaderMnuImgEditSplashScreen;

		/// <summary>
		/// Bookmark tree in the menu and current-view bookmarks are two separate bools. Both start
		/// false and can be set independently, including both true.
		/// </summary>
		[AlfaDMember("Show Bookmark Tree in Menu", "ShowBmkTreeInMenu", Group = "Application Header", EditInExpand = ExpandEditModes.ReadOnly)]
		public bool bShowBmkTreeInMenu;

		[AlfaDMember("Show Bookmarks for Current View in Bookmark Menu", "ShowCurrentViewBmkTreeInMenu", Group = "Application Header", EditInExpand = ExpandEditModes.ReadOnly)]
		public bool bShowCurrentViewBmkTreeInMenu;

		/// <summary>
		/// Sub-menu colors for the header. Several of these captions recur in the 'Application'
		/// group with keys lacking the AppHeader prefix, so a caption alone does not identify a
		/// member; the group plus caption, or the key, does.
		/// </summary>
		[AlfaDMember("Sub-Menu Item Background Color", "AppHeaderSubmenuItemBackColor", Group = "Application Header", EditInExpand = ExpandEditModes.ReadOnly,
		  DesignEditorType = AlfaPropGridEditorTypes.ColorEditor, ConverterType = typeof(ColorConverter))]
		public Color appHeaderSubmenuItemBackColor;
		[AlfaDMember("Sub-Menu Item Foreground Color", "AppHeaderSubmenuItemForeColor", Group = "Application Header", EditInExpand = ExpandEditModes.ReadOnly,
		  DesignEditorType = AlfaPropGridEditorTypes.ColorEditor, ConverterType = typeof(ColorConverter))]
		public Color appHeaderSubmenuItemForeColor;
		[AlfaDMember("Sub-Menu Item Mouse Over Background Color", "AppHeaderSubmenuItemMouseOverBackColor", Group = "Application Header", EditInExpand = ExpandEditModes.ReadOnly,
		  DesignEditorType = AlfaPropGridEditorTypes.ColorEditor, ConverterType = typeof(ColorConverter))]
		public Color appHeaderSubmenuItemMouseOverBackColor;
		[AlfaDMember("Sub-Menu Item Mouse Over Foreground Color", "AppHeaderSubmenuItemMouseOverForeColor", Group = "Application Header", EditInExpand = ExpandEditModes.ReadOnly,
		  DesignEditorType = AlfaPropGridEditorTypes.ColorEditor, ConverterType = typeof(ColorConverter))]
		public Color appHeaderSubmenuItemMouseOverForeColor;
		/// <summary>
		/// Key-select colors exist in both sub-menu sets, header and 'Application', as separate
		/// fields.
		/// </summary>
		[AlfaDMember("Sub-Menu Item Key Select Background Color", "AppHeaderSubmenuItemKeySelectBackColor", Group = "Application Header", EditInExpand = ExpandEditModes.ReadOnly,
		  DesignEditorType = AlfaPropGridEditorTypes.ColorEditor, ConverterType = typeof(ColorConverter))]
		public Color appHeaderSubmenuItemKeySelectBackColor;
		[AlfaDMember("Sub-Menu Item Key Select Foreground Color", "AppHeaderSubmenuItemKeySelectForeColor", Group = "Application Header", EditInExpand = ExpandEditModes.ReadOnly,
		  DesignEditorType = AlfaPropGridEditorTypes.ColorEditor, ConverterType = typeof(ColorConverter))]
		public Color appHeaderSubmenuItemKeySelectForeColor;
		/// <summary>
		/// Selected-item colors exist only in this header set; the 'Application' sub-menu set stops
		/// at the key-select colors.
		/// </summary>
		[AlfaDMember("Sub-Menu Selected Item Background Color", "AppHeaderSubmenuItemSelectedBackColor", Group = "Application Header", EditInExpand = ExpandEditModes.ReadOnly,
		  DesignEditorType = AlfaPropGridEditorTypes.ColorEditor, ConverterType = typeof(ColorConverter))]
		public Color appHeaderSubmenuItemSelectedBackColor;
		[AlfaDMember("Sub-Menu Selected Item Foreground Color", "AppHeaderSubmenuItemSelectedForeColor", Group = "Application Header", EditInExpand = ExpandEditModes.ReadOnly,
		  DesignEditorType = AlfaPropGridEditorTypes.ColorEditor, ConverterType = typeof(ColorConverter))]
		public Color appHeaderSubmenuItemSelectedForeColor;

		/// <summary>
		/// A string edited through its own template. Template-edited members are strings here and
		/// ints elsewhere, such as voiceRecSkin, so the field type must be checked before use
		/// rather than assumed from the template.
		/// </summary>
		[AlfaDMember("Global Search Style", "GlobalSearchStyle", Group = "Application Header", EditInExpand = ExpandEditModes.ReadOnly, DesignTemplate = "ZendeLin.GlobalSearchStyleSettingTemplate,ZendeLin")]
		public string globalSearchStyle;

		/// <summary>
		/// Key says MainToolbar while the group is 'Application Header'; a plain bool, false until
		/// set.
		/// </summary>
		[AlfaDMember("Reduced Height", "MainToolbarReducedHeight", Group = "Application Header", EditInExpand = ExpandEditModes.ReadOnly)]
		public bool mainToolbarReducedHeight;

		/// <summary>
		/// Placeholder and input text colors are Color structs in the 'Application' group.
		/// </summary>
		[AlfaDMember("Placeholders Text Color", "PlaceholderTextColor", Group = "Application", EditInExpand = ExpandEditModes.ReadOnly,
		  DesignEditorType = AlfaPropGridEditorTypes.ColorEditor, ConverterType = typeof(ColorConverter))]
		public Color placeholderTextColor;

		[AlfaDMember("Text Input Controls Foreground Color", "TextInputControlsForeColor", Group = "Application", EditInExpand = ExpandEditModes.ReadOnly,
		  DesignEditorType = AlfaPropGridEditorTypes.ColorEditor, ConverterType = typeof(ColorConverter))]
		public Color textInputControlsForeColor;

		/// <summary>
		/// Navigation menu fields shorten to naviMenu, while two keys spell out NavigationMenu and
		/// the rest use NaviMenu; match by key text, not by field name.
		/// </summary>
		[AlfaDMember("Navigation Menu Background Color", "NavigationMenuBackColor", Group = "Application", EditInExpand = ExpandEditModes.ReadOnly,
		  DesignEditorType = AlfaPropGridEditorTypes.ColorEditor, ConverterType = typeof(ColorConverter))]
		public Color naviMenuBackColor;

		/// <summary>
		/// Drop-down-shown top item background; its foreground counterpart is declared separately
		/// below.
		/// </summary>
		[AlfaDMember("Navigation Menu Top Item Background Color Drop-Down Shown", "NaviMenuTopItemBackColorDropDownShown", Group = "Application", EditInExpand = ExpandEditModes.ReadOnly,
		  DesignEditorType = AlfaPropGridEditorTypes.ColorEditor, ConverterType = typeof(ColorConverter))]
		public Color naviMenuTopItemBackColorDropDownShown;

		[AlfaDMember("Navigation Menu Foreground Color", "NavigationMenuForeColor", Group = "Application", EditInExpand = ExpandEditModes.ReadOnly,
		  DesignEditorType = AlfaPropGridEditorTypes.ColorEditor, ConverterType = typeof(ColorConverter))]
		public Color naviMenuForeColor;

		/// <summary>
		/// Mouse-over foreground only; no mouse-over background for the navigation menu is declared
		/// in this class.
		/// </summary>
		[AlfaDMember("Navigation Menu Mouse Over Foreground Color", "NaviMenuForeColorMouseHover", Group = "Application", EditInExpand = ExpandEditModes.ReadOnly,
		  DesignEditorType = AlfaPropGridEditorTypes.ColorEditor, ConverterType = typeof(ColorConverter))]
		public Color naviMenuForeColorMouseHover;

		[AlfaDMember("Navigation Menu Top Item Foreground Color Drop-Down Shown", "NaviMenuTopItemForeColorDropDownShown", Group = "Application", EditInExpand = ExpandEditModes.ReadOnly,
		  DesignEditorType = AlfaPropGridEditorTypes.ColorEditor, ConverterType = typeof(ColorConverter))]
		public Color naviMenuTopItemForeColorDropDownShown;

		[AlfaDMember("Navigation Menu Boundary Line Color", "NaviMenuBoundaryLineColor", Group = "Application", EditInExpand = ExpandEditModes.ReadOnly,
		  DesignEditorType = AlfaPropGridEditorTypes.ColorEditor, ConverterType = typeof(ColorConverter))]
		public Color naviMenuBoundaryLineColor;

		/// <summary>
		/// A string next to a Color-typed boundary color, the same pattern as the focus outline
		/// width.
		/// </summary>
		[AlfaDMember("Navigation Menu Boundary Line Width", "NaviMenuBoundaryLineWidth", Group = "Application", EditInExpand = ExpandEditModes.ReadOnly)]
		public string naviMenuBoundaryLineWidth;

		/// <summary>
		/// The 'Application' sub-menu set: item, mouse-over and key-select colors, each as
		/// background and foreground.
		/// </summary>
		[AlfaDMember("Sub-Menu Item Background Color", "SubmenuItemBackColor", Group = "Application", EditInExpand = ExpandEditModes.ReadOnly,
		  DesignEditorType = AlfaPropGridEditorTypes.ColorEditor, ConverterType = typeof(ColorConverter))]
		public Color submenuItemBackColor;
		[AlfaDMember("Sub-Menu Item Foreground Color", "SubmenuItemForeColor", Group = "Application", EditInExpand = ExpandEditModes.ReadOnly,
		  DesignEditorType = AlfaPropGridEditorTypes.ColorEditor, ConverterType = typeof(ColorConverter))]
		public Color submenuItemForeColor;
		[AlfaDMember("Sub-Menu Item Mouse Over Background Color", "SubmenuItemMouseOverBackColor", Group = "Application", EditInExpand = ExpandEditModes.ReadOnly,
		  DesignEditorType = AlfaPropGridEditorTypes.ColorEditor, ConverterType = typeof(ColorConverter))]
		public Color submenuItemMouseOverBackColor;
		[AlfaDMember("Sub-Menu Item Mouse Over Foreground Color", "SubmenuItemMouseOverForeColor", Group = "Application", EditInExpand = ExpandEditModes.ReadOnly,
		  DesignEditorType = AlfaPropGridEditorTypes.ColorEditor, ConverterType = typeof(ColorConverter))]
		public Color submenuItemMouseOverForeColor;
		[AlfaDMember("Sub-Menu Item Key Select Background Color", "SubmenuItemKeySelectBackColor", Group = "Application", EditInExpand = ExpandEditModes.ReadOnly,
		  DesignEditorType = AlfaPropGridEditorTypes.ColorEditor, ConverterType = typeof(ColorConverter))]
		public Color submenuItemKeySelectBackColor;
		[AlfaDMember("Sub-Menu Item Key Select Foreground Color", "SubmenuItemKeySelectForeColor", Group = "Application", EditInExpand = ExpandEditModes.ReadOnly,
		  DesignEditorType = AlfaPropGridEditorTypes.ColorEditor, ConverterType = typeof(ColorConverter))]
		public Color submenuItemKeySelectForeColor;
		/// <summary>
		/// Link color and scrollbar thumb color are single Color settings with no state variants.
		/// </summary>
		[AlfaDMember("Link Foreground Color", "LinkForeColor", Group = "Application", EditInExpand = ExpandEditModes.ReadOnly,
		  DesignEditorType = AlfaPropGridEditorTypes.ColorEditor, ConverterType = typeof(ColorConverter))]
		public Color linkForeColor;
		[AlfaDMember("Scrollbar Thumb Color", "ScrollbarThumbColor", Group = "Application", EditInExpand = ExpandEditModes.ReadOnly,
		  DesignEditorType = AlfaPropGridEditorTypes.ColorEditor, ConverterType = typeof(ColorConverter))]
		public Color scrollbarThumbColor;
		/// <summary>
		/// Int edited through VoiceRecorderFeedbackBarTemplate; the field says Skin while the key
		/// ends in Options.
		/// </summary>
		[AlfaDMember("Voice Recorder Feedback Bar Skin", "VoiceRecorderFeedbackBarOptions", DesignTemplate = "ZendeLin.VoiceRecorderFeedbackBarTemplate,ZendeLin",
		   Group = "Application", Description = "Defines the skin of the voice recorder feedback bar.", EditInExpand = ExpandEditModes.ReadOnly)]
		public int voiceRecSkin; //VoiceRecorderFeedbackBarOptions

		/// <summary>
		/// Same arrangement as the voice recorder skin: an int, its own template, and a
		/// Description.
		/// </summary>
		[AlfaDMember("Third Party Service Data Security Warning", "ThirdPartyServiceDataSecurityInfoSkin", DesignTemplate = "ZendeLin.ThirdPartyServiceDataSecurityInfoStyleTemplate,ZendeLin",
		   Group = "Application", Description = "Defines the skin of the third party service data security warning.", EditInExpand = ExpandEditModes.ReadOnly)]
		public int thirdPartyServiceDataSecurityInfoStyleSkin; //ThirdPartyServiceDataSecurityInfoOptions

		/// <summary>
		/// Message-box colors come as four foreground and background pairs: error, warning,
		/// information and question. Each is set separately, and nothing here compares the two
		/// colors of a pair.
		/// </summary>
		[AlfaDMember("Error Dialog Foreground Color", "ErrorForeColor", Group = "Message Boxes", EditInExpand = ExpandEditModes.ReadOnly,
		  DesignEditorType = AlfaPropGridEditorTypes.ColorEditor, ConverterType = typeof(ColorConverter))]
		public Color errorForeColor;

		[AlfaDMember("Error Dialog Background Color", "ErrorBackColor", Group = "Message Boxes", EditInExpand = ExpandEditModes.ReadOnly,
		  DesignEditorType = AlfaPropGridEditorTypes.ColorEditor, ConverterType = typeof(ColorConverter))]
		public Color errorBackColor;

		[AlfaDMember("Warning Dialog Foreground Color", "WarningForeColor", Group = "Message Boxes", EditInExpand = ExpandEditModes.ReadOnly,
		  DesignEditorType = AlfaPropGridEditorTypes.ColorEditor, ConverterType = typeof(ColorConverter))]
		public Color warningForeColor;

		[AlfaDMember("Warning Dialog Background Color", "WarningBackColor", Group = "Message Boxes", EditInExpand = ExpandEditModes.ReadOnly,
		  DesignEditorType = AlfaPropGridEditorTypes.ColorEditor, ConverterType = typeof(ColorConverter))]
		public Color warningBackColor;

		[AlfaDMember("Information Dialog Foreground Color", "InfoForeColor", Group = "Message Boxes", EditInExpand = ExpandEditModes.ReadOnly,
		  DesignEditorType = AlfaPropGridEditorTypes.ColorEditor, ConverterType = typeof(ColorConverter))]
		public Color infoForeColor;
		[AlfaDMember("Information Dialog Background Color", "InfoBackColor", Group = "Message Boxes", EditInExpand = ExpandEditModes.ReadOnly,
		  DesignEditorType = AlfaPropGridEditorTypes.ColorEditor, ConverterType = typeof(ColorConverter))]
		public Color infoBackColor;
		[AlfaDMember("Question Dialog Foreground Color", "QuestionForeColor", Group = "Message Boxes", EditInExpand = ExpandEditModes.ReadOnly,
		  DesignEditorType = AlfaPropGridEditorTypes.ColorEditor, ConverterType = typeof(ColorConverter))]
		public Color questionForeColor;
		[AlfaDMember("Question Dialog Background Color", "QuestionBackColor", Group = "Message Boxes", EditInExpand = ExpandEditModes.ReadOnly,
		  DesignEditorType = AlfaPropGridEditorTypes.ColorEditor, ConverterType = typeof(ColorConverter))]
		public Color questionBackColor;

		/// <summary>
		/// Popup window header colors, one foreground and one background.
		/// </summary>
		[AlfaDMember("Window Header Foreground Color", "WindowHeaderForeColor", Group = "Popup Window", EditInExpand = ExpandEditModes.ReadOnly,
		  DesignEditorType = AlfaPropGridEditorTypes.ColorEditor, ConverterType = typeof(ColorConverter))]
		public Color windowHeaderForeColor;
		[AlfaDMember("Window Header Background Color", "WindowHeaderBackColor", Group = "Popup Window", EditInExpand = ExpandEditModes.ReadOnly,
		  DesignEditorType = AlfaPropGridEditorTypes.ColorEditor, ConverterType = typeof(ColorConverter))]
		public Color windowHeaderBackColor;

		/// <summary>
		/// The three login text colors are keyed LoginFormForeColor, then with 1 and 2 appended;
		/// the suffix numbers carry no meaning beyond the keys, and only the captions say what each
		/// colors.
		/// </summary>
		[AlfaDMember("Login Color: Welcome", "LoginFormForeColor", Group = "Login Form", EditInExpand = ExpandEditModes.ReadOnly,
		  DesignEditorType = AlfaPropGridEditorTypes.ColorEditor, ConverterType = typeof(ColorConverter))]
		public Color loginFormForeColor;

		[AlfaDMember("Login Color: Please Log In", "LoginFormForeColor1", Group = "Login Form", EditInExpand = ExpandEditModes.ReadOnly,
		  DesignEditorType = AlfaPropGridEditorTypes.ColorEditor, ConverterType = typeof(ColorConverter))]
		public Color loginFormForeColor1;
		[AlfaDMember("Login Alias Name Color", "LoginFormForeColor2", Group = "Login Form", EditInExpand = ExpandEditModes.ReadOnly,
		  DesignEditorType = AlfaPropGridEditorTypes.ColorEditor, ConverterType = typeof(ColorConverter))]
		public Color loginFormForeColor2;
		/// <summary>
		/// Button text, background and hover background are separate Color fields; no hover text
		/// color is declared.
		/// </summary>
		[AlfaDMember("Login Form Button Text Color", "LoginFormBtnTextColor", Group = "Login Form", EditInExpand = ExpandEditModes.ReadOnly,
		  DesignEditorType = AlfaPropGridEditorTypes.ColorEditor, ConverterType = typeof(ColorConverter))]
		public Color loginFormBtnTextColor;
		[AlfaDMember("Login Form Button Background Color", "LoginFormBtnBackColor", Group = "Login Form", EditInExpand = ExpandEditModes.ReadOnly,
		  DesignEditorType = AlfaPropGridEditorTypes.ColorEditor, ConverterType = typeof(ColorConverter))]
		public Color loginFormBtnBackColor;
		[AlfaDMember("Login Form Button Mouse Hover Background Color", "LoginFormBtnBackColorHover", Group = "Login Form", EditInExpand = ExpandEditModes.ReadOnly,
		  DesignEditorType = AlfaPropGridEditorTypes.ColorEditor, ConverterType = typeof(ColorConverter))]
		public Color loginFormBtnBackColorHover;
		/// <summary>
		/// Border colors for the normal and the focused state of the login text fields.
		/// </summary>
		[AlfaDMember("Login Form Text Field Border Color", "LoginFormFieldBorderColor", Group = "Login Form", EditInExpand = ExpandEditModes.ReadOnly,
		  DesignEditorType = AlfaPropGridEditorTypes.ColorEditor, ConverterType = typeof(ColorConverter))]
		public Color loginFormFieldBorderColor;
		[AlfaDMember("Login Form Focused Text Field Border Color", "LoginFormFieldBorderColorFocus", Group = "Login Form", EditInExpand = ExpandEditModes.ReadOnly,
		  DesignEditorType = AlfaPropGridEditorTypes.ColorEditor, ConverterType = typeof(ColorConverter))]
		public Color loginFormFieldBorderColorFocus;

		/// <summary>
		/// Int edited through its own template; the key and template name spell Aknowledgement as
		/// they stand, and the field is named usgTerms.
		/// </summary>
		[AlfaDMember("Usage Terms Acknowledgement Options", "UsageTermsAknowledgementOptions", DesignTemplate = "ZendeLin.UsageTermsAknowledgementTemplate,ZendeLin",
		   Group = "Login Form", Description = "Defines if the usage terms acknowledgement screen and its details should be shown.", EditInExpand = ExpandEditModes.ReadOnly)]
		public int usgTerms;

		/// <summary>
		/// Field names in this group start upper case, unlike most fields in the class.
		/// </summary>
		[AlfaDMember("Allow Multiline Matrix Item Caption", "AllowMultilineMatrixItemCaption", Group = "Presentation Matrix", EditInExpand = ExpandEditModes.ReadOnly)]
		public bool AllowMultilineMatrixItemCaption;
		/// <summary>
		/// A bool whose key carries a Design suffix the field name lacks, edited through
		/// MarginsDesignTemplate.
		/// </summary>
		[AlfaDMember("Matrix Item Inset Margins", "MatrixItemInsetMarginsDesign", Group = "Presentation Matrix",
		  DesignTemplate = "ZendeLin.MarginsDesignTemplate,ZendeLin",
		  EditInExpand = ExpandEditModes.ReadOnly)]
		public bool MatrixItemInsetMargins;

		/// <summary>
		/// Width in pixels with -1 meaning the full dataset width, per the attribute text. No range
		/// check exists here: 300 stays 300, and 0 or -5 are kept as given, so any check falls to
		/// the code that reads the field.
		/// </summary>
		[AlfaDMember("Maximal Width of Gantt Dataset", "MaxGanttDatasetWidth", Group = GroupNames.PresantationGantt, EditInExpand = ExpandEditModes.ReadOnly,
		  Description = "Maximal width in pixel of the dataset in the Gantt diagram. Value of -1 specifies the width will equal the width of the entire dataset. Recommended value is 300.")]
		public int MaxGanttDatasetWidth;

		/// <summary>
		/// Month, quarter and year separators are three ints sharing one marker template, so each
		/// level can carry a different style.
		/// </summary>
		[AlfaDMember("Month Separator Style", "GanttMonthStyle", Group = GroupNames.PresantationGantt,
		  EditInExpand = ExpandEditModes.ReadOnly, Description = "Defines the style of the month marker.", DesignTemplate = "ZendeLin.GanttTimeMarkerStyleTemplate,ZendeLin")]
		public int ganttMonthStyle;
		[AlfaDMember("Quarter Separator Style", "GanttQuarterStyle", Group = GroupNames.PresantationGantt,
		  EditInExpand = ExpandEditModes.ReadOnly, Description = "Defines the style of the quarter marker.", DesignTemplate = "ZendeLin.GanttTimeMarkerStyleTemplate,ZendeLin")]
		public int ganttQuarterStyle;
		[AlfaDMember("Year Separator Style", "GanttYearStyle", Group = GroupNames.PresantationGantt,
		  EditInExpand = ExpandEditModes.ReadOnly, Description = "Defines the style of the year marker.", DesignTemplate = "ZendeLin.GanttTimeMarkerStyleTemplate,ZendeLin")]
		public int ganttYearStyle;

		/// <summary>
		/// Upper-case field name like the matrix fields; false after construction, meaning the
		/// opacity reduction stays unless set true.
		/// </summary>
		[AlfaDMember("Buttons Full Opacity", "POToolFullButtonsOpacity", Group = "Floating Presentation Toolbar", EditInExpand = ExpandEditModes.ReadOnly,
		  Description = "If set to True, no reduction of opacity will be applied to button icons. It is recommended that this is set to True for visually impaired users.")]
		public bool POToolFullButtonsOpacity;

		/// <summary>
		/// Dataset header skin, an int with its own template and the GroupNames.Dataset group.
		/// </summary>
		[AlfaDMember("Dataset Header Skin", "DatasetHeaderSkin", Group = GroupNames.Dataset, EditInExpand = ExpandEditModes.ReadOnly,
		  Description = "Defines the skin of the dataset header cells.", DesignTemplate = "ZendeLin.DatasetHeaderStyleTemplate,ZendeLin")]
		public int datasetHeaderSkin;

		/// <summary>
		/// A plain string with no editor or template; the attribute text mentions icons or colors,
		/// but the class does not limit the value to those.
		/// </summary>
		[AlfaDMember("Header Row Style", "GanttRowHeaderStyle", Group = GroupNames.PresantationGantt,
		  EditInExpand = ExpandEditModes.ReadOnly, Description = "Defines the header if rows will shown by icons or colors.")]
		public string ganttRowHeaderStyle;

		/// <summary>
		/// Ten string colors cover hover, main focus, selection, selection hover and selection key
		/// focus, each as background and text.
		/// </summary>
		[AlfaDMember("Hover Background Color", "DsRowHoverBackColor", Group = "Dataset Rows Highlighting",
		  EditInExpand = ExpandEditModes.ReadOnly, DesignEditorType = AlfaPropGridEditorTypes.ColorEditor, ConverterType = typeof(ColorConverter))]
		public string dsRowHoverBackColor; //-- static color
		[AlfaDMember("Hover Text Color", "DsRowHoverForeColor", Group = "Dataset Rows Highlighting",
		  EditInExpand = ExpandEditModes.ReadOnly, DesignEditorType = AlfaPropGridEditorTypes.ColorEditor, ConverterType = typeof(ColorConverter))]
		public string dsRowHoverForeColor;
		[AlfaDMember("Main Focus Background Color", "DsRowFocusBackColor", Group = "Dataset Rows Highlighting",
		  EditInExpand = ExpandEditModes.ReadOnly, DesignEditorType = AlfaPropGridEditorTypes.ColorEditor, ConverterType = typeof(ColorConverter))]
		public string dsRowFocusBackColor;

		[AlfaDMember("Main Focus Text Color", "DsRowFocusForeColor", Group = "Dataset Rows Highlighting",
		  EditInExpand = ExpandEditModes.ReadOnly, DesignEditorType = AlfaPropGridEditorTypes.ColorEditor, ConverterType = typeof(ColorConverter))]
		public string dsRowFocusForeColor;
		[AlfaDMember("Selection Background Color", "DsRowSelBackColor", Group = "Dataset Rows Highlighting",
		  EditInExpand = ExpandEditModes.ReadOnly, DesignEditorType = AlfaPropGridEditorTypes.ColorEditor, ConverterType = typeof(ColorConverter))]
		public string dsRowSelBackColor;
		[AlfaDMember("Selection Text Color", "DsRowSelForeColor", Group = "Dataset Rows Highlighting",
		  EditInExpand = ExpandEditModes.ReadOnly, DesignEditorType = AlfaPropGridEditorTypes.ColorEditor, ConverterType = typeof(ColorConverter))]
		public string dsRowSelForeColor;
		[AlfaDMember("Selection Hover Background Color", "DsRowSelHoverBackColor", Group = "Dataset Rows Highlighting",
		  EditInExpand = ExpandEditModes.ReadOnly, DesignEditorType = AlfaPropGridEditorTypes.ColorEditor, ConverterType = typeof(ColorConverter))]
		public string dsRowSelHoverBackColor;
		[AlfaDMember("Selection Hover Text Color", "DsRowSelHoverForeColor", Group = "Dataset Rows Highlighting",
		  EditInExpand = ExpandEditModes.ReadOnly, DesignEditorType = AlfaPropGridEditorTypes.ColorEditor, ConverterType = typeof(ColorConverter))]
		public string dsRowSelHoverForeColor;
		[AlfaDMember("Selection Key Focus Background Color", "DsRowSelFocusBackColor", Group = "Dataset Rows Highlighting",
		  EditInExpand = ExpandEditModes.ReadOnly, DesignEditorType = AlfaPropGridEditorTypes.ColorEditor, ConverterType = typeof(ColorConverter))]
		public string dsRowSelFocusBackColor;
		[AlfaDMember("Selection Key Focus Text Color", "DsRowSelFocusForeColor", Group = "Dataset Rows Highlighting",
		  EditInExpand = ExpandEditModes.ReadOnly, DesignEditorType = AlfaPropGridEditorTypes.ColorEditor, ConverterType = typeof(ColorConverter))]
		public string dsRowSelFocusForeColor;

		/// <summary>
		/// The WAI_ARIA group holds its own six colors for selected row, active row and active
		/// cell. They are fields apart from the plain highlighting set, so setting one set leaves
		/// the other unchanged.
		/// </summary>
		[AlfaDMember("Selection Row Background Color", "DsWAIRowSelBackColor", Group = "Dataset Rows Highlighting (WAI_ARIA)",
		  EditInExpand = ExpandEditModes.ReadOnly, DesignEditorType = AlfaPropGridEditorTypes.ColorEditor, ConverterType = typeof(ColorConverter))]
		public string dsWAIRowSelBackColor;
		[AlfaDMember("Selection Row Text Color", "DsWAIRowSelForeColor", Group = "Dataset Rows Highlighting (WAI_ARIA)",
		  EditInExpand = ExpandEditModes.ReadOnly, DesignEditorType = AlfaPropGridEditorTypes.ColorEditor, ConverterType = typeof(ColorConverter))]
		public string dsWAIRowSelForeColor;
		[AlfaDMember("Active Row Background Color", "DsWAIRowActBackColor", Group = "Dataset Rows Highlighting (WAI_ARIA)",
		  EditInExpand = ExpandEditModes.ReadOnly, DesignEditorType = AlfaPropGridEditorTypes.ColorEditor, ConverterType = typeof(ColorConverter))]
		public string dsWAIRowActBackColor;
		[AlfaDMember("Active Row Text Color", "DsWAIRowActForeColor", Group = "Dataset Rows Highlighting (WAI_ARIA)",
		  EditInExpand = ExpandEditModes.ReadOnly, DesignEditorType = AlfaPropGridEditorTypes.ColorEditor, ConverterType = typeof(ColorConverter))]
		public string dsWAIRowActForeColor;
		/// <summary>
		/// Field name says Sel while the key and caption say Act; the foreground field below has
		/// the same split.
		/// </summary>
		[AlfaDMember("Active Cell Background Color", "DsWAICellActBackColor", Group = "Dataset Rows Highlighting (WAI_ARIA)",
		  EditInExpand = ExpandEditModes.ReadOnly, DesignEditorType = AlfaPropGridEditorTypes.ColorEditor, ConverterType = typeof(ColorConverter))]
		public string dsWAICellSelBackColor;
		[AlfaDMember("Active Cell Text Color", "DsWAICellActForeColor", Group = "Dataset Rows Highlighting (WAI_ARIA)",
		  EditInExpand = ExpandEditModes.ReadOnly, DesignEditorType = AlfaPropGridEditorTypes.ColorEditor, ConverterType = typeof(ColorConverter))]
		public string dsWAICellSelForeColor;

		/// <summary>
		/// View tab colors are strings with the color editor, grouped under the literal 'View
		/// Tabs'.
		/// </summary>
		[AlfaDMember("Active View Tab Underline Color", "ActiveViewTabUnderlineColor", Group = "View Tabs",
		  EditInExpand = ExpandEditModes.ReadOnly, DesignEditorType = AlfaPropGridEditorTypes.ColorEditor, ConverterType = typeof(ColorConverter))]
		public string activeViewTabUnderlineColor;
		/// <summary>
		/// The one member in the class with no EditInExpand setting, so whatever default the
		/// attribute has applies; also a string with no editor.
		/// </summary>
		[AlfaDMember("Active View Tab Underline Height", "ActiveViewTabUnderlineHeight", Group = "View Tabs")]
		public string activeViewTabUnderlineHeight;
		[AlfaDMember("Active View Tab Foreground Color", "ActiveViewTabForeColor", Group = "View Tabs",
		  EditInExpand = ExpandEditModes.ReadOnly, DesignEditorType = AlfaPropGridEditorTypes.ColorEditor, ConverterType = typeof(ColorConverter))]
		public string activeViewTabForeColor;
		[AlfaDMember("View Tab Foreground Color", "ViewTabForeColor", Group = "View Tabs",
		  EditInExpand = ExpandEditModes.ReadOnly, DesignEditorType = AlfaPropGridEditorTypes.ColorEditor, ConverterType = typeof(ColorConverter))]
		public string viewTabForeColor;

		/// <summary>
		/// Explorer tree selected-node colors: background, hover background and foreground, as
		/// strings.
		/// </summary>
		[AlfaDMember("Selected Node Background Color", "ExplorerTreeNodeSelBackColor", Group = "Explorer Tree",
		  EditInExpand = ExpandEditModes.ReadOnly, DesignEditorType = AlfaPropGridEditorTypes.ColorEditor, ConverterType = typeof(ColorConverter))]
		public string explorerTreeNodeSelBackColor;
		[AlfaDMember("Selected Node Background Mouse Hover Color", "ExplorerTreeNodeSelHoverBackColor", Group = "Explorer Tree",
		  EditInExpand = ExpandEditModes.ReadOnly, DesignEditorType = AlfaPropGridEditorTypes.ColorEditor, ConverterType = typeof(ColorConverter))]
		public string explorerTreeNodeSelHoverBackColor;
		[AlfaDMember("Selected Node Foreground Color", "ExplorerTreeNodeSelForeColor", Group = "Explorer Tree",
		  EditInExpand = ExpandEditModes.ReadOnly, DesignEditorType = AlfaPropGridEditorTypes.ColorEditor, ConverterType = typeof(ColorConverter))]
		public string explorerTreeNodeSelForeColor;

		/// <summary>
		/// Has no Group, like accessibility, visibility, the cached-definition flag and tech info
		/// further down.
		/// </summary>
		[AlfaDMember("Name", "Name", EditInExpand = ExpandEditModes.ReadOnly)]
		public string name; // Name

		/// <summary>
		/// Every position member is an int edited through AutomatedHelpWindowPositionTemplate. The
		/// class stores each int unchanged and reads none of them.
		/// </summary>
		[AlfaDMember("Default", "AutomatedHelpWinPosDefault", Group = GroupNames.AutAssistWinPos,
		  EditInExpand = ExpandEditModes.ReadOnly, Description = "Defines default position and size of automated help windows.", DesignTemplate = "ZendeLin.AutomatedHelpWindowPositionTemplate,ZendeLin")]
		public int automatedHelpWinPosDefault;
		[AlfaDMember("Automated Assistant User Profile", "AutomatedHelpWinPosUserProfile", Group = GroupNames.AutAssistWinPos,
		  EditInExpand = ExpandEditModes.ReadOnly, Description = "Defines position and size of automated help window for user profiles.", DesignTemplate = "ZendeLin.AutomatedHelpWindowPositionTemplate,ZendeLin")]
		public int automatedHelpWinPosUserProfile;
		[AlfaDMember("Automated Assistant Guide Page", "AutomatedHelpWinPosGuidePage", Group = GroupNames.AutAssistWinPos,
		  EditInExpand = ExpandEditModes.ReadOnly, Description = "Defines position and size of automated help window for guide pages.", DesignTemplate = "ZendeLin.AutomatedHelpWindowPositionTemplate,ZendeLin")]
		public int automatedHelpWinPosGuidePage;
		[AlfaDMember("Automated Assistant Guide View", "AutomatedHelpWinPosGuideView", Group = GroupNames.AutAssistWinPos,
		  EditInExpand = ExpandEditModes.ReadOnly, Description = "Defines position and size of automated help window for guide views.", DesignTemplate = "ZendeLin.AutomatedHelpWindowPositionTemplate,ZendeLin")]
		public int automatedHelpWinPosGuideView;
		/// <summary>
		/// Position for guide view panels, kept apart from the guide view position above so the two
		/// can differ.
		/// </summary>
		[AlfaDMember("Automated Assistant Guide View Panel", "AutomatedHelpWinPosGuideViewPanel",
		  Group = GroupNames.AutAssistWinPos, EditInExpand = ExpandEditModes.ReadOnly,
		  Description = "Defines position and size of automated help window for guide view panels.", DesignTemplate = "ZendeLin.AutomatedHelpWindowPositionTemplate,ZendeLin")]
		public int automatedHelpWinPosGuideViewPanel;
		[AlfaDMember("Automated Assistant Business Function", "AutomatedHelpWinPosBusinessFunction",
		  Group = GroupNames.AutAssistWinPos, EditInExpand = ExpandEditModes.ReadOnly,
		  Description = "Defines position and size of automated help window for functionalities and explorers.", DesignTemplate = "ZendeLin.AutomatedHelpWindowPositionTemplate,ZendeLin")]
		public int automatedHelpWinPosBusinessFunction;
		[AlfaDMember("Automated Assistant Object View", "AutomatedHelpWinPosObjectView", Group = GroupNames.AutAssistWinPos,
		  EditInExpand = ExpandEditModes.ReadOnly, Description = "Defines position and size of automated help window for object views.", DesignTemplate = "ZendeLin.AutomatedHelpWindowPositionTemplate,ZendeLin")]
		public int automatedHelpWinPosObjectView;
		[AlfaDMember("Automated Assistant Cockpit", "AutomatedHelpWinPosCockpit", Group = GroupNames.AutAssistWinPos,
		  EditInExpand = ExpandEditModes.ReadOnly, Description = "Defines position and size of automated help window for cockpits.", DesignTemplate = "ZendeLin.AutomatedHelpWindowPositionTemplate,ZendeLin")]
		public int automatedHelpWinPosCockpit;
		[AlfaDMember("Automated Assistant Editor", "AutomatedHelpWinPosEditor", Group = GroupNames.AutAssistWinPos,
		  EditInExpand = ExpandEditModes.ReadOnly, Description = "Defines position and size of automated help window for editors.", DesignTemplate = "ZendeLin.AutomatedHelpWindowPositionTemplate,ZendeLin")]
		public int automatedHelpWinPosEditor;
		[AlfaDMember("Automated Assistant Wizard", "AutomatedHelpWinPosWizard", Group = GroupNames.AutAssistWinPos,
		  EditInExpand = ExpandEditModes.ReadOnly, Description = "Defines position and size of automated help window for wizards.", DesignTemplate = "ZendeLin.AutomatedHelpWindowPositionTemplate,ZendeLin")]
		public int automatedHelpWinPosWizard;

		/// <summary>
		/// Key and field end in PosWizard while the attribute describes the event feedback window;
		/// the name is kept as it stands.
		/// </summary>
		[AlfaDMember("User Events Feedback", "EventFeedbackPosWizard", Group = GroupNames.AutAssistWinPos,
		  EditInExpand = ExpandEditModes.ReadOnly, Description = "Defines position and size of event feedback window.", DesignTemplate = "ZendeLin.AutomatedHelpWindowPositionTemplate,ZendeLin")]
		public int eventFeedbackPosWizard;

		/// <summary>
		/// Same PosWizard ending for the feedback-for-view window.
		/// </summary>
		[AlfaDMember("Feedback for View", "CheckFeedbackObjectPosWizard", Group = GroupNames.AutAssistWinPos,
		  EditInExpand = ExpandEditModes.ReadOnly, Description = "Defines position and size of feedback for view window.", DesignTemplate = "ZendeLin.AutomatedHelpWindowPositionTemplate,ZendeLin")]
		public int checkFeedbackObjectPosWizard;

		/// <summary>
		/// The only field of the outer class with no AlfaDMember attribute, so it has no caption,
		/// key or group.
		/// </summary>
		public int automatedHelpWinPosWizardStep; // Unused

		[AlfaDMember("Automated Assistant Report", "AutomatedHelpWinPosReport", Group = GroupNames.AutAssistWinPos,
		  EditInExpand = ExpandEditModes.ReadOnly, Description = "Defines position and size of automated help window for reports.", DesignTemplate = "ZendeLin.AutomatedHelpWindowPositionTemplate,ZendeLin")]
		public int automatedHelpWinPosReport;
		[AlfaDMember("Automated Assistant Graphic View", "AutomatedHelpWinPosGraphicView", Group = GroupNames.AutAssistWinPos,
		  EditInExpand = ExpandEditModes.ReadOnly, Description = "Defines position and size of automated help window for graphic views.", DesignTemplate = "ZendeLin.AutomatedHelpWindowPositionTemplate,ZendeLin")]
		public int automatedHelpWinPosGraphicView;
		/// <summary>
		/// The captions 'AlfaBot', 'FAQ Bot', 'Feedback Bot', 'My Last Event Feedback', 'Broadcast
		/// Message' and 'Guided Navigation' recur in the skin group with other keys; group plus
		/// caption tells the pairs apart.
		/// </summary>
		[AlfaDMember("AlfaBot", "AutomatedHelpWinPosChatBot", Group = GroupNames.AutAssistWinPos,
		  EditInExpand = ExpandEditModes.ReadOnly, Description = "Defines position and size of the AlfaBot window.", DesignTemplate = "ZendeLin.AutomatedHelpWindowPositionTemplate,ZendeLin")]
		public int automatedHelpWinPosChatBot;
		[AlfaDMember("FAQ Bot", "AutomatedHelpWinPosHelpBot", Group = GroupNames.AutAssistWinPos,
		  EditInExpand = ExpandEditModes.ReadOnly, Description = "Defines position and size of FAQ Bot window.", DesignTemplate = "ZendeLin.AutomatedHelpWindowPositionTemplate,ZendeLin")]
		public int automatedHelpWinPosHelpBot;
		[AlfaDMember("Feedback Bot", "AutomatedHelpWinPosFeedbackBot", Group = GroupNames.AutAssistWinPos,
		  EditInExpand = ExpandEditModes.ReadOnly, Description = "Defines position and size of Feedback Bot window.", DesignTemplate = "ZendeLin.AutomatedHelpWindowPositionTemplate,ZendeLin")]
		public int automatedHelpWinPosFeedbackBot;
		[AlfaDMember("My Last Event Feedback", "AutomatedHelpWinPosMyLastEventFeedbackBot", Group = GroupNames.AutAssistWinPos,
		  EditInExpand = ExpandEditModes.ReadOnly, Description = "Defines position and size of My Last Event Feedback window.", DesignTemplate = "ZendeLin.AutomatedHelpWindowPositionTemplate,ZendeLin")]
		public int automatedHelpWinPosMyLastEventFeedbackBot;
		/// <summary>
		/// Field and key spell Brodcast and Messge as they stand; a corrected spelling would be a
		/// different key string.
		/// </summary>
		[AlfaDMember("Broadcast Message", "AutomatedHelpWinPosBrodcastMessge", Group = GroupNames.AutAssistWinPos,
		  EditInExpand = ExpandEditModes.ReadOnly, Description = "Defines position and size of Broadcast Message window.", DesignTemplate = "ZendeLin.AutomatedHelpWindowPositionTemplate,ZendeLin")]
		public int automatedHelpWinPosBrodcastMessge;

		/// <summary>
		/// The key AutomatedGuidedNavWindowPos breaks the AutomatedHelpWinPos pattern of the
		/// others, and the field writes 'guided' in lower case.
		/// </summary>
		[AlfaDMember("Guided Navigation", "AutomatedGuidedNavWindowPos", Group = GroupNames.AutAssistWinPos,
		  EditInExpand = ExpandEditModes.ReadOnly, Description = "Defines position and size of Guided Navigation window.", DesignTemplate = "ZendeLin.AutomatedHelpWindowPositionTemplate,ZendeLin")]
		public int automatedHelpWinPosguidedNavigation;

		//next windows skins
		[AlfaDMember("AlfaBot", "ChatBotSkin", Group = GroupNames.AutWinSkins, EditInExpand = ExpandEditModes.ReadOnly,
		  Description = "Defines skin of the AlfaBot window.", DesignTemplate = "ZendeLin.AutomatedHelpWindowSkinTemplate,ZendeLin")]
		public int chatBotSkin;
		/// <summary>
		/// FAQ Bot skin, with the shared skin template; the position for the same window is a
		/// separate field in the position group.
		/// </summary>
		[AlfaDMember("FAQ Bot", "HelpBotSkin", Group = GroupNames.AutWinSkins, EditInExpand = ExpandEditModes.ReadOnly,
		  Description = "Defines skin of FAQ Bot window.", DesignTemplate = "ZendeLin.AutomatedHelpWindowSkinTemplate,ZendeLin")]
		public int helpBotSkin;
		[AlfaDMember("Feedback Bot", "FeedbackBotSkin", Group = GroupNames.AutWinSkins, EditInExpand = ExpandEditModes.ReadOnly,
		  Description = "Defines skin of Feedback Bot window.", DesignTemplate = "ZendeLin.AutomatedHelpWindowSkinTemplate,ZendeLin")]
		public int feedbackBotSkin;
		/// <summary>
		/// Skin counterpart of the 'My Last Event Feedback' position; the key keeps the Bot suffix.
		/// </summary>
		[AlfaDMember("My Last Event Feedback", "MyLastEventFeedbackBotSkin", Group = GroupNames.AutWinSkins, EditInExpand = ExpandEditModes.ReadOnly,
		  Description = "Defines skin of My Last Event Feedback window.", DesignTemplate = "ZendeLin.AutomatedHelpWindowSkinTemplate,ZendeLin")]
		public int myLastEventFeedbackBotSkin;
		[AlfaDMember("Broadcast Message", "BroadcastMessageSkin", Group = GroupNames.AutWinSkins, EditInExpand = ExpandEditModes.ReadOnly,
		  Description = "Defines skin of broadcast message window.", DesignTemplate = "ZendeLin.AutomatedHelpWindowSkinTemplate,ZendeLin")]
		public int broadcastMessageSkin;
		/// <summary>
		/// Declared among the bot skins but grouped under TeamsWinStyles and edited with its own
		/// Teams template instead of the shared skin template.
		/// </summary>
		[AlfaDMember("MS Teams Collaboration Panel Skin", "TeamsCollaborationPanelSkin", Group = GroupNames.TeamsWinStyles, EditInExpand = ExpandEditModes.ReadOnly,
		  Description = "Defines skin of MS Teams collaboration window.", DesignTemplate = "ZendeLin.TeamsCollaborationPanelSkinTemplate,ZendeLin")]
		public int teamsCollaborationPanelSkin;

		/// <summary>
		/// Skin of the automated assistant window; no position field carries this caption.
		/// </summary>
		[AlfaDMember("Automated Assistant", "AssistantSkin", Group = GroupNames.AutWinSkins, EditInExpand = ExpandEditModes.ReadOnly,
		  Description = "Defines skin of automated help assistant window.", DesignTemplate = "ZendeLin.AutomatedHelpWindowSkinTemplate,ZendeLin")]
		public int assistantSkin;
		/// <summary>
		/// The field lacks the Skin suffix that its key has.
		/// </summary>
		[AlfaDMember("Quality Widget", "QualityWidgetSkin", Group = GroupNames.AutWinSkins, EditInExpand = ExpandEditModes.ReadOnly,
		  Description = "Defines skin of quality widget window.", DesignTemplate = "ZendeLin.AutomatedHelpWindowSkinTemplate,ZendeLin")]
		public int qualityWidget;
		/// <summary>
		/// Field recommendationSkin, key GuidedNavigationSkin, and a Description naming a
		/// recommendation window all belong to this one member.
		/// </summary>
		[AlfaDMember("Guided Navigation", "GuidedNavigationSkin", Group = GroupNames.AutWinSkins, EditInExpand = ExpandEditModes.ReadOnly,
		  Description = "Defines skin of recommendation window.", DesignTemplate = "ZendeLin.AutomatedHelpWindowSkinTemplate,ZendeLin")]
		public int recommendationSkin;
		[AlfaDMember("Community Feedback", "CommunityFeedbackSkin", Group = GroupNames.AutWinSkins, EditInExpand = ExpandEditModes.ReadOnly,
		  Description = "Defines skin of community feedback window.", DesignTemplate = "ZendeLin.AutomatedHelpWindowSkinTemplate,ZendeLin")]
		public int communityFeedbackSkin;

		/// <summary>
		/// Skin half of the event feedback window, whose position is the PosWizard field above.
		/// </summary>
		[AlfaDMember("User Events Feedback", "EventFeedbackSkin", Group = GroupNames.AutWinSkins, EditInExpand = ExpandEditModes.ReadOnly,
		  Description = "Defines skin of event feedback window.", DesignTemplate = "ZendeLin.AutomatedHelpWindowSkinTemplate,ZendeLin")]
		public int eventFeedbackSkin;

		/// <summary>
		/// Skin half of the feedback-for-view window.
		/// </summary>
		[AlfaDMember("Feedback for View", "CheckFeedbackObjectSkin", Group = GroupNames.AutWinSkins, EditInExpand = ExpandEditModes.ReadOnly,
		  Description = "Defines skin of feedback for view window.", DesignTemplate = "ZendeLin.AutomatedHelpWindowSkinTemplate,ZendeLin")]
		public int checkFeedbackObjectSkin;

		/// <summary>
		/// Sole member of 'Light-Weight Text Pop-ups', edited through LWSkinTemplate.
		/// </summary>
		[AlfaDMember("Interface Control Hint Button", "ControlHintLWSkin", Group = "Light-Weight Text Pop-ups", EditInExpand = ExpandEditModes.ReadOnly,
		  Description = "Defines skin of interface control hint pop-up.", DesignTemplate = "ZendeLin.LWSkinTemplate,ZendeLin")]
		public int controlHintLWSkin;

		/// <summary>
		/// Slide-in colors, width and mode are strings, grouped by literal text equal to
		/// GroupNames.MainSlideInBar.
		/// </summary>
		[AlfaDMember("Background Color", "SlideInBackgroundColor", Group = "Slide-In Toolbar", EditInExpand = ExpandEditModes.ReadOnly,
		  DesignEditorType = AlfaPropGridEditorTypes.ColorEditor, ConverterType = typeof(ColorConverter))]
		public string slideInBackgroundColor;
		[AlfaDMember("Border Color", "SlideInBorderColor", Group = "Slide-In Toolbar", EditInExpand = ExpandEditModes.ReadOnly,
		  DesignEditorType = AlfaPropGridEditorTypes.ColorEditor, ConverterType = typeof(ColorConverter))]
		public string slideInBorderColor;
		/// <summary>
		/// Border width is free text; nothing here checks its unit.
		/// </summary>
		[AlfaDMember("Border Width", "SlideInBorderWidth", Group = "Slide-In Toolbar", EditInExpand = ExpandEditModes.ReadOnly)]
		public string slideInBorderWidth;
		/// <summary>
		/// Show mode is a plain string with no editor, so any text is kept.
		/// </summary>
		[AlfaDMember("Show Mode", "SlideInMode", Group = "Slide-In Toolbar", EditInExpand = ExpandEditModes.ReadOnly)]
		public string slideInMode;
		/// <summary>
		/// Enum field with no Group; after construction it holds the zero value of
		/// AlfaAccessibility.
		/// </summary>
		[AlfaDMember("Accessibility", "Accessibility", EditInExpand = ExpandEditModes.ReadOnly, Description = "Select one of the predefined types.")]
		public AlfaAccessibility accessibility;
		/// <summary>
		/// Enum field with no Group; starts at the zero value of Visibility.
		/// </summary>
		[AlfaDMember("Visibility", "Visibility", EditInExpand = ExpandEditModes.ReadOnly, Description = "Select one of the predefined types.")]
		public Visibility visibility;

		//---------------------

		[AlfaDMember("Cached Definition", "CachedDef", ShowInExpand = false, EditInExpand = ExpandEditModes.ReadOnly)]
		public bool bCachedDef;
		/// <summary>
		/// An int edited through IxviDexInfoTemplate. The cached-definition flag before it is the
		/// only member setting ShowInExpand = false.
		/// </summary>
		[AlfaDMember("Tech Info", "TechInfo", Description = "Displays technical information about the implementation.",
		  DesignTemplate = "ZendeLin.IxviDexInfoTemplate,ZendeLin", EditInExpand = ExpandEditModes.ReadOnly)]
		public int techInfo;

		/// <summary>
		/// The template type name is spelled Optioins as it stands and must match the type's exact
		/// name.
		/// </summary>
		[AlfaDMember("Editor Rendering Options", "EditorStyle", Group = "Application", Description = "Defines how editor is rendered.", DesignTemplate = "ZendeLin.EditorRenderingOptioinsTemplate,ZendeLin", EditInExpand = ExpandEditModes.ReadOnly)]
		public int editorStyle;

		/// <summary>
		/// Declared string despite its b prefix, so readers get text, not a bool. It sets
		/// HasConverter = true in place of a ConverterType, and its key ends in _DesignTime.
		/// </summary>
		[AlfaDMember("Prevent Inline Editing in Object Views", "PreventInplaceEditing_DesignTime", Group = "Application", Description = "Defines wether object views can be edited inline.", EditInExpand = ExpandEditModes.ReadOnly, HasConverter = true)]
		public string bPreventInplaceEditing;

		/// <summary>
		/// Four skin ints share ControlStyleTemplate; this field is named commonFlowpanelSkin while
		/// its key says CommonContainerSkin.
		/// </summary>
		[AlfaDMember("Common Container Skin", "CommonContainerSkin", Group = "Global Control Skins", Description = "Defines style for flow panels and their interface controls in cockpits.", DesignTemplate = "ZendeLin.ControlStyleTemplate,ZendeLin", EditInExpand = ExpandEditModes.ReadOnly)]
		public int commonFlowpanelSkin;
		[AlfaDMember("Primary Button Skin", "PrimaryButtonSkin", Group = "Global Control Skins", Description = "Defines style for primary buttons.", DesignTemplate = "ZendeLin.ControlStyleTemplate,ZendeLin", EditInExpand = ExpandEditModes.ReadOnly)]
		public int primaryButtonSkin;
		[AlfaDMember("Secondary Button Skin", "SecondaryButtonSkin", Group = "Global Control Skins", Description = "Defines style for secondary buttons.", DesignTemplate = "ZendeLin.ControlStyleTemplate,ZendeLin", EditInExpand = ExpandEditModes.ReadOnly)]
		public int secondaryButtonSkin;
		[AlfaDMember("Common View Controls Skin", "ViewControlsSkin", Group = "Global Control Skins", Description = "Defines style for input controls on views.", DesignTemplate = "ZendeLin.ControlStyleTemplate,ZendeLin", EditInExpand = ExpandEditModes.ReadOnly)]
		public int viewControlsSkin;
		/// <summary>
		/// Presentation-object and object-profile toolbar styles are ints sharing one template and
		/// GroupNames.ToolbarStyles.
		/// </summary>
		[AlfaDMember("Presentation Object Toolbar Style", "PresObjectToolbarStyle", Group = GroupNames.ToolbarStyles, Description = "Defines the style of the toolbars in presentation objects.", DesignTemplate = "ZendeLin.ToolbarStyleTemplate,ZendeLin", EditInExpand = ExpandEditModes.ReadOnly)]
		public int presObjToolbarStyle;
		/// <summary>
		/// Key spelled ObjectPrifileToolbarStyle as it stands; the field uses the short objProfile
		/// form.
		/// </summary>
		[AlfaDMember("Object Profile Toolbar Style", "ObjectPrifileToolbarStyle", Group = GroupNames.ToolbarStyles, Description = "Defines the style of the toolbars in object profiles.", DesignTemplate = "ZendeLin.ToolbarStyleTemplate,ZendeLin", EditInExpand = ExpandEditModes.ReadOnly)]
		public int objProfileToolbarStyle;

		/// <summary>
		/// Typed as a type nested in AlfaGuiScheme, the only member whose type comes from that
		/// class, and edited through its own template in the 'Application' group.
		/// </summary>
		[AlfaDMember("AlfaBot Options Styles", "ChatBotOptStyles", Group = "Application", Description = "Defines the style of the AlfaBot options.", DesignTemplate = "ZendeLin.ChatbotOptionStylesTemplate,ZendeLin", EditInExpand = ExpandEditModes.ReadOnly)]
		public AlfaGuiScheme.ChatbotOptionStyles chatBotOptStyles;

		//---------------------
	}
}
