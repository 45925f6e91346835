using Newtonsoft.Json;
using System;
using System.Drawing;
using System.IO;

namespace QuanoLix
{
  /// <summary>
  /// TorlafenGuiScheme objects define a graphical user interface setting and look and feel.
  /// </summary>
  public partial class AlfaGuiScheme : AlfaObjectDef, IComparable, IIxviDexInfo, IAlfaXmlSerializable, IDisposable
  {

    #region Properties (Dataset Screen)

    /// <summary>
    /// Color of the dataset grid
    /// </summary>
    [JsonIgnore]
    public Color DSGridColor
    {
      // Color is a struct, so the getter returns a copy. Changing members on the returned value
      // does not alter the scheme; assign a new Color instead.
      get { return dsGridColor; }
      set { dsGridColor = value; }
    }
    /// <summary>
    /// Color of the background of the rows in the dataset grid
    /// </summary>
    [JsonIgnore]
    public Color DSBackColor1
    {
      get { return dsBackColor1; }
      set { dsBackColor1 = value; }
    }
    /// <summary>
    /// Color of the alternating background of the rows in the dataset grid
    /// </summary>
    [JsonIgnore]
    public Color DSBackAlterColor1
    {
      get { return dsBackAlterColor1; }
      set { dsBackAlterColor1 = value; }
    }
    /// <summary>
    /// Color of the background of the headers in the dataset grid
    /// </summary>
    [JsonIgnore]
    public Color DSBackColor2
    {
      get { return dsBackColor2; }
      set { dsBackColor2 = value; }
    }
    /// <summary>
    /// Color of the alternating background of the headers in the dataset grid
    /// </summary>
    [JsonIgnore]
    public Color DSBackAlterColor2
    {
      get { return dsBackAlterColor2; }
      set { dsBackAlterColor2 = value; }
    }
    /// <summary>
    /// Color of the background when the cell is selected in the dataset grid
    /// </summary>
    [JsonIgnore]
    public Color DSBackSelColor
    {
      get { return dsBackSelColor; }
      set { dsBackSelColor = value; }
    }
    /// <summary>
    /// Color of the tree in the treeview
    /// </summary>
    [JsonIgnore]
    public Color DSTreeColor
    {
      get { return dsTreeColor; }
      set { dsTreeColor = value; }
    }
    /// <summary>
    /// Color of the foreground
    /// </summary>
    [JsonIgnore]
    public Color DSForeColor
    {
      get { return dsForeColor; }
      set { dsForeColor = value; }
    }
    /// <summary>
    /// Color of the foreground when the cell is selected
    /// </summary>
    [JsonIgnore]
    public Color DSForeSelColor
    {
      get { return dsForeSelColor; }
      set { dsForeSelColor = value; }
    }
    /// <summary>
    /// Color of the foreground when the mouse is over the cell
    /// </summary>
    [JsonIgnore]
    public Color DSForeOverColor
    {
      get { return dsForeOverColor; }
      set { dsForeOverColor = value; }
    }
    /// <summary>
    /// The header back color in table filter group.
    /// </summary>
    [JsonIgnore]
    public Color DSHeaderBackColor1
    {
      get { return dsHeaderBackColor1; }
      set { dsHeaderBackColor1 = value; }
    }
    /// <summary>
    /// The header fore color in table filter group.
    /// </summary>
    [JsonIgnore]
    public Color DSHeaderForeColor1
    {
      get { return dsHeaderForeColor1; }
      set { dsHeaderForeColor1 = value; }
    }
    /// <summary>
    /// The second header back color in the ds-view.
    /// </summary>
    [JsonIgnore]
    public Color DSHeaderBackColor2
    {
      get { return dsHeaderBackColor2; }
      set { dsHeaderBackColor2 = value; }
    }
    /// <summary>
    /// The second header fore color in the ds-view.
    /// </summary>
    [JsonIgnore]
    public Color DSHeaderForeColor2
    {
      get { return dsHeaderForeColor2; }
      set { dsHeaderForeColor2 = value; }
    }
    /// <summary>
    /// The toolbar background color in ds-view.
    /// </summary>
    [JsonIgnore]
    public Color DSToolBarBackColor
    {
      get { return dsToolBarBackColor; }
      set { dsToolBarBackColor = value; }
    }
    /// <summary>
    /// The head back color in the main title of the ds-view.
    /// </summary>
    [JsonIgnore]
    public Color DSToolBarBackColor1
    {
      get { return dsToolBarBackColor1; }
      set { dsToolBarBackColor1 = value; }
    }
    /// <summary>
    /// The back color 2 in the main title of the ds-view.
    /// </summary>
    [JsonIgnore]
    public Color DSToolBarBackColor2
    {
      get { return dsToolBarBackColor2; }
      set { dsToolBarBackColor2 = value; }
    }
    /// <summary>
    /// The fore color in the main title of the ds-view.
    /// </summary>
    [JsonIgnore]
    public Color DSToolBarForeColor
    {
      get { return dsToolBarForeColor; }
      set { dsToolBarForeColor = value; }
    }

    #endregion

    #region Properties (View Screen)

