using System.Collections.Generic;
using System.Drawing;

namespace MibeNor.Model.Response;
/// <summary>
/// Mid-level object representing xml gui-settings GscApi.dll responds with
/// </summary>
public class GuiSchemeModel
{
    /// <summary>
    /// A shared font and text-layout block that many scheme entries reuse. Its colour and alignment
    /// values are strings taken from the XML unchanged.
    /// </summary>
    public class TextAttributes
    {
        public string Name { get; set; }
        public float Size { get; set; }
        public string Style { get; set; }
        public bool Bold { get; set; }
        public bool Italic { get; set; }
        public bool Strikeout { get; set; }
        public bool Underline { get; set; }
        public string CssClass { get; set; }
        public string Color { get; set; }
        public string Orientation { get; set; }
        public string HorAlign { get; set; }
        public string VerAlign { get; set; }
        public bool WordWrap { get; set; }
        public bool ConstantFont { get; set; }
    }
    /// <summary>
    /// Model for gui font style
    /// </summary>
    public class GSFontStyle
    {
        public string Name { get; set; }
        public string Style { get; set; }
        public string Color { get; set; }
    }

    /// <summary>
    /// Options for how captions and hints are laid out in editors.
    /// </summary>
    public class EditorRenderingOptioins
    {
        public string RenderingStyle { get; set; }
        public string StackType { get; set; }
        public bool PreserveLayoutInGroupBoxes { get; set; }
        public bool ShowHintInLine { get; set; }
        /// <summary>
        /// If true - allow to customize colors of the collapsable tabs - show the properties for them
        /// </summary>
        public bool ShowCollapseTabsButton { get; set; }
        public string ControlHintIcon { get; set; }
        /// <summary>
        /// ture = Auto-detect the presentation type based on the available space; false - use the fixed presentation
        /// </summary>
        public bool OverrideGuiScheme { get; set; }
        /// <summary>
        /// Width in pixels
        /// </summary>
        public int CaptionColWidth { get; set; }
        /// <summary>
        /// Records whether OverrideGuiScheme was actually present in the source, so a false value
        /// can be told apart from one that is simply missing.
        /// </summary>
        public bool HasOverrideFlag { get; set; }
        public string CollapsableGroupboxFrameColor { get; set; }
        public string CollapsableGroupboxCaptionFontColor { get; set; }
    }
    /// <summary>
    /// A help window's placement and size for one context. The scheme holds one such entry per
    /// screen type.
    /// </summary>
    public class AutomatedHelpWindowPos
    {
        public bool ShowSizeDescriptors { get; set; }
        /// <summary>
        /// 'T','B' or 'C' = Top/Bottom/Center
        /// </summary>
        public string WindowPos { get; set; } //TBC
        public string EntityClass { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        /// <summary>
        /// Says how Width and Height are measured. Consumers must read it rather than assume
        /// pixels.
        /// </summary>
        public string Units { get; set; }
    }

    /// <summary>
    /// Colours and pictures for one assistant-style window. All values are strings taken unchanged
    /// from the scheme.
    /// </summary>
    public class AutomatedHelpWindowSkin
    {
        public int BorderWidth { get; set; }
        public string BorderColor { get; set; }
        public string CaptionBackColor { get; set; }
        /// <summary>
        /// Used in Guided Navigation to have NotchTab match the color of the blinking object
        /// </summary>
        public string FlyInBackColor { get; set; }
        /// <summary>
        /// The color of the white square next to fading IntelliBot window.
        /// </summary>
        public string NotchTabBackColor { get; set; }
        public string CaptionForeColor { get; set; }
        public string WindowBackColor { get; set; }
        public string ButtonPicture { get; set; }
        public string CaptCrossPicture { get; set; }
        /// <summary>
        /// If defined, AssistedWindow divisions should be wrapped in a container div with this class so styling could be defined in general rules ("css") independent of the GscApi.dll
        /// </summary>
        public string WinClass { get; set; }
    }
    public class LightWeightTextWindowSkin
    {
        public string BorderColor { get; set; }
        public string BackColor { get; set; }
        public string FontColor { get; set; }
        public string Role { get; set; }
    }

    /// <summary>
    /// Model for UsageTermsAcknowledgement in GuiScheme
    /// </summary>
    public class UsageTermsAknowledgement
    {
        /// <summary>
        /// Flag if usage terms are applied (is button shown in login form)
        /// </summary>
        public bool IsApplied { get; set; }
        /// <summary>
        /// URL pointing to usage terms text page
        /// </summary>
        public string Url { get; set; }
        /// <summary>
        /// Text of the button that user presses to get to usage terms page
        /// </summary>
        public string ButtonText { get; set; }
    }

    /// <summary>
    /// Model for VoiceRecorderFeedbackBar in GuiScheme
    /// </summary>
    public class VoiceRecorderFeedbackBar
    {
        public string BackColor { get; set; }
        public string ForeColor { get; set; }
    }