    /// <summary>
    /// Settings of the text font
    /// </summary>
    [JsonIgnore]
    public TextAttributes ViewFont
    {
      // This property is excluded from JSON. The font settings are not part of the JSON form of
      // the scheme.
      get { return viewFont; }
      set { viewFont = value; }
    }
    /// <summary>
    /// Color of the background
    /// </summary>
    [JsonIgnore]
    public Color ViewBackColor
    {
      get { return viewBackColor; }
      set { viewBackColor = value; }
    }
    /// <summary>
    /// Color of the active view tab
    /// </summary>
    [JsonIgnore]
    public Color ViewTabBackColor
    {
      get { return viewTabBackColor; }
      set { viewTabBackColor = value; }
    }
    /// <summary>
    /// Color of the active view tab shadow.
    /// </summary>
    [JsonIgnore]
    public Color ViewTabShadowColor
    {
      get { return viewTabShadowColor; }
      set { viewTabShadowColor = value; }
    }
    /// <summary>
    /// Color of the background of the selected page in notebooks (like the view or report editor)
    /// </summary>
    [JsonIgnore]
    public Color ViewPageBackColor
    {
      get { return viewPageBackColor; }
      set { viewPageBackColor = value; }
    }
    /// <summary>
    /// Color of the foreground of the selected page in notebooks (like the view or report editor)
    /// </summary>
    [JsonIgnore]
    public Color ViewPageForeColor
    {
      get { return viewPageForeColor; }
      set { viewPageForeColor = value; }
    }
    /// <summary>
    /// Color of the background of the (not active) page in notebooks (like the view or report editor)
    /// </summary>
    [JsonIgnore]
    public Color ViewPageBackInactColor
    {
      get { return viewPageBackInactColor; }
      set { viewPageBackInactColor = value; }
    }
    /// <summary>
    /// Color of the foreground of the (not active) page in notebooks (like the view or report editor)
    /// </summary>
    [JsonIgnore]
    public Color ViewPageForeInactColor
    {
      get { return viewPageForeInactColor; }
      set { viewPageForeInactColor = value; }
    }
    /// <summary>
    /// The height of the line under the active tab.
    /// </summary>
    public int ActiveViewTabUnderlineHeight
    {
      // Unlike most colour and size properties in this class, this property has no JsonIgnore, so
      // it is written and read by Newtonsoft.Json.
      get { return activeViewTabUnderlineHeight; }
      set { activeViewTabUnderlineHeight = value; }
    }
    /// <summary>
    /// The color of the line under the active tab (if colorized).
    /// </summary>
    public Color ActiveViewTabUnderlineColor
    {
      // This property is serialized to JSON, like the other active-tab and explorer colours below.
      // The [JsonIgnore] colours above it are not.
      get { return activeViewTabUnderlineColor; }
      set { activeViewTabUnderlineColor = value; }
    }
    /// <summary>
    /// The fore color of the active tab (if colorized)
    /// </summary>
    public Color ActiveViewTabForeColor
    {
      get { return activeViewTabForeColor; }
      set { activeViewTabForeColor = value; }
    }
    /// <summary>
    /// The GUI scheme services (explorer) tab fore color.
    /// </summary>
    public Color ViewTabForeColor
    {
      // This property is serialized to JSON. Renaming it changes the JSON key, so existing stored
      // schemes would no longer supply this value.
      get { return viewTabForeColor; }
      set { viewTabForeColor = value; }
    }
    /// <summary>
    /// The GUI scheme Explorer tree node selected back color.
    /// </summary>
    public Color ExplorerTreeNodeSelBackColor
    {
      // This property is serialized to JSON, so the property name is part of the stored format.
      get { return explorerTreeNodeSelBackColor; }
      set { explorerTreeNodeSelBackColor = value; }
    }
    /// <summary>
    /// The GUI scheme Explorer tree node selected hover back color.
    /// </summary>
    public Color ExplorerTreeNodeSelHoverBackColor
    {
      get { return explorerTreeNodeSelHoverBackColor; }
      set { explorerTreeNodeSelHoverBackColor = value; }
    }
    /// <summary>
    /// The GUI scheme Explorer tree node selected fore color.
    /// </summary>
    public Color ExplorerTreeNodeSelForeColor
    {
      get { return explorerTreeNodeSelForeColor; }
      set { explorerTreeNodeSelForeColor = value; }
    }
    /// <summary>
    /// Color of the field background for mandatory fields
    /// </summary>
    [JsonIgnore]
    public Color ViewMandatoryFieldBackColor
    {
      get { return viewMandatoryFieldBackColor; }
      set { viewMandatoryFieldBackColor = value; }
    }
    /// <summary>
    /// Color of the tooltip background
    /// </summary>
    [JsonIgnore]
    public Color ViewToolTipColor
    {
      get { return viewToolTipColor; }
      set { viewToolTipColor = value; }
    }
    /// <summary>
    /// Color of the wizard background color (e.g. LOGOUT, PASSWORDCHANGE)
    /// </summary>
    [JsonIgnore]
    public Color WizardBackColor
    {
      get { return wizardBackColor; }
      set { wizardBackColor = value; }
    }
    /// <summary>
    /// Color of the comment panel background area (on the left hand side) (e.g. LOGOUT, PASSWORDCHANGE)
    /// </summary>
    [JsonIgnore]
    public Color WizardCommentsPanelBackColor
    {
      get { return wizardCommentsPanelBackColor; }
      set { wizardCommentsPanelBackColor = value; }
    }
    /// <summary>
    /// Height in logical units of the commentes panel background area  (e.g. LOGOUT, PASSWORDCHANGE)
    /// </summary>
    [JsonIgnore]
    public int WizardCommentsPanelHeight
    {
      // This height is a plain int with no range check. Zero or negative values are stored
      // unchanged.
      get { return wizardCommentsPanelHeight; }
      set { wizardCommentsPanelHeight = value; }
    }
    /// <summary>
    /// Color of the comments text area (on the left hand side) (e.g. LOGOUT, PASSWORDCHANGE)
    /// </summary>
    [JsonIgnore]
    public Color WizardCommentsBackColor
    {
      get { return wizardCommentsBackColor; }
      set { wizardCommentsBackColor = value; }
    }
    /// <summary>
    /// Color of the work area (e.g. LOGOUT, PASSWORDCHANGE)
    /// </summary>
    [JsonIgnore]
    public Color WizardWorkPanelBackColor
    {
      get { return wizardWorkPanelBackColor; }
      set { wizardWorkPanelBackColor = value; }
    }
    /// <summary>
    /// Text attributes of the step header
    /// </summary>
    [JsonIgnore]
    public TextAttributes WizardStepFont
    {
      get { return wizardStepFont; }
      set { wizardStepFont = value; }
    }
    /// <summary>
    /// Text attributes of the comments
    /// </summary>
    [JsonIgnore]
    public TextAttributes WizardCommentsFont
    {
      get { return wizardCommentsFont; }
      set { wizardCommentsFont = value; }
    }
    /// <summary>
    /// Text attributes of the help text
    /// </summary>
    [JsonIgnore]
    public TextAttributes WizardHelpFont
    {
      get { return wizardHelpFont; }
      set { wizardHelpFont = value; }
    }
    /// <summary>
    /// Text attributes of the content in the popup selector lists
    /// </summary>
    [JsonIgnore]
    public TextAttributes PopupSelectorFont
    {
      get { return popupSelectorFont; }
      set { popupSelectorFont = value; }
    }
    /// <summary>
    /// RGB color of the background (of the content) in the popup selector lists
    /// </summary>
    [JsonIgnore]
    public Color PopupSelectorBackColor
    {
      get { return popupSelectorBackColor; }
      set { popupSelectorBackColor = value; }
    }
    /// <summary>
    /// RGB color of the popup selector shadow color
    /// </summary>
    [JsonIgnore]
    public Color PopupSelectorShadowColor
    {
      get { return popupSelectorShadowColor; }
      set { popupSelectorShadowColor = value; }
    }
    /// <summary>
    /// RGB color of the foreground (of the content) in the popup selector lists
    /// </summary>
    [JsonIgnore]
    public Color PopupSelectorForeColor
    {
      get { return popupSelectorForeColor; }
      set { popupSelectorForeColor = value; }
    }
    /// <summary>
    /// RGB color of the foreground ANCHORED line (of the content) in the popup selector lists
    /// </summary>
    [JsonIgnore]
    public Color PopupSelectorForeAnchorColor
    {
      get { return popupSelectorForeAnchorColor; }
      set { popupSelectorForeAnchorColor = value; }
    }
    /// <summary>
    /// RGB color of the foreground when the mouse is over the content in the popup selector lists
    /// </summary>
    [JsonIgnore]
    public Color PopupSelectorForeOverColor
    {
      get { return popupSelectorForeOverColor; }
      set { popupSelectorForeOverColor = value; }
    }
    /// <summary>
    /// RGB color of the border color in the popup selector lists
    /// </summary>
    [JsonIgnore]
    public Color PopupSelectorBorderColor
    {
      get { return popupSelectorBorderColor; }
      set { popupSelectorBorderColor = value; }
    }
    /// <summary>
    /// RGB color of the background of the information/quickhelp preview in a selector popup
    /// </summary>
    [JsonIgnore]
    public Color PopupPreviewBackColor
    {
      get { return popupPreviewBackColor; }
      set { popupPreviewBackColor = value; }
    }