    /// <summary>
    /// Model for DatasetHeaderStyle in GuiScheme
    /// </summary>
    public class DatasetHeaderStyle
    {
        public string BackColor { get; set; }
        public string ForeColor { get; set; }
    }

    public class GanttTimeMarkerStyle
    {
        public string Type { get; set; }
        public string LineStyle { get; set; }
        public int LineWidth { get; set; }
        public string LineColor { get; set; }
    }

    /// <summary>
    /// Style for AISecurity frame that is embeded through prompts from AIIntelliBot ThirdParty service
    /// </summary>
    public class ThirdPartyServiceDataSecurityInfoStyle
    {
        public string BorderColor { get; set; }
        public string CaptionFontColor { get; set; }
        public string Text1FontColor { get; set; }
        public string LinkFontColor { get; set; }
        public string Text2FontColor { get; set; }
    }

    public class CockpitContainedObjectsBehaviour
    {
        public bool AutomaticallyReduceHeight { get; set; }
        /// <summary>
        /// A pixel difference that, once exceeded, triggers the height reduction; it only matters
        /// while AutomaticallyReduceHeight is true.
        /// </summary>
        public int HeightDiffThreshold { get; set; }
    }

    public class PresentationToolbarStyle
    {
        public string BackColor { get; set; }
        public string BorderColor { get; set; }
        public int BorderWidth { get; set; }
        public bool GrayScaleIcons { get; set; }
        /// <summary>
        /// Possible top-level values:
        /// Classic = default value or if the property is omitted
        /// Alfa = new shape of the toolbar with rounded borders etc.
        /// </summary>
        public string Type { get; set; }
    }

    /// <summary>
    /// A reusable button or container style whose sides, padding and shadow can each be left
    /// undefined.
    /// </summary>
    public class AlfaControlStyle
    {
        public class AlfaBorderStyle
        {
            public int Border { get; set; }
            public string Color { get; set; }
            /// <summary>
            /// Lets an unset border be told apart from a deliberate zero-width border, which Border
            /// alone cannot express.
            /// </summary>
            public bool IsDefined { get; set; }
        }

        public class AlfaPadding
        {
            public int Top { get; set; }
            public int Bottom { get; set; }
            public int Left { get; set; }
            public int Right { get; set; }
        }

        public class BoxShadowModel
        {
            public int XOffset { get; set; }
            public int YOffset { get; set; }
            public int BlurRadius { get; set; }
            public int Spread { get; set; }
            public string Color { get; set; }
            /// <summary>
            /// When true, consumers ignore the offset, blur, spread and colour values, even if they
            /// are non-zero.
            /// </summary>
            public bool IsEmpty { get; set; }
        }

        public class PropertiesUsage
        {
            /// <summary>
            /// True = Used name from the Alfa button style in the visualization
            /// </summary>
            public bool ShowName { get; set; }

            /// <summary>
            /// True = Used Font from the Alfa button style in the visualization
            /// </summary>
            public bool Font { get; set; }

            /// <summary>
            /// True = Used foreColor from the Alfa button style in the visualization
            /// </summary>
            public bool ForeColor { get; set; }

            /// <summary>
            /// True = Used backColor from the Alfa button style in the visualization
            /// </summary>
            public bool BackColor { get; set; }

            /// <summary>
            /// True = Used borderRadius from the Alfa button style in the visualization
            /// </summary>
            public bool BorderRadius { get; set; }

            /// <summary>
            /// True = Used lineHeight from the Alfa button style in the visualization
            /// </summary>
            public bool LineHeight { get; set; }

            /// <summary>
            /// True = Used padding from the Alfa button style in the visualization
            /// </summary>
            public bool Padding { get; set; }

            /// <summary>
            /// True = Used margin from the Alfa button style in the visualization
            /// </summary>
            public bool Margin { get; set; }
        }
        
        public string BgColor { get; set; }
        public string ForeColor { get; set; }
        public string Alt { get; set; }
        public TextAttributes Font { get; set; }
        public AlfaBorderStyle BorderLeft { get; set; }
        public AlfaBorderStyle BorderRight { get; set; }
        public AlfaBorderStyle BorderTop { get; set; }
        public AlfaBorderStyle BorderBottom { get; set; }
        public AlfaPadding Padding { get; set; }
        public AlfaPadding Margin { get; set; }
        public string Name { get; set; }
        public int BorderRadius { get; set; }
        public int LineHeight { get; set; }
        public BoxShadowModel BoxShadow { get; set; }
        /// <summary>
        /// A shortcut flag consulted alongside the four per-side border styles; it may disagree
        /// with them if set independently.
        /// </summary>
        public bool HasEmptyBorders { get; set; }
        /// <summary>
        /// Each flag chooses whether the matching value of this style is applied; a false flag
        /// means the value is ignored even when present.
        /// </summary>
        public PropertiesUsage PropUsage { get; set; }
    }