    #endregion

    #region Properties (Properties)

    /// <summary>
    /// Settings of the text font in the object properties sheet
    /// </summary>
    [JsonIgnore]
    public TextAttributes ObjViewFont
    {
      get { return objViewFont; }
      set { objViewFont = value; }
    }
    /// <summary>
    /// Version of the object properties sheet.
    /// </summary>
    [JsonIgnore]
    public int ObjViewVersion
    {
      // This property is excluded from JSON, so the version value is not carried in the JSON form
      // of the scheme.
      get { return objViewVersion; }
      set { objViewVersion = value; }
    }
    /// <summary>
    /// The width in pixels of the design property panel.
    /// </summary>
    [JsonIgnore]
    public int ObjViewPanelWidth
    {
      // This width in pixels is not validated. Whatever integer is assigned is stored.
      get { return objViewPanelWidth; }
      set { objViewPanelWidth = value; }
    }
    /// <summary>
    /// RGB color of the background in the object properties sheet
    /// </summary>
    [JsonIgnore]
    public Color ObjViewBackColor
    {
      get { return objViewBackColor; }
      set { objViewBackColor = value; }
    }
    /// <summary>
    /// RGB color of the background when a value is selected in the list in the object properties sheet
    /// </summary>
    [JsonIgnore]
    public Color ObjViewBackSelColor
    {
      get { return objViewBackSelColor; }
      set { objViewBackSelColor = value; }
    }
    /// <summary>
    /// RGB color of the foreground in the object properties sheet
    /// </summary>
    [JsonIgnore]
    public Color ObjViewForeColor
    {
      get { return objViewForeColor; }
      set { objViewForeColor = value; }
    }
    /// <summary>
    /// RGB color of the foreground when a value is selected in the list  in the object properties sheet
    /// </summary>
    [JsonIgnore]
    public Color ObjViewForeSelColor
    {
      get { return objViewForeSelColor; }
      set { objViewForeSelColor = value; }
    }
    /// <summary>
    /// RGB color of the foreground when the mouse is over the value in the list  in the object properties sheet
    /// </summary>
    [JsonIgnore]
    public Color ObjViewForeOverColor
    {
      get { return objViewForeOverColor; }
      set { objViewForeOverColor = value; }
    }

    #endregion

    #region Properties (SVG)

    /// <summary>
    /// Font used for rendering label text in Charts and Diagrams.
    /// </summary>
    [JsonIgnore]
    public TextAttributes SvgLabelFont
    {
      // The SVG chart fonts are all excluded from JSON, so they do not travel with the JSON form
      // of the scheme.
      get { return svgLabelFont; }
      set { svgLabelFont = value; }
    }
    /// <summary>
    /// Font used for rendering title (header) text in Charts and Diagrams.
    /// </summary>
    [JsonIgnore]
    public TextAttributes SvgHeaderFont
    {
      get { return svgHeaderFont; }
      set { svgHeaderFont = value; }
    }
    /// <summary>
    /// Font used for rendering footer text in Charts and Diagrams.
    /// </summary>
    [JsonIgnore]
    public TextAttributes SvgFooterFont
    {
      get { return svgFooterFont; }
      set { svgFooterFont = value; }
    }
    /// <summary>
    /// Font used for rendering legend text in Charts.
    /// </summary>
    [JsonIgnore]
    public TextAttributes SvgLegendFont
    {
      get { return svgLegendFont; }
      set { svgLegendFont = value; }
    }
    /// <summary>
    /// Font used for rendering values displayed in Charts and Diagrams.
    /// </summary>
    [JsonIgnore]
    public TextAttributes SvgValueFont
    {
      get { return svgValueFont; }
      set { svgValueFont = value; }
    }
    /// <summary>
    /// Font used for rendering captions in Charts and Diagrams.
    /// </summary>
    [JsonIgnore]
    public TextAttributes SvgCaptionFont
    {
      get { return svgCaptionFont; }
      set { svgCaptionFont = value; }
    }