    public class WindowsCaptionStyles
    {
        /// <summary>
        /// Style of the caption of modal dialogs
        /// </summary>
        public string ModalDlg { get; set; }
        /// <summary>
        /// Message box style
        /// </summary>
        public string MsgBox { get; set; }
        /// <summary>
        /// Secondary window style: help, report preview, object preview, expression builder etc.
        /// </summary>
        public string SecWin { get; set; }
    }

    public class ChatbotOptionStyles
    {
        /// <summary>
        /// Style set for a new Chatbot's option.
        /// </summary>
        public GSDynamicFontStyle OptionStyle { get; set; }

        /// <summary>
        /// Style set for options that are used as an intent. A selected chatbot list option is used as an intent.
        /// </summary>
        public GSDynamicFontStyle IntentStyle { get; set; }
        
        /// <summary>
        /// Pairs a normal style with a mouse-over style, so hover can change colour without
        /// changing the font name.
        /// </summary>
        public class GSDynamicFontStyle
        {
            public string Name { get; set; }
            public GSFontStyle Style { get; set; }
            public GSFontStyle MouseOverStyle { get; set; }
        }
    }

    public class TabBottomPaddingStyle
    {
        public int ViewTab { get; set; }
        public int ObjectProfileTab { get; set; }
    }

    public class GlobalSearchStyleSetting
    {
        public string ForeColor { get; set; }
        public string BorderColor { get; set; }
        public string BackColor { get; set; }
        public string Icon { get; set; }
    }