    #endregion

    #region Properties (Login and About Dialogs)

    /// <summary>
    /// The height of the icon panel element on the about dialog.
    /// </summary>
    [JsonIgnore]
    public int AboutDialogIconPanelHeight
    {
      // This height is not validated, and because it is excluded from JSON it is not carried in
      // the JSON form.
      get { return aboutDialogIconPanelHeight; }
      set { aboutDialogIconPanelHeight = value; }
    }
    /// <summary>
    /// The background color of the login and about dialogs.
    /// </summary>
    [JsonIgnore]
    public Color AboutDialogBackColor
    {
      get { return aboutDialogBackColor; }
      set { aboutDialogBackColor = value; }
    }

    #endregion

    #region Properties (FontStyles not yet persisted)

    /// <summary>
    /// Gets/sets the secondary app font color for the Web layout.
    /// </summary>
    public Color SecondaryAppFontColor
    {
      // These web font properties have no JsonIgnore, so Newtonsoft.Json serializes them even
      // though this region is headed as not yet persisted.
      get { return secondaryAppFontColor; }
      set { secondaryAppFontColor = value; }
    }
    /// <summary>
    /// Gets/sets the view captions font color for the Web layout.
    /// </summary>
    public Color ViewCaptionFontColor
    {
      get { return viewCaptionFontColor; }
      set { viewCaptionFontColor = value; }
    }
    /// <summary>
    /// Gets/sets the view sub-captions font color for the Web layout.
    /// </summary>
    public Color ViewSubcaptionFontColor
    {
      get { return viewSubcaptionFontColor; }
      set { viewSubcaptionFontColor = value; }
    }
    /// <summary>
    /// Gets/sets the value control caption font style applicable for the Web layout.
    /// </summary>
    public GSFontStyle ValueControlCaptionFontStyle
    {
      // GSFontStyle values are serialized to JSON as well. Changing the member name alters the
      // stored key.
      get { return valueControlCaptionFontStyle; }
      set { valueControlCaptionFontStyle = value; }
    }
    /// <summary>
    /// Gets/sets the attributes groups caption font style applicable for the Web layout.
    /// </summary>
    public GSFontStyle AttributesGroupCaptionFontStyle
    {
      get { return attributesGroupCaptionFontStyle; }
      set { attributesGroupCaptionFontStyle = value; }
    }
    /// <summary>
    /// Gets/sets the help control's caption font style applicable for Web.
    /// </summary>
    public GSFontStyle HlpCtrlCaptionFontStyle
    {
      get { return hlpCtrlCaptionFontStyle; }
      set { hlpCtrlCaptionFontStyle = value; }
    }
    /// <summary>
    /// Gets/sets preview properties caption font style applicable for Web.
    /// </summary>
    public GSFontStyle PreviewPropCaptionFontStyle
    {
      get { return previewPropCaptionFontStyle; }
      set { previewPropCaptionFontStyle = value; }
    }
    /// <summary>
    /// Gets/sets the floating panels presentation caption font style applicable for Web.
    /// </summary>
    public GSFontStyle FlPnlPresCaptionFontStyle
    {
      get { return flPnlPresCaptionFontStyle; }
      set { flPnlPresCaptionFontStyle = value; }
    }
    /// <summary>
    /// Gets/sets the workspace caption font style applicable for Web.
    /// </summary>
    public GSFontStyle WorkspaceCaptionFontStyle
    {
      get { return workspaceCaptionFontStyle; }
      set { workspaceCaptionFontStyle = value; }
    }
    /// <summary>
    /// Gets/sets the logo image setting.
    /// </summary>
    public SAGLogoImage SagLogoImage
    {
      // This property is serialized to JSON with default Newtonsoft handling, not with
      // TorlafenImageConverter.
      get { return sagLogoImage; }
      set { sagLogoImage = value; }
    }

    #endregion

    #region Properties (Editor)

    /// <summary>
    /// Gets the editor rendering options.
    /// </summary>
    public EditorRenderingOptioins EditorStyle
    {
      // This property is getter-only, so callers can change the options object's own members but
      // cannot replace the instance through this property.
      get { return editorStyle; }
    }

    #endregion

    #region Properties (Admin)

    /// <summary>
    /// Tagging method (true=default scheme used for newly created objects, false=other)
    /// </summary>
    public bool Default
    {
      // Only one scheme is meant to carry this flag, but this setter does not clear it on other
      // schemes. Setting true here alone can leave several schemes marked as the default.
      get { return bDefault; }
      set { bDefault = value; }
    }

    #endregion

    #region Properties (Misc)

    /// <summary>
    /// Logo displayed in the top left hand corner (normal state)
    /// </summary>
    [JsonConverter(typeof(AlfaImageConverter))]
    public Image CustomLogo
    {
      // This property is serialized through TorlafenImageConverter rather than the default
      // Newtonsoft handling. The stored object is the Image instance itself, so replacing it does
      // not dispose the previous image here.
      get { return customLogo; }
      set { customLogo = value; }
    }

    /// <summary>
    /// Path to custom logo image file for designer use - applicable for admins only! Logo displayed in the top left hand corner (normal state) - default product logo displayed if you leave the path empty!
    /// </summary>
    public string CustomLogoFile
    {
      // This property writes the path field only, bypassing AddImage, so CustomLogo is left
      // untouched. Use CustomLogoFileDesign when the image should follow the path.
      get { return customLogoFile; }
      set { customLogoFile = value; }
    }
    /// <summary>
    /// Path to custom logo image file for designer use - applicable for admins only! Logo displayed in the top left hand corner (normal state) - default product logo displayed if you leave the path empty!
    /// </summary>
    [JsonIgnore]
    public string CustomLogoFileDesign
    {
      get { return customLogoFile; }
      // This design-time property is excluded from JSON, while CustomLogo and CustomLogoFile are
      // not. The logo therefore persists through those two properties, and this setter is only an
      // entry point for loading a file.
      set
      {
        // The setter does not store the value directly: AddImage receives both the image field and
        // the path field by reference, so setting this one property may update customLogo and
        // customLogoFile together. The getter reads the same customLogoFile field that
        // CustomLogoFile exposes, so reading it back does not necessarily return the string that
        // was assigned.
        AddImage(value, ref customLogo, ref customLogoFile);
      }
    }
    /// <summary>
    /// Relative path of the custom logo in the service packs stick file. Not to be edited by humans!
    /// </summary>
    [JsonIgnore]
    public string CustomLogoRelPath
    {
      // This property is excluded from JSON, so any value set here is lost on a JSON round trip
      // unless it is restored by other means.
      get { return customLogoRelPath; }
      set { customLogoRelPath = value; }
    }
    /// <summary>
    /// Whether or not the custom logo is linked to the home page (browsers only)
    /// </summary>
    public bool CustomLogoLinkedToHome
    {
      // This flag is serialized to JSON. It defaults to false, as a bool field does, when absent
      // from the input.
      get { return bCustomLogoLinkedToHome; }
      set { bCustomLogoLinkedToHome = value; }
    }
    /// <summary>
    /// Whether or not the product logo is linked to the home page (browsers only) - product logo iis the lig on the upper left corner
    /// </summary>
    public bool ProductLogoLinkedToHome
    {
      get { return bProductLogoLinkedToHome; }
      set { bProductLogoLinkedToHome = value; }
    }
    /// <summary>
    /// Whether the current view bookmarking-tree will be shown in the main menu or not - disables the ability of the user/developer to change it
    /// </summary>
    public bool ShowCurrentViewBmkTreeInMenu
    {
      // This flag is serialized to JSON. A missing key leaves whatever value the field already
      // holds after construction.
      get { return bShowCurrentViewBmkTreeInMenu; }
      set { bShowCurrentViewBmkTreeInMenu = value; }
    }
    /// <summary>
    /// Whether a subset of the user's bookmarking-tree (the ones that are in the product subject-area) will be shown in the main menu or not - disables the ability of the user/developer to change it
    /// </summary>
    public bool ShowBmkTreeInMenu
    {
      get { return bShowBmkTreeInMenu; }
      set { bShowBmkTreeInMenu = value; }
    }
    /// <summary>
    /// Logo displayed indicating licensing issues. This newly assigned logo will replace that one that is assigned in the folder \etc\images\expired.fw.[ext]. If you leave the path empty the system logo will be shown.
    /// </summary>
    [JsonConverter(typeof(AlfaImageConverter))]
    public Image ExpireLogo
    {
      // This property is serialized with TorlafenImageConverter. The reference is stored as given,
      // so the caller and this scheme share the same Image instance.
      get { return expireLogo; }
      set { expireLogo = value; }
    }
    /// <summary>
    /// Path to logo image file for designer use - applicable for admins only! Logo displayed indicating licensing issues. This newly assigned logo will replace that one that is assigned in the folder \etc\images\expired.fw.[ext]. If you leave the path empty the system logo will be shown.
    /// </summary>
    public string ExpireLogoFile
    {
      get { return expireLogoFile; }
      // This assigns the path field only and does not touch ExpireLogo. The image field changes
      // only when ExpireLogo itself is set or ExpireLogoFileDesign is assigned.
      set { expireLogoFile = value; }
    }
    /// <summary>
    /// Path to logo image file for designer use - applicable for admins only! 
    /// </summary>
    [JsonIgnore]
    public string ExpireLogoFileDesign
    {
      // The getter shares expireLogoFile with ExpireLogoFile, so both properties always report the
      // same path.
      get { return expireLogoFile; }
      set
      {
        // Like CustomLogoFileDesign, this routes through AddImage so the ExpireLogo image and the
        // ExpireLogoFile path are set by one call rather than being assigned separately.
        AddImage(value, ref expireLogo, ref expireLogoFile);
      }
    }
    /// <summary>
    /// Relative path of the custom logo in the service packs stick file. Not to be edited by humans
    /// </summary>
    [JsonIgnore]
    public string ExpireLogoRelPath
    {
      // This property is getter-only, so expireLogoRelPath cannot be assigned from outside this
      // class through this member, unlike CustomLogoRelPath, which has a public setter.
      get { return expireLogoRelPath; }
    }
    [JsonIgnore]
    public string ExpireLogoRuntimeFileName
    {
      // This property is getter-only and excluded from JSON, so the runtime file name is neither
      // persisted nor settable here.
      get { return expireLogoRuntimeFileName; }
    }