    public class VisualSelectionLayout
    {
        public int MarkerWidthAndHeight { get; set; }
        public string MarkerColor { get; set; }
        /// <summary>
        /// Expected to range from 0 to 1, as CSS opacity does; values outside this range are
        /// clamped by browsers.
        /// </summary>
        public double Opacity { get; set; }
    }


// BEGIN BACKWARD COMPATIBILITY
    public string ddMenuTableBgImage { get; set; }
    public string webCheckboxAriaCheckedBgImage { get; set; }
    public string webCheckboxAriaUncheckedBgImage { get; set; }
    public string webRadioButtonAriaCheckedBgImage { get; set; }
    public string webRadioButtonAriaUncheckedBgImage { get; set; }
    public string buttonSelectAll14BgImage { get; set; }
    public string buttonUnselectAll14BgImage { get; set; }
    public string buttonOk14BgImage { get; set; }
    public string buttonCancel14BgImage { get; set; }
    public string downloadButtonBgImage { get; set; }
    public bool UseAria { get; set; }
    public bool IsRightToLeftCulture { get; set; }
    public string FontFamilyStyleString { get; set; }
    public string TwoLetterISOLanguageName { get; set; }
    public string ProductLogoURL { get; set; }
    public string ProductLogoTooltip { get; set; }
    public string CustomLogoURL { get; set; }
    public string CustomLogoTooltip { get; set; }
    public string CustomLogoLocation { get; set; }
    public string GanttRowHeaderStyle { get; set; }
    /// <summary>
    /// Nullable so that "not specified in the scheme" (null) stays distinct from an explicit false.
    /// </summary>
    public bool? PreventInplaceEditing { get; set; }
    public string Guid { get; set; }
    public bool AllowMultilineMatrixItemCaption { get; set; }
    /// <summary>
    /// System.Drawing.Rectangle is used here for four inset margins rather than a position and
    /// size. Anyone mapping it must decide how X, Y, Width and Height correspond to the sides.
    /// </summary>
    public Rectangle MatrixItemInsetMargins { get; set; }
    public int MaxGanttDatasetWidth { get; set; }
    public bool POToolFullButtonsOpacity { get; set; }
    // GENERAL SETTINGS
    public string AppFontFamily { get; set; }
    public string AppFallbackFontFamily1 { get; set; }
    public string AppFallbackFontFamily2 { get; set; }
    public string AppFontColor { get; set; }
    public TextAttributes AppFont { get; set; }
    public string FocusOutlineColor { get; set; }
    public int FocusOutlineWidth { get; set; }
    public string FocusOutlineStyle { get; set; }
    public string FocusBackgroundColor { get; set; }
    public string FocusForegroundColor { get; set; } //default black
    public string AppHeaderBackColor { get; set; }
    public string AppHeaderForeColor { get; set; }
    public string PlaceholderTextColor { get; set; }
    public string TextInputControlsForeColor { get; set; }
    /// <summary>
    /// #1694 New white backcolor for form tab control in dropdown shown. Applied when a menu is in open state.
    /// </summary>
    public string AppHeaderBtnBackColorDropDownShown { get; set; }
    /// <summary>
    /// #1694 New forecolor for form tab control in dropdown shown. Applied when a menu is in open state.
    /// </summary>
    public string AppHeaderBtnForeColorDropDownShown { get; set; }
    /// <summary>
    /// #1883 Indicates whether the User Menu should display the caption of the Member User object.
    /// The default is false (display "Hi, myFirstName MyLastName").
    /// When true, display the caption of the member object ("Hi, Mr. myFirstName MyLastName").
    /// </summary>
    public bool UserMenuCaptionFromClassSetting { get; set; }
    public string AppHeaderBtnImgHome { get; set; }
    public string AppHeaderBtnImgBookmarkCurrentView { get; set; }
    public string AppHeaderBtnImgBookmark { get; set; }
    public string AppHeaderBtnImgDesigners { get; set; }
    public string AppHeaderBtnImgMetamodel { get; set; }
    public string AppHeaderBtnImgUser { get; set; }
    public string AppHeaderBtnImgHelp { get; set; }
    public string AppHeaderDDSignImg { get; set; }
    public string AppHeaderSubmenuRightArrowImg { get; set; }
    public string AppHeaderMnuImgShowBookmark { get; set; }
    public string AppHeaderMnuImgBmkTreeRoot { get; set; }
    public string AppHeaderMnuImgCreateBookmark { get; set; }
    public string AppHeaderMnuImgSendExprView { get; set; }
    public string AppHeaderMnuImgEditSplashScreen { get; set; }
    public string NavigationMenuBackColor { get; set; }
    public string NaviMenuTopItemBackColorDropDownShown { get; set; } //#1476.75 secondary menu background
    public string NavigationMenuForeColor { get; set; }
    public string NaviMenuForeColorMouseHover { get; set; }
    public string NaviMenuTopItemForeColorDropDownShown { get; set; } //#1475.31 "ВИДЫ" font color
    public string NaviMenuBoundaryLineColor { get; set; } //#1475 line boundary
    public int NaviMenuBoundaryLineWidth { get; set; } //#1475 line boundary width
    public string SubmenuItemBackColor { get; set; }
    public string SubmenuItemForeColor { get; set; }
    public string SubmenuItemMouseOverBackColor { get; set; }
    public string SubmenuItemMouseOverForeColor { get; set; }
    public string SubmenuItemKeySelectBackColor { get; set; }
    public string SubmenuItemKeySelectForeColor { get; set; }
    public string AppHeaderSubmenuItemBackColor { get; set; }
    public string AppHeaderSubmenuItemForeColor { get; set; }
    public string AppHeaderSubmenuItemMouseOverBackColor { get; set; }
    public string AppHeaderSubmenuItemMouseOverForeColor { get; set; }
    public string AppHeaderSubmenuItemKeySelectBackColor { get; set; }
    public string AppHeaderSubmenuItemKeySelectForeColor { get; set; }
    public string AppHeaderSubmenuItemSelectedBackColor { get; set; }
    public string AppHeaderSubmenuItemSelectedForeColor { get; set; }
    public string WarningForeColor { get; set; }
    public string WarningBackColor { get; set; }
    public string ErrorForeColor { get; set; }
    public string ErrorBackColor { get; set; }
    public string InfoForeColor { get; set; }
    public string InfoBackColor { get; set; }
    public string QuestionForeColor { get; set; }
    public string QuestionBackColor { get; set; }
    public string WindowHeaderBackColor { get; set; }
    public string WindowHeaderForeColor { get; set; }
    public string LoginFormForeColor { get; set; }
    public string LoginFormForeColor1 { get; set; }
    public string LoginFormForeColor2 { get; set; }
    public string LoginFormBtnTextColor { get; set; }
    public string LoginFormBtnBackColor { get; set; }
    public string LoginFormBtnBackColorHover { get; set; }
    public string LoginFormFieldBorderColor { get; set; }
    public string LoginFormFieldBorderColorFocus { get; set; }
    public string LinkForeColor { get; set; }
    public string ScrollbarThumbColor { get; set; }
    public string DataSetBorderColor { get; set; }
    public string ViewBorderColor { get; set; }
    public string ViewPanelColor { get; set; }    
    public TextAttributes AppFontSel { get; set; }
    // OBJECT PROFILE STYLES
    public TextAttributes ProfileFont { get; set; }
    public string ProfileBackColor { get; set; }
    public string ProfileForeColor { get; set; }
    public string ProfileCaptionBackColor { get; set; }
    public string ProfileAnchorForeColor { get; set; }
    public string ProfileForeOverColor { get; set; }
    public TextAttributes ProfileTopicFont { get; set; }
    public TextAttributes ProfileCaptionFont { get; set; }
    public TextAttributes ProfileAttrFont { get; set; }
    public TextAttributes ProfileValueFont { get; set; }
    public TextAttributes ProfileCommentsFont { get; set; }
    public string ProfileCommentsBackColor { get; set; }
    public string ProfileDSBackColor { get; set; }
    public string ProfileDSCaptionBackColor { get; set; }
    public TextAttributes ProfileDSFont { get; set; }
    public TextAttributes ProfileDSCaptionFont { get; set; }
    public string ProfileGridColor { get; set; }
    /// <summary>
    /// #2072 Decrease the height of the splitter in mobile Object Cards (splitter with the '+' symbol) for Entry type attributes when it's collapsed? If yes, enter the new height of the splitter in pixels.
    /// </summary>
    public int ProfileEntrySpliiterHeight { get; set; }