    /// <summary>
    /// Logo displayed on the login dialog and authentication wizards.  If you leave the path empty the system logo will be shown.
    /// </summary>
    [JsonConverter(typeof(AlfaImageConverter))]
    public Image LoginLogo
    {
      // This property is serialized with TorlafenImageConverter. The assigned Image is stored by
      // reference, not copied.
      get { return loginLogo; }
      set { loginLogo = value; }
    }
    /// <summary>
    /// Path to logo image file for designer use - applicable for admins only! Logo displayed on the login dialog and authentication wizards.  If you leave the path empty the system logo will be shown.
    /// </summary>
    public string LoginLogoFile
    {
      get { return loginLogoFile; }
      // This assigns the path field only. LoginLogo is not reloaded by this setter.
      set { loginLogoFile = value; }
    }
    /// <summary>
    /// Path to logo image file for designer use - applicable for admins only! Logo displayed on the login dialog and authentication wizards.  If you leave the path empty the system logo will be shown.
    /// </summary>
    [JsonIgnore]
    public string LoginLogoFileDesign
    {
      // The getter shares loginLogoFile with LoginLogoFile, so both properties always return the
      // same value.
      get { return loginLogoFile; }
      set
      {
        // This routes through AddImage so the LoginLogo image and the LoginLogoFile path are
        // updated by one call against the same fields that LoginLogo and LoginLogoFile expose.
        AddImage(value, ref loginLogo, ref loginLogoFile);
      }
    }
    /// <summary>
    /// Relative path of the custom logo in the service packs stick file. Not to be edited by humans
    /// </summary>
    [JsonIgnore]
    public string LoginLogoRelPath
    {
      // This property is getter-only, so loginLogoRelPath cannot be assigned through this member.
      get { return loginLogoRelPath; }
    }
    [JsonIgnore]
    public string LoginLogoRuntimeFileName
    {
      // This property is getter-only and excluded from JSON, so the runtime file name is not part
      // of the serialized theme.
      get { return loginLogoRuntimeFileName; }
    }

    #endregion

    #region Properties (screens)