    // PREVIEW STYLES
    public GSFontStyle PreviewPropCaptionFontStyle { get; set; }
    public TextAttributes CaptionBarFont { get; set; }
    public GSFontStyle FlPnlPresCaptionFontStyle { get; set; }
    public GSFontStyle WorkspaceCaptionFontStyle { get; set; }
    public string PreviewBackColor { get; set; }
    // EDITOR STYLES
    public string EditorBackColor { get; set; }
    // COMMON STYLES
    public GSFontStyle ValueControlCaptionFontStyle { get; set; }
    public GSFontStyle AttributesGroupCaptionFontStyle { get; set; }
    public GSFontStyle HlpCtrlCaptionFontStyle { get; set; }
    public string ViewCaptionFontColor { get; set; }
    public string ViewSubcaptionFontColor { get; set; }
    public string SecondaryAppFontColor { get; set; }
    public string SplitterColor { get; set; }
    public string CaptionBarBackColor { get; set; }
    public string CaptionBarGridColor { get; set; }
    /// <summary>
    /// Defines the height of the default caption bar displayed on object presentations.
    /// </summary>
    public int CaptionBarHeight { get; set; }   // #649
    public string CaptionBarForeColor { get; set; }
    public string CaptionBarErrorForeColor { get; set; }
    public string CaptionBarWarningForeColor { get; set; }
    // EXPLORER STYLES
    public int ExplorerPanelWidth { get; set; }
    public TextAttributes ExplorerFont { get; set; }
    public string ExplorerBackColor { get; set; }
    public string ExplorerBackSelColor { get; set; }
    public string ExplorerForeColor { get; set; }
    public string ExplorerForeSelColor { get; set; }
    // SYSTEM DESIGNER STYLES
    /// <summary>
    /// #1341.2 Colors of the 1-st level nodes in the solution tree
    /// </summary>
    public string SolutionPanelBackColor1 { get; set; }
    public string SolutionPanelBackColor2 { get; set; }
    public string SolutionPanelBackColor3 { get; set; }
    public string SolutionPanelBackColor4 { get; set; }
    public string BtnBackColor { get; set; }
    public string BtnBackColor1 { get; set; }
    public string BtnBackColor2 { get; set; }
    public string BtnBackColor3 { get; set; }
    public string BtnBackSelColor1 { get; set; }
    public string BtnBackSelColor2 { get; set; }
    public string BtnBackSelColor3 { get; set; }
    public string BtnForeColor { get; set; }
    public string BtnForeSelColor { get; set; }
    public string BtnForeOverColor { get; set; }
    public string BtnForeDisColor { get; set; }
    public string BtnBorderColor { get; set; }
    public string BtnBorderSelColor { get; set; }
    public string BtnBorderOverColor { get; set; }
    public string BtnBorderDisColor { get; set; }
    public string BtnDropDownBackColor { get; set; }
    public string BtnDropDownBackSelColor { get; set; }
    public string BtnDropDownShadowColor { get; set; }
    public string BtnDropDownForeColor { get; set; }
    public string BtnDropDownForeOverColor { get; set; }
    public string BtnDropDownBorderColor { get; set; }
    public string FunctionForeColor { get; set; }
    public string FunctionForeOverColor { get; set; }
    public string FunctionForeSelColor { get; set; }
    public TextAttributes DSFont { get; set; }
    public string DSGridStyle { get; set; }
    /// <summary>
    /// #1816 New color for grid border and cross color between head cells
    /// </summary>
    public string DSHeaderGridColor { get; set; }
    public string DSGridColor { get; set; }
    public string DSBackColor1 { get; set; }
    public string DSBackAlterColor1 { get; set; }
    /// <summary>
    /// This setting replaces DsBackColor2 and DsBackAlterColor2
    /// Formerly defined that "-1" alternate color index will be applied to even rows, while "-2" alternate color index to odd rows.
    /// </summary>
    public string DSBackColor2 { get; set; }
    /// <summary>
    /// Kept next to DSBackColor2 even though its summary says that setting replaces it, so existing
    /// XML still binds.
    /// </summary>
    public string DSBackAlterColor2 { get; set; }
    public string DSBackSelColor { get; set; }
    //TOP-140985 Around 2007, DSGridStyle was removed, instead, DSTreeColor was used to decide if tree background was colored differently.
    //With a reference to hardcoded coloring according to level, but here we define the coloration.
    public string DSTreeColor { get; set; }
    public string DSForeColor { get; set; }
    public string DSForeSelColor { get; set; }
    public string DSForeOverColor { get; set; }
    /// <summary>
    /// #1479.15.3.1 New background color for the header cell (example colors of first color: (e5e8ef, 343d54, bg00a5ab, bg7d6b96))
    /// </summary>
    public string DSHeaderBackColor1 { get; set; }
    /// <summary>
    /// #1923 No color support. Still in use as the color of header group in the Bootstrap theme.
    /// #1816 No color support. Need to change to BackColor2
    /// </summary>
    public string DSHeaderForeColor1 { get; set; }
    /// <summary>
    /// #1479.15.3.1 New background color for second level of header cell; opacity 60% for gradient (example colors of first color: (555555, e5e8ef, ffffff, bg00e4aa))
    /// </summary>
    public string DSHeaderBackColor2 { get; set; }
    /// <summary>
    /// #1923 No color support.
    /// </summary>
    public string DSHeaderForeColor2 { get; set; }
    public string DSToolBarBackColor { get; set; }
    public string DSToolBarBackColor1 { get; set; }
    public string DSToolBarBackColor2 { get; set; }
    public string DSToolBarForeColor { get; set; }
    public TextAttributes ViewFont { get; set; }
    public string ViewBackColor { get; set; }
    public string ViewTabBackColor { get; set; }
    public string ViewTabShadowColor { get; set; }
    public string ViewPageBackColor { get; set; }
    public string ViewPageForeColor { get; set; }
    public string ViewPageBackInactColor { get; set; }
    public string ViewPageForeInactColor { get; set; }
    /// <summary>
    /// #649
    /// </summary>
    public int ActiveViewTabUnderlineHeight { get; set; }
    public string ActiveViewTabUnderlineColor { get; set; }
    public string ActiveViewTabForeColor { get; set; }
    public string ViewTabForeColor { get; set; }
    public string ExplorerTreeNodeSelBackColor { get; set; }
    public string ExplorerTreeNodeSelHoverBackColor { get; set; }
    public string ExplorerTreeNodeSelForeColor { get; set; }
    public string ViewMandatoryFieldBackColor { get; set; }
    public string ViewToolTipColor { get; set; }
    public string WizardBackColor { get; set; }
    public string WizardCommentsPanelBackColor { get; set; }
    /// <summary>
    /// #2079 Fixed height of the Context panel (comment) in the wizard presentation. If 0 it is not set.
    /// </summary>
    public int WizardCommentsPanelHeight { get; set; }
    public string WizardCommentsBackColor { get; set; }
    public string WizardWorkPanelBackColor { get; set; }
    public TextAttributes WizardStepFont { get; set; }
    public TextAttributes WizardCommentsFont { get; set; }
    public TextAttributes WizardHelpFont { get; set; }
    public TextAttributes PopupSelectorFont { get; set; }
    public string PopupSelectorBackColor { get; set; }
    public string PopupSelectorShadowColor { get; set; }
    public string PopupSelectorForeColor { get; set; }
    public string PopupSelectorForeAnchorColor { get; set; }
    public string PopupSelectorForeOverColor { get; set; }
    public string PopupSelectorBorderColor { get; set; }
    public string PopupPreviewBackColor { get; set; }
    /* OBJECT VEIWS STYLES */
    public TextAttributes ObjViewFont { get; set; }
    public int ObjViewVersion { get; set; }
    public int ObjViewPanelWidth { get; set; }
    public string ObjViewBackColor { get; set; }
    public string ObjViewBackSelColor { get; set; }
    public string ObjViewForeColor { get; set; }
    public string ObjViewForeSelColor { get; set; }
    public string ObjViewForeOverColor { get; set; }
    /* SVG STYLES */
    public TextAttributes SvgLabelFont { get; set; }
    public TextAttributes SvgHeaderFont { get; set; }
    public TextAttributes SvgFooterFont { get; set; }
    public TextAttributes SvgLegendFont { get; set; }
    public TextAttributes SvgValueFont { get; set; }
    public TextAttributes SvgCaptionFont { get; set; }
    /* ABOUT DIALOG BOX STYLES */
    public int AboutDialogIconPanelHeight { get; set; }
    public string AboutDialogBackColor { get; set; }

    /* END: OBJECT VEIWS STYLES */
    public string SagLogoImage { get; set; }
    /// <summary>
    /// Used to define how item caption is displayed in editor (@#1479.11.3 section 1.a)
    /// Allowable values: "Normal" (default), "InLine", "Collapsed"
    /// </summary>
    public EditorRenderingOptioins EditorStyle { get; set; }
    /// <summary>
    /// #1479.25.10 If true - default settings will be loaded and not gui scheme
    /// </summary>
    public bool Default { get; set; }
    /// <summary>
    /// Only the file name; the folder it lives in comes from CustomLogoRelPath.
    /// </summary>
    public string CustomLogoFile { get; set; } //image file name that has to be loaded
    public string CustomLogoRelPath { get; set; }
    public bool CustomLogoLinkedToHome { get; set; }
    public bool ProductLogoLinkedToHome { get; set; }
    /// <summary>
    /// #1479.8 Defines the visibility of the bookmark tree in the menu; And the bookmark tree represents the root of it (DEFAULT false/false)
    /// </summary>
    public bool ShowCurrentViewBmkTreeInMenu { get; set; }
    public bool ShowBmkTreeInMenu { get; set; }
    /// <summary>
    /// Marks the file path of the logo that will appear at the start of the session (if the session has finished).
    /// </summary>
    public string ExpireLogoFile { get; set; }
    public string ExpireLogoRelPath { get; set; }
    /// <summary>
    /// The name the logo has at run time, which may differ from ExpireLogoFile.
    /// </summary>
    public string ExpireLogoRuntimeFileName { get; set; }
    /// <summary>
    /// The path to the logo that is going to be displayed on the login page.
    /// </summary>
    public string LoginLogoFile { get; set; }
    public string LoginLogoRelPath { get; set; }
    /// <summary>
    /// The name the logo has at run time, which may differ from LoginLogoFile.
    /// </summary>
    public string LoginLogoRuntimeFileName { get; set; }
    /* BEGIN: DATASET COLORS STYLES FOR DYNAMIC GRID */
    public string DsRowHoverBackColor { get; set; }
    public string DsRowHoverForeColor { get; set; }
    public string DsRowFocusBackColor { get; set; }
    public string DsRowFocusForeColor { get; set; }
    public string DsRowSelBackColor { get; set; }
    public string DsRowSelForeColor { get; set; }
    public string DsRowSelHoverBackColor { get; set; }
    public string DsRowSelHoverForeColor { get; set; }
    public string DsRowSelFocusBackColor { get; set; }
    public string DsRowSelFocusForeColor { get; set; }
    public string DsWAIRowSelBackColor { get; set; }
    public string DsWAIRowSelForeColor { get; set; }
    public string DsWAIRowActBackColor { get; set; }
    public string DsWAIRowActForeColor { get; set; }
    public string DsWAICellActBackColor { get; set; }
    public string DsWAICellActForeColor { get; set; }
    /* END: DATASET COLORS STYLES FOR DYNAMIC GRID */