    /// <summary>
    /// Gets/sets the background color in the data-set rows in the table filter group.
    /// </summary>
    public Color DsRowHoverBackColor
    {
      // The hover, focus and selection row colours in this region are all serialized to JSON,
      // unlike the DS grid colours at the top of the class.
      get { return dsRowHoverBackColor; }
      set { dsRowHoverBackColor = value; }
    }
    /// <summary>
    /// Gets/sets the foreground color in the data-set rows in the table filter group.
    /// </summary>
    public Color DsRowHoverForeColor
    {
      get { return dsRowHoverForeColor; }
      set { dsRowHoverForeColor = value; }
    }
    /// <summary>
    /// Gets/sets the background color in the data-set rows in the table filter group.
    /// </summary>
    public Color DsRowFocusBackColor
    {
      get { return dsRowFocusBackColor; }
      set { dsRowFocusBackColor = value; }
    }
    /// <summary>
    /// Gets/sets the foreground color in the data-set rows in the table filter group.
    /// </summary>
    public Color DsRowFocusForeColor
    {
      get { return dsRowFocusForeColor; }
      set { dsRowFocusForeColor = value; }
    }
    /// <summary>
    /// Gets/sets the background color in the data-set
    /// </summary>
    public Color DsRowSelBackColor
    {
      get { return dsRowSelBackColor; }
      set { dsRowSelBackColor = value; }
    }
    /// <summary>
    /// Gets/sets the foreground color in the ds-view
    /// </summary>
    public Color DsRowSelForeColor
    {
      get { return dsRowSelForeColor; }
      set { dsRowSelForeColor = value; }
    }
    /// <summary>
    /// Gets/sets the background color in the ds-view
    /// </summary>
    public Color DsRowSelHoverBackColor
    {
      get { return dsRowSelHoverBackColor; }
      set { dsRowSelHoverBackColor = value; }
    }
    /// <summary>
    /// Gets/sets the foreground color in the ds-view
    /// </summary>
    public Color DsRowSelHoverForeColor
    {
      get { return dsRowSelHoverForeColor; }
      set { dsRowSelHoverForeColor = value; }
    }
    /// <summary>
    /// Gets/sets the background color in the ds-view
    /// </summary>
    public Color DsRowSelFocusBackColor
    {
      get { return dsRowSelFocusBackColor; }
      set { dsRowSelFocusBackColor = value; }
    }
    /// <summary>
    /// Gets/sets the foreground color in the ds-view
    /// </summary>
    public Color DsRowSelFocusForeColor
    {
      get { return dsRowSelFocusForeColor; }
      set { dsRowSelFocusForeColor = value; }
    }
    /// <summary>
    /// Gets/sets the background color in the ds screen of window automation hosting
    /// </summary>
    public Color DsWAIRowSelBackColor
    {
      // The window automation hosting colours are serialized to JSON under these property names.
      get { return dsWAIRowSelBackColor; }
      set { dsWAIRowSelBackColor = value; }
    }
    /// <summary>
    /// Gets/sets the foreground color in the ds screen of window automation hosting
    /// </summary>
    public Color DsWAIRowSelForeColor
    {
      get { return dsWAIRowSelForeColor; }
      set { dsWAIRowSelForeColor = value; }
    }
    /// <summary>
    /// Gets/sets the background color in the ds screen of window automation hosting
    /// </summary>
    public Color DsWAIRowActBackColor
    {
      get { return dsWAIRowActBackColor; }
      set { dsWAIRowActBackColor = value; }
    }
    /// <summary>
    /// Gets/sets the foreground color in the ds screen of window automation hosting
    /// </summary>
    public Color DsWAIRowActForeColor
    {
      get { return dsWAIRowActForeColor; }
      set { dsWAIRowActForeColor = value; }
    }
    /// <summary>
    /// Gets/sets the background color in the ds screen of window automation hosting
    /// </summary>
    public Color DsWAICellActBackColor
    {
      get { return dsWAICellActBackColor; }
      set { dsWAICellActBackColor = value; }
    }
    /// <summary>
    /// Gets/sets the foreground color in the ds screen of window automation hosting
    /// </summary>
    public Color DsWAICellActForeColor
    {
      get { return dsWAICellActForeColor; }
      set { dsWAICellActForeColor = value; }
    }
    /// <summary>
    /// Gets/sets the window automation position for help windows.
    /// </summary>
    public AutomatedHelpWindowPos AutomatedHelpWinPosDefault
    {
      // Each help window position has its own field. Setting the default position does not change
      // the user profile or per-screen positions.
      get { return automatedHelpWinPosDefault; }
      set { automatedHelpWinPosDefault = value; }
    }
    /// <summary>
    /// Gets/sets the window automation position for help windows.
    /// </summary>
    public AutomatedHelpWindowPos AutomatedHelpWinPosUserProfile
    {
      get { return automatedHelpWinPosUserProfile; }
      set { automatedHelpWinPosUserProfile = value; }
    }
    /// <summary>
    /// Gets/sets the window automation position for help windows.
    /// </summary>
    public AutomatedHelpWindowPos AutomatedHelpWinPosGuidePage
    {
      get { return automatedHelpWinPosGuidePage; }
      set { automatedHelpWinPosGuidePage = value; }
    }
    /// <summary>
    /// Gets/sets the window automation position for help windows.
    /// </summary>
    public AutomatedHelpWindowPos AutomatedHelpWinPosGuideView
    {
      get { return automatedHelpWinPosGuideView; }
      set { automatedHelpWinPosGuideView = value; }
    }
    /// <summary>
    /// Gets/sets the window automation position for help windows.
    /// </summary>
    public AutomatedHelpWindowPos AutomatedHelpWinPosGuideViewPanel
    {
      get { return automatedHelpWinPosGuideViewPanel; }
      set { automatedHelpWinPosGuideViewPanel = value; }
    }
    /// <summary>
    /// Gets/sets the window automation position for help windows.
    /// </summary>
    public AutomatedHelpWindowPos AutomatedHelpWinPosBusinessFunction
    {
      get { return automatedHelpWinPosBusinessFunction; }
      set { automatedHelpWinPosBusinessFunction = value; }
    }
    /// <summary>
    /// Gets/sets the window automation position for help windows.
    /// </summary>
    public AutomatedHelpWindowPos AutomatedHelpWinPosObjectView
    {
      get { return automatedHelpWinPosObjectView; }
      set { automatedHelpWinPosObjectView = value; }
    }
    /// <summary>
    /// Gets/sets the window automation position for help windows.
    /// </summary>
    public AutomatedHelpWindowPos AutomatedHelpWinPosCockpit
    {
      get { return automatedHelpWinPosCockpit; }
      set { automatedHelpWinPosCockpit = value; }
    }
    /// <summary>
    /// Gets/sets the window automation position for help windows.
    /// </summary>
    public AutomatedHelpWindowPos AutomatedHelpWinPosEditor
    {
      get { return automatedHelpWinPosEditor; }
      set { automatedHelpWinPosEditor = value; }
    }
    /// <summary>
    /// Gets/sets the window automation position for help windows.
    /// </summary>
    public AutomatedHelpWindowPos AutomatedHelpWinPosWizard
    {
      get { return automatedHelpWinPosWizard; }
      set { automatedHelpWinPosWizard = value; }
    }
    /// <summary>
    /// Gets/sets the window automation position for event feedback windows.
    /// </summary>
    public AutomatedHelpWindowPos EventFeedbackPosWizard
    {
      // The property name says EventFeedbackPosWizard while the backing field is
      // eventFeedbackWinPosWizard. JSON uses the property name.
      get { return eventFeedbackWinPosWizard; }
      set { eventFeedbackWinPosWizard = value; }
    }
    /// <summary>
    /// Gets/sets the window automation position for check feedback object windows.
    /// </summary>
    public AutomatedHelpWindowPos CheckFeedbackObjectPosWizard
    {
      get { return checkFeedbackObjectPosWizard; }
      set { checkFeedbackObjectPosWizard = value; }
    }
    /// <summary>
    /// Gets/sets the window automation position for help windows.
    /// </summary>
    public AutomatedHelpWindowPos AutomatedHelpWinPosReport
    {
      get { return automatedHelpWinPosReport; }
      set { automatedHelpWinPosReport = value; }
    }
    /// <summary>
    /// Gets/sets the window automation position for help windows.
    /// </summary>
    public AutomatedHelpWindowPos AutomatedHelpWinPosGraphicView
    {
      get { return automatedHelpWinPosGraphicView; }
      set { automatedHelpWinPosGraphicView = value; }
    }
    /// <summary>
    /// Gets/sets the window automation position for chat-bot assisted window.
    /// </summary>
    public AutomatedHelpWindowPos AutomatedHelpWinPosChatBot
    {
      get { return automatedHelpWinPosChatBot; }
      set { automatedHelpWinPosChatBot = value; }
    }
    /// <summary>
    /// Gets/sets the window automation position for help-bot assisted window.
    /// </summary>
    public AutomatedHelpWindowPos AutomatedHelpWinPosHelpBot
    {
      get { return automatedHelpWinPosHelpBot; }
      set { automatedHelpWinPosHelpBot = value; }
    }
    /// <summary>
    /// Gets/sets the window automation position for feedback-bot assisted window.
    /// </summary>
    public AutomatedHelpWindowPos AutomatedHelpWinPosFeedbackBot
    {
      get { return automatedHelpWinPosFeedbackBot; }
      set { automatedHelpWinPosFeedbackBot = value; }
    }
    /// <summary>
    /// Gets/sets the window automation position for my last event feedback-bot assisted window.
    /// </summary>
    public AutomatedHelpWindowPos AutomatedHelpWinPosMyLastEventFeedbackBot
    {
      get { return automatedHelpWinPosMyLastEventFeedbackBot; }
      set { automatedHelpWinPosMyLastEventFeedbackBot = value; }
    }
    /// <summary>
    /// Gets/sets the window automation position for broadcast-message-bot assisted window.
    /// </summary>
    public AutomatedHelpWindowPos AutomatedHelpWinPosBrodcastMessge
    {
      // The spelling BrodcastMessge is part of the JSON key, so correcting it would stop existing
      // stored values from loading into this property.
      get { return automatedHelpWinPosBrodcastMessge; }
      set { automatedHelpWinPosBrodcastMessge = value; }
    }
    /// <summary>
    /// Gets/sets the window automation position for guided navigation assisted window.
    /// </summary>
    public AutomatedHelpWindowPos AutomatedGuidedNavWindowPos
    {
      // The property name AutomatedGuidedNavWindowPos differs from its field. JSON stores the
      // value under the property name.
      get { return automatedHelpWinPosguidedNavigation; }
      set { automatedHelpWinPosguidedNavigation = value; }
    }
    /// <summary>
    /// Gets/sets the window automation skin for generic, docked and over windows.
    /// </summary>
    public AutomatedHelpWindowSkin AssistantSkin
    {
      // Each skin property has a separate field, so changing AssistantSkin does not affect the bot
      // or panel skins.
      get { return assistantSkin; }
      set { assistantSkin = value; }
    }
    /// <summary>
    /// Gets/sets the window automation skin for chat bot window.
    /// </summary>
    public AutomatedHelpWindowSkin ChatBotSkin
    {
      get { return chatBotSkin; }
      set { chatBotSkin = value; }
    }
    /// <summary>
    /// Gets/sets the window automation skin for help bot window.
    /// </summary>
    public AutomatedHelpWindowSkin HelpBotSkin
    {
      get { return helpBotSkin; }
      set { helpBotSkin = value; }
    }
    /// <summary>
    /// Gets/sets the window automation skin for feedback bot window.
    /// </summary>
    public AutomatedHelpWindowSkin FeedbackBotSkin
    {
      get { return feedbackBotSkin; }
      set { feedbackBotSkin = value; }
    }
    /// <summary>
    /// Gets/sets the window automation skin for my last event feedback bot window.
    /// </summary>
    public AutomatedHelpWindowSkin MyLastEventFeedbackBotSkin
    {
      get { return myLastEventFeedbackBotSkin; }
      set { myLastEventFeedbackBotSkin = value; }
    }
    /// <summary>
    /// Gets/sets the window automation skin for collaboration panel.
    /// </summary>
    public AutomatedHelpWindowSkin TeamsCollaborationPanelSkin
    {
      get { return teamsCollaborationPanelSkin; }
      set { teamsCollaborationPanelSkin = value; }
    }
    /// <summary>
    /// Gets/sets the window automation skin for broadcast messages bot.
    /// </summary>
    public AutomatedHelpWindowSkin BroadcastMessageSkin
    {
      get { return broadcastMessageSkin; }
      set { broadcastMessageSkin = value; }
    }
    /// <summary>
    /// Gets/sets the window automation skin for event feedback.
    /// </summary>
    public AutomatedHelpWindowSkin EventFeedbackSkin
    {
      get { return eventFeedbackSkin; }
      set { eventFeedbackSkin = value; }
    }
    /// <summary>
    /// Gets/sets the window automation skin for check feedback object.
    /// </summary>
    public AutomatedHelpWindowSkin CheckFeedbackObjectSkin
    {
      get { return checkFeedbackObjectSkin; }
      set { checkFeedbackObjectSkin = value; }
    }
    /// <summary>
    /// Gets/sets the window automation skin for quality widget.
    /// </summary>
    public AutomatedHelpWindowSkin QualityWidgetSkin
    {
      get { return qualityWidgetSkin; }
      set { qualityWidgetSkin = value; }
    }
    /// <summary>
    /// Gets/sets the window automation skin for guided navigation.
    /// </summary>
    public AutomatedHelpWindowSkin GuidedNavigationSkin
    {
      get { return guidedNavigationSkin; }
      set { guidedNavigationSkin = value; }
    }
    /// <summary>
    /// Gets/sets the window automation skin for community feedback system.
    /// </summary>
    public AutomatedHelpWindowSkin CommunityFeedbackSkin
    {
      get { return communityFeedbackSkin; }
      set { communityFeedbackSkin = value; }
    }
    /// <summary>
    /// Gets/sets the lightweight control hint window skin.
    /// </summary>
    public LightWeightTextWindowSkin ControlHintLWSkin
    {
      // This skin is of type LightWeightTextWindowSkin, not AutomatedHelpWindowSkin, so it cannot
      // be assigned from the other skin properties.
      get { return controlHintLWSkin; }
      set { controlHintLWSkin = value; }
    }
    /// <summary>
    /// Gets/sets the lightweight slide in window background color.
    /// </summary>
    public Color SlideInBackgroundColor
    {
      get { return slideInBackgroundColor; }
      set { slideInBackgroundColor = value; }
    }
    /// <summary>
    /// Gets/sets the lightweight slide in window border color.
    /// </summary>
    public Color SlideInBorderColor
    {
      get { return slideInBorderColor; }
      set { slideInBorderColor = value; }
    }
    /// <summary>
    /// Gets/sets the lightweight slide in window border width.
    /// </summary>
    public int SlideInBorderWidth
    {
      // This width is stored without bounds checking, so negative values are kept as given. The
      // property is serialized to JSON.
      get { return slideInBorderWidth; }
      set { slideInBorderWidth = value; }
    }
    /// <summary>
    /// Gets/sets the lightweight slide in window mode.
    /// </summary>
    public SlideInToolbarMode SlideInMode
    {
      // This property is serialized to JSON like the other slide-in settings.
      get { return slideInMode; }
      set { slideInMode = value; }
    }
    /// <summary>
    /// Gets the configurable feedback options for the usage term aknowledgement user option.
    /// </summary>
    public UsageTermsAknowledgement UsageTermsAknowledgementOptions
    {
      // This property is getter-only. The instance can be modified but not swapped through this
      // member.
      get { return usageTermsAknowledgementOptions; }
    }
    /// <summary>
    /// Gets the configurable option for the bot feedback the voice recorder provides.
    /// </summary>
    public VoiceRecorderFeedbackBar VoiceRecorderFeedbackBarOptions
    {
      // This property is getter-only. The instance can be modified but not swapped through this
      // member.
      get { return voiceRecorderFeedbackBarOptions; }
    }

    #endregion
  }
}