    public AutomatedHelpWindowPos AutomatedHelpWinPosDefault { get; set; }
    public AutomatedHelpWindowPos AutomatedHelpWinPosUserProfile { get; set; }
    public AutomatedHelpWindowPos AutomatedHelpWinPosGuidePage { get; set; }
    public AutomatedHelpWindowPos AutomatedHelpWinPosGuideView { get; set; }
    public AutomatedHelpWindowPos AutomatedHelpWinPosGuideViewPanel { get; set; }
    public AutomatedHelpWindowPos AutomatedHelpWinPosBusinessFunction { get; set; }
    public AutomatedHelpWindowPos AutomatedHelpWinPosObjectView { get; set; }
    public AutomatedHelpWindowPos AutomatedHelpWinPosCockpit { get; set; }
    public AutomatedHelpWindowPos AutomatedHelpWinPosEditor { get; set; }
    public AutomatedHelpWindowPos AutomatedHelpWinPosWizard { get; set; }
    public AutomatedHelpWindowPos EventFeedbackPosWizard { get; set; }
    public AutomatedHelpWindowPos CheckFeedbackObjectPosWizard { get; set; }
    public AutomatedHelpWindowPos AutomatedHelpWinPosReport { get; set; }
    public AutomatedHelpWindowPos AutomatedHelpWinPosGraphicView { get; set; }
    public AutomatedHelpWindowPos AutomatedHelpWinPosChatBot { get; set; }
    public AutomatedHelpWindowPos AutomatedHelpWinPosHelpBot { get; set; }
    public AutomatedHelpWindowPos AutomatedHelpWinPosFeedbackBot { get; set; }
    public AutomatedHelpWindowPos AutomatedHelpWinPosMyLastEventFeedbackBot { get; set; }
    public AutomatedHelpWindowPos AutomatedHelpWinPosBrodcastMessge { get; set; }
    public AutomatedHelpWindowPos AutomatedGuidedNavWindowPos { get; set; }
    public AutomatedHelpWindowSkin AssistantSkin { get; set; }
    public AutomatedHelpWindowSkin ChatBotSkin { get; set; }
    public AutomatedHelpWindowSkin HelpBotSkin { get; set; }
    public AutomatedHelpWindowSkin FeedbackBotSkin { get; set; }
    public AutomatedHelpWindowSkin MyLastEventFeedbackBotSkin { get; set; }
    public AutomatedHelpWindowSkin TeamsCollaborationPanelSkin { get; set; }
    public AutomatedHelpWindowSkin BroadcastMessageSkin { get; set; }
    public AutomatedHelpWindowSkin EventFeedbackSkin { get; set; }
    public AutomatedHelpWindowSkin CheckFeedbackObjectSkin { get; set; }
    public AutomatedHelpWindowSkin QualityWidgetSkin { get; set; }
    public AutomatedHelpWindowSkin GuidedNavigationSkin { get; set; }
    public AutomatedHelpWindowSkin CommunityFeedbackSkin { get; set; }
    public LightWeightTextWindowSkin ControlHintLWSkin { get; set; }
    /// <summary>
    /// Yields the window skins in a fixed order, so any caller that pairs the results with
    /// positions or names depends on this order. Each item is the property's current value and may
    /// be null when the scheme leaves that skin unset, so callers must check each item before using
    /// it. ControlHintLWSkin is of a different type and is never yielded.
    /// </summary>
    public IEnumerable<AutomatedHelpWindowSkin> GetAllWinSkins()
    {
        // The sequence is lazy: every enumeration reads the properties again, so a skin reassigned
        // between two passes shows up in the second pass.
        yield return AssistantSkin;
        yield return EventFeedbackSkin;
        yield return CheckFeedbackObjectSkin;
        yield return ChatBotSkin;
        yield return QualityWidgetSkin;
        yield return GuidedNavigationSkin;
        yield return CommunityFeedbackSkin;
        yield return HelpBotSkin;
        yield return FeedbackBotSkin;
        yield return BroadcastMessageSkin;
        yield return MyLastEventFeedbackBotSkin;
        yield return TeamsCollaborationPanelSkin;
    }
    /// <summary>
    /// #1902.2.57 The color of the sidebar displayed in the Login page.
    /// </summary>
    public string SlideInBackgroundColor { get; set; }
    /// <summary>
    /// #1902.2.57 The color of the line separating the sidebar from the login page.
    /// </summary>
    public string SlideInBorderColor { get; set; }
    /// <summary>
    /// #1902.2.57 Width of the line separating the sidebar from the login page. 0 means no line.
    /// </summary>
    public int SlideInBorderWidth { get; set; }
    public string SlideInMode { get; set; }
    public UsageTermsAknowledgement UsageTermsAknowledgementOptions { get; set; }
    public VoiceRecorderFeedbackBar VoiceRecorderFeedbackBarOptions { get; set; }
    /// <summary>
    /// TOP-125548 Style of a dataset header.
    /// </summary>
    public DatasetHeaderStyle DatasetHeaderSkin { get; set; }
    public GanttTimeMarkerStyle GanttMonthStyle { get; set; }
    public GanttTimeMarkerStyle GanttQuarterStyle { get; set; }
    public GanttTimeMarkerStyle GanttYearStyle { get; set; }
    public ThirdPartyServiceDataSecurityInfoStyle ThirdPartyServiceDataSecurityInfoSkin { get; set; }
    /// <summary>
    /// TOP-190096 This setting provides various parameters for behaviour of contained process and presentation object displayed in Cockpit. Introduced to automatically reduce height of contained objects if there is too much vertical space above them.
    /// </summary>
    public CockpitContainedObjectsBehaviour CockpitContObjsBehaviour { get; set; }
    /// <summary>
    /// Margin-bottom CALCULATED based on configured property. Class is defined in projects AlfaServiceInterface.Presenters and AlfaServiceInterface.PresentationPort.
    /// </summary>
    public PresentationToolbarStyle PresObjectToolbarStyle { get; set; }
    /// <summary>
    /// OPO toolbar style
    /// </summary>
    public PresentationToolbarStyle ObjectPrifileToolbarStyle { get; set; }
    
    /// <summary>
    /// General container skin (class _global) which should be used with other buttons that would define style of their own
    /// </summary>
    public AlfaControlStyle CommonContainerSkin { get; set; }
    public AlfaControlStyle PrimaryButtonSkin { get; set; }
    public AlfaControlStyle SecondaryButtonSkin { get; set; }
    public AlfaControlStyle ViewControlsSkin { get; set; }
    public AlfaControlStyle TeamsPostStyle { get; set; }
    public AlfaControlStyle ViewCardStyle { get; set; }
    public WindowsCaptionStyles WinCaptStyles { get; set; }
    /// <summary>
    /// Style of chatbot reply options and intents
    /// </summary>
    public ChatbotOptionStyles ChatBotOptStyles { get; set; }
    /// <summary>
    /// TOP-195777 Bottom paddings in px for tabs in presentations
    /// </summary>
    public TabBottomPaddingStyle TabBottomPaddings { get; set; }
    /// <summary>
    /// New style of whole search in the top right of the browser tab.
    /// </summary>
    public GlobalSearchStyleSetting GlobalSearchStyle { get; set; }
    
    /// <summary>
    /// Main toolbar takes less height in the browser if true.
    /// </summary>
    public bool MainToolbarReducedHeight { get; set; }
    /// <summary>
    /// Size of the row selector at left, appearance on mouse over
    /// </summary>
    public VisualSelectionLayout MatrixVisualSelectionLayout { get; set; }
    // END: BACKWARD COMPATIBILITY


    public static class GlobalClassNames
    {
        /// <summary>
        /// These constants are CSS class names shared with the front ends. Renaming one breaks any
        /// style rule written against the old name.
        /// </summary>
        public const string PrimaryButton = "_globalPrmBtn";
        public const string SecondaryButton = "_globalSecBtn";
        public const string ViewControl = "_globalViewCtrl";
        /// <summary>
        /// Unlike its siblings this is a compound CSS selector, not a single class name. It must be
        /// used as a selector as it stands; prefixing it with "." or putting it in a class
        /// attribute would match nothing.
        /// </summary>
        public const string ViewCard = "cardsview div[_cd][_ucs]";
        public const string TeamsPost = "teams_clbr_container";
    }
}
