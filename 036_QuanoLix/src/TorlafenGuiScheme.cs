/*
 * Holds one GUI scheme's appearance settings as private or public instance members, each given its
 * default by a field initializer. The values are colors parsed from HTML hex strings or taken from
 * named System.Drawing colors, TextAttributes fonts, plain integer sizes, image name strings, enum
 * choices, and nested skin, position and style objects built fresh for each instance. The only
 * behavior here is the copy constructor. It lets every initializer run first and then passes the
 * source scheme and the new object to XmlSerializableUtils.CopyTo. Any field that call does not
 * assign keeps the default written here.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Schema;
using System.Drawing;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace QuanoLix
{
    public partial class AlfaGuiScheme : AlfaObjectDef, IComparable, IIxviDexInfo, IAlfaXmlSerializable, IDisposable
    {
        #region Lifecycle
        /// <summary>
        /// Builds a scheme from aScheme. In C#, all field initializers of this class run before the
        /// base constructor and before this body, so the new object already holds every default
        /// below when the body starts. No base(...) call is written, so AlfaObjectDef's
        /// parameterless constructor is the one that runs in between.
        /// </summary>
        public AlfaGuiScheme(AlfaGuiScheme aScheme)
        {
            // aScheme goes in as the first argument and this as the second. A field added to this
            // class later only receives the source's value if this call covers it; otherwise the
            // copy keeps the initializer default, even if aScheme holds something else.
            XmlSerializableUtils.CopyTo(aScheme, this);
        }
        #endregion
        #region Serilized Settings

        /// <summary>
        /// Starts as an empty string rather than null, so a default-constructed scheme can use
        /// string members on it without a null check. Being protected, derived classes can read and
        /// overwrite it.
        /// </summary>
        protected string guid = "";
        /// <summary>
        /// Built once per instance with the arguments false and true, so no two default-constructed
        /// schemes share this object through the initializer.
        /// </summary>
        protected IxviDexInfo techInfo = new IxviDexInfo(false, true);
        /// <summary>
        /// Auto-property with an empty-string default. The setter does no checking, so after a set
        /// a reader cannot assume the value is non-null. The same holds for the three string
        /// properties that follow.
        /// </summary>
        public string ProductLogoURL { get; set; } = "";
        public string ProductLogoTooltip { get; set; } = "";
        public string CustomLogoURL { get; set; } = "";
        public string CustomLogoTooltip { get; set; } = "";
        /// <summary>
        /// The property has the same name as its enum type. C# resolves which one is meant from
        /// context, so CustomLogoLocation.Unspecified on the right names the enum member, not the
        /// property.
        /// </summary>
        public CustomLogoLocation CustomLogoLocation { get; set; } = CustomLogoLocation.Unspecified;

        // new fonts
        private TextAttributes appFont = new TextAttributes("Arial", 12f, System.Drawing.FontStyle.Regular, System.Drawing.ColorTranslator.FromHtml("#333333"));
        /// <summary>
        /// Kept apart from appFont, whose family is also "Arial". Changing the font object's family
        /// does not change this string, or the next one.
        /// </summary>
        private String appFallbackFontFamily1 = "Arial";
        /// <summary>
        /// Stored exactly as written, including the space; nothing here parses or checks the family
        /// name.
        /// </summary>
        private String appFallbackFontFamily2 = "Sans Serif";

        // new colors
        private System.Drawing.Color secondaryAppFontColor = System.Drawing.ColorTranslator.FromHtml("#AAAAAA");
        /// <summary>
        /// ColorTranslator.FromHtml reads "#RRGGBB" as three hex pairs. So "#8F8A8A" gives red 143,
        /// green 138 and blue 138, and because no alpha is written the color is fully opaque (alpha
        /// 255).
        /// </summary>
        private System.Drawing.Color viewCaptionFontColor = System.Drawing.ColorTranslator.FromHtml("#8F8A8A");
        private System.Drawing.Color viewSubcaptionFontColor = System.Drawing.ColorTranslator.FromHtml("#A0A0A0");

        // focus styling
        private System.Drawing.Color focusOutlineColor = System.Drawing.ColorTranslator.FromHtml("#006F97");
        /// <summary>
        /// A plain Int32 with no range check at this point, so zero or a negative width can be
        /// stored.
        /// </summary>
        private Int32 focusOutlineWidth = 2;
        /// <summary>
        /// LineStyle is a type nested in AlfaGuiScheme, which is why the name is qualified. The
        /// outline starts out Dotted.
        /// </summary>
        private AlfaGuiScheme.LineStyle focusOutlineStyle = AlfaGuiScheme.LineStyle.Dotted;
        /// <summary>
        /// Same hex as focusOutlineColor, but System.Drawing.Color is a struct. Each field
        /// therefore holds its own value, and changing one leaves the other as it was.
        /// </summary>
        private System.Drawing.Color focusBackgroundColor = System.Drawing.ColorTranslator.FromHtml("#006F97");
        private System.Drawing.Color focusForegroundColor = System.Drawing.ColorTranslator.FromHtml("#FFFFFF");

        // style in compatibility mode(if altered by user explicitly)
        private AlfaGuiScheme.EditorRenderingOptioins editorStyle = new EditorRenderingOptioins(false);
        //new GUI, app frame part
        private System.Drawing.Color appHeaderBackColor = System.Drawing.ColorTranslator.FromHtml("#FFFFFF");
        /// <summary>
        /// "#333333" becomes red, green and blue 51 each. That is the same value as appFont's text
        /// color, but the two are stored independently.
        /// </summary>
        private System.Drawing.Color appHeaderForeColor = System.Drawing.ColorTranslator.FromHtml("#333333");
        /// <summary>
        /// "#E8F5FB" gives 232, 245, 251. Together with the next field it forms the back/fore pair
        /// for a header button while its drop-down is shown.
        /// </summary>
        private System.Drawing.Color appHeaderBtnBackColorDropDownShown = System.Drawing.ColorTranslator.FromHtml("#E8F5FB");
        private System.Drawing.Color appHeaderBtnForeColorDropDownShown = System.Drawing.ColorTranslator.FromHtml("#333333");
        /// <summary>
        /// This field and the image fields after it, up to appHeaderMnuImgEditSplashScreen, hold
        /// names as strings, not loaded images. The @ prefix changes nothing, because none of these
        /// strings contains a backslash or a quote.
        /// </summary>
        private String appHeaderBtnImgHome = @"MtbbHome";
        private String appHeaderBtnImgBookmark = @"MtbbBookmarks";
        private String appHeaderBtnImgBookmarkCurrentView = @"MtbbBookmarksCurrentView";
        private String appHeaderBtnImgDesigners = @"MtbbExpandDesigners";
        private String appHeaderBtnImgMetamodel = @"MtbbDesignInfo";
        private String appHeaderBtnImgUser = @"MtbbUser";
        private String appHeaderBtnImgHelp = @"MtbbHelp";
        private String appHeaderDDSignImg = @"MtbbDDArrow";
        /// <summary>
        /// Stored exactly as written, including case and underscores. Any code comparing these
        /// names must match that spelling.
        /// </summary>
        private String appHeaderSubmenuRightArrowImg = @"MaintoolbarRightArrow_grey";
        private String appHeaderMnuImgBmkTreeRoot = @"Maintoolbar_NavToBkm_grey";
        private String appHeaderMnuImgShowBookmark = @"Maintoolbar_BkmDesktop_grey";
        private String appHeaderMnuImgCreateBookmark = @"MtbbBookmarks_Create";
        private String appHeaderMnuImgSendExprView = @"MtbbBookmarks_Send";
        private String appHeaderMnuImgEditSplashScreen = @"Maintoolbar_EditSplashScreen_grey";


        //Input Controls and Placeholder text
        private System.Drawing.Color placeholderTextColor = System.Drawing.ColorTranslator.FromHtml("#777777");
        private System.Drawing.Color textInputControlsForeColor = System.Drawing.ColorTranslator.FromHtml("#333333");

        // new GUI, torlafen desktop navigation menu
        private System.Drawing.Color naviMenuBackColor = System.Drawing.ColorTranslator.FromHtml("#666666");
        /// <summary>
        /// "#999999" gives 153 for each channel. That is lighter than naviMenuBackColor's
        /// "#666666", which gives 102 each, so the open top item stands apart from the menu bar.
        /// </summary>
        private System.Drawing.Color naviMenuTopItemBackColorDropDownShown = System.Drawing.ColorTranslator.FromHtml("#999999");
        private System.Drawing.Color naviMenuForeColor = System.Drawing.ColorTranslator.FromHtml("#FFFFFF");
        /// <summary>
        /// "#DDDDDD" gives 221 per channel, a slightly darker text color than the white of
        /// naviMenuForeColor.
        /// </summary>
        private System.Drawing.Color naviMenuForeColorMouseHover = System.Drawing.ColorTranslator.FromHtml("#DDDDDD");
        private System.Drawing.Color naviMenuTopItemForeColorDropDownShown = System.Drawing.ColorTranslator.FromHtml("#FFFFFF");

        // new GUI, torlafen menu drop-downs
        private System.Drawing.Color naviMenuBoundaryLineColor = System.Drawing.ColorTranslator.FromHtml("#D0D0D2");
        /// <summary>
        /// Plain integer paired with the boundary line color above. No minimum is enforced, so 0
        /// can be stored.
        /// </summary>
        private Int32 naviMenuBoundaryLineWidth = 1;
        private System.Drawing.Color submenuItemBackColor = System.Drawing.ColorTranslator.FromHtml("#FFFFFF");
        private System.Drawing.Color submenuItemForeColor = System.Drawing.ColorTranslator.FromHtml("#000000");
        /// <summary>
        /// "#CDE7F6" gives 205, 231, 246. It is the same default as
        /// appHeaderSubmenuItemMouseOverBackColor, but the two fields are set and copied
        /// separately.
        /// </summary>
        private System.Drawing.Color submenuItemMouseOverBackColor = System.Drawing.ColorTranslator.FromHtml("#CDE7F6");
        private System.Drawing.Color submenuItemMouseOverForeColor = System.Drawing.ColorTranslator.FromHtml("#000000");
        /// <summary>
        /// "#006F97" gives red 0, green 111, blue 151. The same hex is the default for several
        /// focus, dialog and button colors in this class.
        /// </summary>
        private System.Drawing.Color submenuItemKeySelectBackColor = System.Drawing.ColorTranslator.FromHtml("#006F97");
        private System.Drawing.Color submenuItemKeySelectForeColor = System.Drawing.ColorTranslator.FromHtml("#FFFFFF");

        // new GUI, app frame drop-downs
        private System.Drawing.Color appHeaderSubmenuItemBackColor = System.Drawing.ColorTranslator.FromHtml("#FFFFFF");
        private System.Drawing.Color appHeaderSubmenuItemForeColor = System.Drawing.ColorTranslator.FromHtml("#000000");
        private System.Drawing.Color appHeaderSubmenuItemMouseOverBackColor = System.Drawing.ColorTranslator.FromHtml("#CDE7F6");
        private System.Drawing.Color appHeaderSubmenuItemMouseOverForeColor = System.Drawing.ColorTranslator.FromHtml("#000000");
        private System.Drawing.Color appHeaderSubmenuItemKeySelectBackColor = System.Drawing.ColorTranslator.FromHtml("#006F97");
        private System.Drawing.Color appHeaderSubmenuItemKeySelectForeColor = System.Drawing.ColorTranslator.FromHtml("#FFFFFF");
        /// <summary>
        /// Only the app header drop-downs have a Selected back/fore pair. The navigation drop-down
        /// set above covers normal, mouse-over and key-select states only.
        /// </summary>
        private System.Drawing.Color appHeaderSubmenuItemSelectedBackColor = System.Drawing.ColorTranslator.FromHtml("#E4E4E4");
        private System.Drawing.Color appHeaderSubmenuItemSelectedForeColor = System.Drawing.ColorTranslator.FromHtml("#000000");

        // new GUI, message windows
        private System.Drawing.Color warningForeColor = System.Drawing.ColorTranslator.FromHtml("#FFFFFF");
        /// <summary>
        /// Each of the four message kinds (warning, error, info, question) has a fore/back pair.
        /// Every fore color defaults to "#FFFFFF", white, so only the back colors tell the kinds
        /// apart by default.
        /// </summary>
        private System.Drawing.Color warningBackColor = System.Drawing.ColorTranslator.FromHtml("#FFD600");
        private System.Drawing.Color errorForeColor = System.Drawing.ColorTranslator.FromHtml("#FFFFFF");
        /// <summary>
        /// "#DA4F49" gives 218, 79, 73.
        /// </summary>
        private System.Drawing.Color errorBackColor = System.Drawing.ColorTranslator.FromHtml("#DA4F49");
        private System.Drawing.Color infoForeColor = System.Drawing.ColorTranslator.FromHtml("#FFFFFF");
        private System.Drawing.Color infoBackColor = System.Drawing.ColorTranslator.FromHtml("#A2DF2A");
        private System.Drawing.Color questionForeColor = System.Drawing.ColorTranslator.FromHtml("#FFFFFF");
        private System.Drawing.Color questionBackColor = System.Drawing.ColorTranslator.FromHtml("#006F97");

        // new GUI, modal dialogs
        private System.Drawing.Color windowHeaderForeColor = System.Drawing.ColorTranslator.FromHtml("#FFFFFF");
        /// <summary>
        /// Shares "#006F97" with questionBackColor and the focus colors. Each is still a separate
        /// Color value.
        /// </summary>
        private System.Drawing.Color windowHeaderBackColor = System.Drawing.ColorTranslator.FromHtml("#006F97");
        private System.Drawing.Color loginFormForeColor = System.Drawing.ColorTranslator.FromHtml("#006F97");
        /// <summary>
        /// loginFormForeColor1 defaults to "#333333", while loginFormForeColor and
        /// loginFormForeColor2 both default to "#006F97".
        /// </summary>
        private System.Drawing.Color loginFormForeColor1 = System.Drawing.ColorTranslator.FromHtml("#333333");
        private System.Drawing.Color loginFormForeColor2 = System.Drawing.ColorTranslator.FromHtml("#006F97");
        private System.Drawing.Color loginFormBtnTextColor = System.Drawing.ColorTranslator.FromHtml("#FFFFFF");
        private System.Drawing.Color loginFormBtnBackColor = System.Drawing.ColorTranslator.FromHtml("#006F97");
        /// <summary>
        /// "#04B2E0" gives 4, 178, 224. It is the hover counterpart of loginFormBtnBackColor.
        /// </summary>
        private System.Drawing.Color loginFormBtnBackColorHover = System.Drawing.ColorTranslator.FromHtml("#04B2E0");
        private System.Drawing.Color loginFormFieldBorderColor = System.Drawing.ColorTranslator.FromHtml("#666666");
        /// <summary>
        /// Lowercase hex is accepted the same way by FromHtml, so "#0899cc" gives 8, 153, 204.
        /// linkForeColor below has the same default.
        /// </summary>
        private System.Drawing.Color loginFormFieldBorderColorFocus = System.Drawing.ColorTranslator.FromHtml("#0899cc");

        //Links
        private System.Drawing.Color linkForeColor = System.Drawing.ColorTranslator.FromHtml("#0899cc");

        //Scrollbar
        private System.Drawing.Color scrollbarThumbColor = System.Drawing.ColorTranslator.FromHtml("#158EB7");

        //----------------------------------------
        private TextAttributes appFontSel = new TextAttributes("Arial", 8f, System.Drawing.FontStyle.Bold);
        /// <summary>
        /// Named colors such as WhiteSmoke and DarkGray come straight from System.Drawing.Color
        /// properties instead of being parsed from a hex string.
        /// </summary>
        private System.Drawing.Color previewBackColor = System.Drawing.Color.WhiteSmoke;
        private System.Drawing.Color splitterColor = System.Drawing.Color.DarkGray;
        private System.Drawing.Color editorBackColor = System.Drawing.ColorTranslator.FromHtml("#D4DCDD");
        private System.Drawing.Color captionBarBackColor = System.Drawing.Color.White;
        private System.Drawing.Color captionBarGridColor = System.Drawing.ColorTranslator.FromHtml("#415F72");
        /// <summary>
        /// Private Int32 defaulting to 32. Because the class is partial, code in any other part of
        /// AlfaGuiScheme can also read and write this and every other private field here.
        /// </summary>
        private Int32 captionBarHeight = 32;
        private System.Drawing.Color captionBarForeColor = System.Drawing.ColorTranslator.FromHtml("#708897");
        private System.Drawing.Color captionBarErrorForeColor = System.Drawing.ColorTranslator.FromHtml("#B70004");
        /// <summary>
        /// The error and warning caption colors both default to "#B70004", which gives 183, 0, 4.
        /// </summary>
        private System.Drawing.Color captionBarWarningForeColor = System.Drawing.ColorTranslator.FromHtml("#B70004");
        /// <summary>
        /// Only family, size and style are passed, with no color argument. Whatever color the
        /// three-argument TextAttributes constructor sets applies here, as it does for appFontSel.
        /// </summary>
        private TextAttributes captionBarFont = new TextAttributes("Arial", 8f, System.Drawing.FontStyle.Bold);
        /// <summary>
        /// Same default as objViewPanelWidth, 200. The two are independent fields.
        /// </summary>
        private Int32 explorerPanelWidth = 200;
        private TextAttributes explorerFont = new TextAttributes("Arial", 8f, System.Drawing.FontStyle.Regular);
        private System.Drawing.Color explorerBackColor = System.Drawing.ColorTranslator.FromHtml("#F9F9F9");
        private System.Drawing.Color explorerBackSelColor = System.Drawing.ColorTranslator.FromHtml("#7F99A2");
        private System.Drawing.Color explorerForeColor = System.Drawing.ColorTranslator.FromHtml("#333333");
        private System.Drawing.Color explorerForeSelColor = System.Drawing.ColorTranslator.FromHtml("#FFFFFF");
        private System.Drawing.Color solutionPanelBackColor1 = System.Drawing.ColorTranslator.FromHtml("#E6E8EB");
        /// <summary>
        /// solutionPanelBackColor1 and 2 both default to "#E6E8EB", which gives 230, 232, 235. Only
        /// colors 3 and 4 differ.
        /// </summary>
        private System.Drawing.Color solutionPanelBackColor2 = System.Drawing.ColorTranslator.FromHtml("#E6E8EB");
        private System.Drawing.Color solutionPanelBackColor3 = System.Drawing.ColorTranslator.FromHtml("#CAD1D6");
        private System.Drawing.Color solutionPanelBackColor4 = System.Drawing.ColorTranslator.FromHtml("#C5CDD2");
        /// <summary>
        /// A single btnBackColor, "#DEDEDE" (222 each), sits beside the numbered btnBackColor1–3
        /// variants. It is a separate value, not one of that series.
        /// </summary>
        private System.Drawing.Color btnBackColor = System.Drawing.ColorTranslator.FromHtml("#DEDEDE");
        private System.Drawing.Color btnBackColor1 = System.Drawing.ColorTranslator.FromHtml("#F5F6F4");
        private System.Drawing.Color btnBackColor2 = System.Drawing.ColorTranslator.FromHtml("#DADEE1");
        private System.Drawing.Color btnBackColor3 = System.Drawing.ColorTranslator.FromHtml("#E6E9E6");
        /// <summary>
        /// btnBackSelColor1–3 all default to white "#FFFFFF", whereas btnBackColor1–3 each have a
        /// different default.
        /// </summary>
        private System.Drawing.Color btnBackSelColor1 = System.Drawing.ColorTranslator.FromHtml("#FFFFFF");
        private System.Drawing.Color btnBackSelColor2 = System.Drawing.ColorTranslator.FromHtml("#FFFFFF");
        private System.Drawing.Color btnBackSelColor3 = System.Drawing.ColorTranslator.FromHtml("#FFFFFF");
        private System.Drawing.Color btnForeColor = System.Drawing.ColorTranslator.FromHtml("#304554");
        /// <summary>
        /// btnForeColor and btnForeSelColor both default to "#304554" (48, 69, 84), as does
        /// functionForeColor further down.
        /// </summary>
        private System.Drawing.Color btnForeSelColor = System.Drawing.ColorTranslator.FromHtml("#304554");
        private System.Drawing.Color btnForeOverColor = System.Drawing.ColorTranslator.FromHtml("#708890");
        private System.Drawing.Color btnForeDisColor = System.Drawing.ColorTranslator.FromHtml("#A7BDCD");
        private System.Drawing.Color btnBorderColor = System.Drawing.ColorTranslator.FromHtml("#547287");
        /// <summary>
        /// btnBorderColor and btnBorderSelColor share "#547287". btnForeDisColor, btnBorderDisColor
        /// and functionForeSelColor share "#A7BDCD".
        /// </summary>
        private System.Drawing.Color btnBorderSelColor = System.Drawing.ColorTranslator.FromHtml("#547287");
        private System.Drawing.Color btnBorderOverColor = System.Drawing.ColorTranslator.FromHtml("#B8C5C7");
        private System.Drawing.Color btnBorderDisColor = System.Drawing.ColorTranslator.FromHtml("#A7BDCD");
        private System.Drawing.Color btnDropDownBackColor = System.Drawing.ColorTranslator.FromHtml("#ECECEE");
        private System.Drawing.Color btnDropDownBackSelColor = System.Drawing.ColorTranslator.FromHtml("#FFFFFF");
        /// <summary>
        /// LightGray is also the default for popupSelectorShadowColor.
        /// </summary>
        private System.Drawing.Color btnDropDownShadowColor = System.Drawing.Color.LightGray;
        private System.Drawing.Color btnDropDownForeColor = System.Drawing.ColorTranslator.FromHtml("#415F72");
        private System.Drawing.Color btnDropDownForeOverColor = System.Drawing.ColorTranslator.FromHtml("#B50102");
        private System.Drawing.Color btnDropDownBorderColor = System.Drawing.Color.Gray;
        private System.Drawing.Color functionForeColor = System.Drawing.ColorTranslator.FromHtml("#304554");
        private System.Drawing.Color functionForeSelColor = System.Drawing.ColorTranslator.FromHtml("#A7BDCD");
        private System.Drawing.Color functionForeOverColor = System.Drawing.ColorTranslator.FromHtml("#B70004");
        /// <summary>
        /// Color.FromArgb with three arguments takes red, green and blue and sets alpha to 255. So
        /// this hover color (225, 247, 248) is fully opaque, as are the other three-argument
        /// FromArgb colors here.
        /// </summary>
        private System.Drawing.Color dsRowHoverBackColor = System.Drawing.Color.FromArgb(225, 247, 248);
        private System.Drawing.Color dsRowHoverForeColor = System.Drawing.Color.Black;
        private System.Drawing.Color dsRowFocusBackColor = System.Drawing.Color.FromArgb(238, 236, 236);
        private System.Drawing.Color dsRowFocusForeColor = System.Drawing.Color.Black;
        /// <summary>
        /// (255, 184, 0) is the same RGB as "#FFB800", the default of explorerTreeNodeSelBackColor,
        /// even though one is written as numbers and the other as hex.
        /// </summary>
        private System.Drawing.Color dsRowSelBackColor = System.Drawing.Color.FromArgb(255, 184, 0);
        private System.Drawing.Color dsRowSelForeColor = System.Drawing.Color.Black;
        /// <summary>
        /// (255, 214, 0) equals "#FFD600", which is also the default of warningBackColor and
        /// explorerTreeNodeSelHoverBackColor. The selected-hover and selected-focus back colors
        /// share it.
        /// </summary>
        private System.Drawing.Color dsRowSelHoverBackColor = System.Drawing.Color.FromArgb(255, 214, 0);
        private System.Drawing.Color dsRowSelHoverForeColor = System.Drawing.Color.Black;
        private System.Drawing.Color dsRowSelFocusBackColor = System.Drawing.Color.FromArgb(255, 214, 0);
        private System.Drawing.Color dsRowSelFocusForeColor = System.Drawing.Color.Black;
        /// <summary>
        /// The three row/cell pairs from here use named colors (DarkOrange, LightBlue,
        /// LightSalmon), each with Black as the fore color.
        /// </summary>
        private System.Drawing.Color dsWAIRowSelBackColor = System.Drawing.Color.DarkOrange;
        private System.Drawing.Color dsWAIRowSelForeColor = System.Drawing.Color.Black;
        private System.Drawing.Color dsWAIRowActBackColor = System.Drawing.Color.LightBlue;
        private System.Drawing.Color dsWAIRowActForeColor = System.Drawing.Color.Black;
        private System.Drawing.Color dsWAICellActBackColor = System.Drawing.Color.LightSalmon;
        private System.Drawing.Color dsWAICellActForeColor = System.Drawing.Color.Black;
        /// <summary>
        /// (147, 165, 169) is also the default of viewBorderColor.
        /// </summary>
        private System.Drawing.Color dsBorderColor = System.Drawing.Color.FromArgb(147, 165, 169);
        /// <summary>
        /// At 11f this font is larger than the 8f used by most other fonts in this class.
        /// </summary>
        private TextAttributes dsFont = new TextAttributes("Arial", 11f, System.Drawing.FontStyle.Regular);
        /// <summary>
        /// DataSetGridStyle.Full is the starting grid style.
        /// </summary>
        private DataSetGridStyle dsGridStyle = DataSetGridStyle.Full;
        private System.Drawing.Color dsHeaderGridColor = System.Drawing.ColorTranslator.FromHtml("#D0D0D2");
        /// <summary>
        /// dsHeaderGridColor, dsGridColor and naviMenuBoundaryLineColor all default to "#D0D0D2".
        /// </summary>
        private System.Drawing.Color dsGridColor = System.Drawing.ColorTranslator.FromHtml("#D0D0D2");
        private System.Drawing.Color dsBackColor1 = System.Drawing.Color.White;
        /// <summary>
        /// Pairs 1 and 2 start out identical: white back and "#E7ECEE" (231, 236, 238) alternate.
        /// They are separate fields, so they can be set to differ.
        /// </summary>
        private System.Drawing.Color dsBackAlterColor1 = System.Drawing.ColorTranslator.FromHtml("#E7ECEE");
        private System.Drawing.Color dsBackColor2 = System.Drawing.Color.White;
        private System.Drawing.Color dsBackAlterColor2 = System.Drawing.ColorTranslator.FromHtml("#E7ECEE");
        private System.Drawing.Color dsBackSelColor = System.Drawing.ColorTranslator.FromHtml("#708897");
        private System.Drawing.Color dsForeColor = System.Drawing.ColorTranslator.FromHtml("#333333");
        private System.Drawing.Color dsForeSelColor = System.Drawing.Color.White;
        private System.Drawing.Color dsForeOverColor = System.Drawing.ColorTranslator.FromHtml("#B70004");
        /// <summary>
        /// "#f5f5f5" in lowercase gives 245 for each channel.
        /// </summary>
        private System.Drawing.Color dsHeaderBackColor1 = System.Drawing.ColorTranslator.FromHtml("#f5f5f5");
        private System.Drawing.Color dsHeaderForeColor1 = System.Drawing.ColorTranslator.FromHtml("#333333");
        /// <summary>
        /// "#D4DCDD" is also the default of editorBackColor, profileCaptionBackColor and
        /// wizardBackColor.
        /// </summary>
        private System.Drawing.Color dsHeaderBackColor2 = System.Drawing.ColorTranslator.FromHtml("#D4DCDD");
        private System.Drawing.Color dsHeaderForeColor2 = System.Drawing.ColorTranslator.FromHtml("#333333");
        private System.Drawing.Color dsToolBarBackColor = System.Drawing.ColorTranslator.FromHtml("#ECECEE");
        private System.Drawing.Color dsToolBarForeColor = System.Drawing.ColorTranslator.FromHtml("#415F72");
        private System.Drawing.Color dsToolBarBackColor1 = System.Drawing.ColorTranslator.FromHtml("#E6E8EB");
        private System.Drawing.Color dsToolBarBackColor2 = System.Drawing.ColorTranslator.FromHtml("#C5CDD2");
        /// <summary>
        /// Opaque (109, 127, 139) by the three-argument FromArgb rule.
        /// </summary>
        private System.Drawing.Color dsTreeColor = System.Drawing.Color.FromArgb(109, 127, 139);
        private System.Drawing.Color viewBackColor = System.Drawing.ColorTranslator.FromHtml("#F9F9F9");
        private TextAttributes viewFont = new TextAttributes("Arial", 8f, System.Drawing.FontStyle.Regular);
        private System.Drawing.Color viewTabBackColor = System.Drawing.ColorTranslator.FromHtml("#D4DCDE");
        private System.Drawing.Color viewTabShadowColor = System.Drawing.ColorTranslator.FromHtml("#8D9192");
        private System.Drawing.Color viewPageBackColor = System.Drawing.ColorTranslator.FromHtml("#E7EBEF");
        private System.Drawing.Color viewPageForeColor = System.Drawing.ColorTranslator.FromHtml("#333230");
        private System.Drawing.Color viewPageBackInactColor = System.Drawing.ColorTranslator.FromHtml("#B7C5C6");
        private System.Drawing.Color viewPageForeInactColor = System.Drawing.ColorTranslator.FromHtml("#333230");
        /// <summary>
        /// Opaque (251, 193, 117).
        /// </summary>
        private System.Drawing.Color viewMandatoryFieldBackColor = System.Drawing.Color.FromArgb(251, 193, 117);
        private System.Drawing.Color viewToolTipColor = System.Drawing.ColorTranslator.FromHtml("#B1C333");
        private System.Drawing.Color viewBorderColor = System.Drawing.Color.FromArgb(147, 165, 169);
        private System.Drawing.Color viewPanelColor = System.Drawing.Color.FromArgb(249, 249, 249);
        /// <summary>
        /// Plain integer with no range check. The underline color below, "#158eb7", matches
        /// scrollbarThumbColor's "#158EB7" regardless of case.
        /// </summary>
        private Int32 activeViewTabUnderlineHeight = 3;
        private System.Drawing.Color activeViewTabUnderlineColor = System.Drawing.ColorTranslator.FromHtml("#158eb7");
        private System.Drawing.Color activeViewTabForeColor = System.Drawing.ColorTranslator.FromHtml("#909090");
        /// <summary>
        /// activeViewTabForeColor and viewTabForeColor both default to "#909090" (144 each), so by
        /// default active and inactive tab text colors are the same.
        /// </summary>
        private System.Drawing.Color viewTabForeColor = System.Drawing.ColorTranslator.FromHtml("#909090");
        private System.Drawing.Color explorerTreeNodeSelBackColor = System.Drawing.ColorTranslator.FromHtml("#FFB800");
        private System.Drawing.Color explorerTreeNodeSelHoverBackColor = System.Drawing.ColorTranslator.FromHtml("#FFD600");
        private System.Drawing.Color explorerTreeNodeSelForeColor = System.Drawing.ColorTranslator.FromHtml("#158EB7");
        private System.Drawing.Color wizardBackColor = System.Drawing.ColorTranslator.FromHtml("#D4DCDD");
        private System.Drawing.Color wizardCommentsPanelBackColor = System.Drawing.ColorTranslator.FromHtml("#E7ECEE");
        private System.Drawing.Color wizardCommentsBackColor = System.Drawing.ColorTranslator.FromHtml("#FFFFFF");
        /// <summary>
        /// Plain integer with no range check, like the other sizes.
        /// </summary>
        private Int32 wizardCommentsPanelHeight = 80;
        private System.Drawing.Color wizardWorkPanelBackColor = System.Drawing.ColorTranslator.FromHtml("#E7ECEE");
        /// <summary>
        /// The four-argument TextAttributes takes family, size, style and color. The step font's
        /// color "#B70004" matches captionBarErrorForeColor.
        /// </summary>
        private TextAttributes wizardStepFont = new TextAttributes("Arial", 10f, System.Drawing.FontStyle.Regular, System.Drawing.ColorTranslator.FromHtml("#B70004"));
        private TextAttributes wizardCommentsFont = new TextAttributes("Arial", 9f, System.Drawing.FontStyle.Regular, System.Drawing.ColorTranslator.FromHtml("#333333"));
        private TextAttributes wizardHelpFont = new TextAttributes("Arial", 8f, System.Drawing.FontStyle.Regular, System.Drawing.ColorTranslator.FromHtml("#708897"));
        /// <summary>
        /// Only family and size are passed, so style and color come from the two-argument
        /// TextAttributes constructor.
        /// </summary>
        private TextAttributes popupSelectorFont = new TextAttributes("Arial", 10f);
        private System.Drawing.Color popupSelectorBackColor = System.Drawing.Color.WhiteSmoke;
        private System.Drawing.Color popupSelectorShadowColor = System.Drawing.Color.LightGray;
        private System.Drawing.Color popupSelectorForeColor = System.Drawing.ColorTranslator.FromHtml("#333333");
        private System.Drawing.Color popupSelectorForeAnchorColor = System.Drawing.ColorTranslator.FromHtml("#415F72");
        private System.Drawing.Color popupSelectorForeOverColor = System.Drawing.ColorTranslator.FromHtml("#B70004");
        private System.Drawing.Color popupSelectorBorderColor = System.Drawing.Color.Gray;
        private System.Drawing.Color popupPreviewBackColor = System.Drawing.Color.Wheat;
        private Int32 objViewVersion = 101; // shouldn't be changed, version of objectView!!
        private Int32 objViewPanelWidth = 200;
        private TextAttributes objViewFont = new TextAttributes("Arial", 8f, System.Drawing.FontStyle.Regular);
        private System.Drawing.Color objViewBackColor = System.Drawing.ColorTranslator.FromHtml("#F9F9F9");
        private System.Drawing.Color objViewBackSelColor = System.Drawing.ColorTranslator.FromHtml("#7F99A2");
        private System.Drawing.Color objViewForeColor = System.Drawing.ColorTranslator.FromHtml("#333333");
        private System.Drawing.Color objViewForeOverColor = System.Drawing.ColorTranslator.FromHtml("#B70004");
        private System.Drawing.Color objViewForeSelColor = System.Drawing.ColorTranslator.FromHtml("#FFFFFF");
        /// <summary>
        /// The six svg fonts from here to svgCaptionFont have identical arguments. Each field still
        /// gets its own value from its own new expression, so changing one font leaves the others
        /// unchanged.
        /// </summary>
        private TextAttributes svgLabelFont = new TextAttributes("Arial", 8f, System.Drawing.FontStyle.Regular, System.Drawing.ColorTranslator.FromHtml("#333333"));//06.2011
        private TextAttributes svgHeaderFont = new TextAttributes("Arial", 8f, System.Drawing.FontStyle.Regular, System.Drawing.ColorTranslator.FromHtml("#333333"));//06.2011
        private TextAttributes svgFooterFont = new TextAttributes("Arial", 8f, System.Drawing.FontStyle.Regular, System.Drawing.ColorTranslator.FromHtml("#333333"));//06.2011
        private TextAttributes svgLegendFont = new TextAttributes("Arial", 8f, System.Drawing.FontStyle.Regular, System.Drawing.ColorTranslator.FromHtml("#333333"));//06.2011
        private TextAttributes svgValueFont = new TextAttributes("Arial", 8f, System.Drawing.FontStyle.Regular, System.Drawing.ColorTranslator.FromHtml("#333333"));//06.2011
        private TextAttributes svgCaptionFont = new TextAttributes("Arial", 8f, System.Drawing.FontStyle.Regular, System.Drawing.ColorTranslator.FromHtml("#333333"));//06.2011
        private TextAttributes profileFont = new TextAttributes("Arial", 8f, System.Drawing.FontStyle.Regular, System.Drawing.ColorTranslator.FromHtml("#333333"));//07.2011
        private TextAttributes profileTopicFont = new TextAttributes("Arial", 8f, System.Drawing.FontStyle.Bold, System.Drawing.ColorTranslator.FromHtml("#333333"));//07.2011
        /// <summary>
        /// profileTopicFont, profileCaptionFont, profileAttrFont and profileDSCaptionFont are Bold;
        /// the remaining profile fonts are Regular.
        /// </summary>
        private TextAttributes profileCaptionFont = new TextAttributes("Arial", 8f, System.Drawing.FontStyle.Bold, System.Drawing.ColorTranslator.FromHtml("#333333"));//07.2011
        private TextAttributes profileAttrFont = new TextAttributes("Arial", 8f, System.Drawing.FontStyle.Bold, System.Drawing.ColorTranslator.FromHtml("#333333"));//07.2011
        private TextAttributes profileValueFont = new TextAttributes("Arial", 8f, System.Drawing.FontStyle.Regular, System.Drawing.ColorTranslator.FromHtml("#333333"));//07.2011
        /// <summary>
        /// "#52514E" gives 82, 81, 78, the only profile font color that is not "#333333".
        /// </summary>
        private TextAttributes profileCommentsFont = new TextAttributes("Arial", 8f, System.Drawing.FontStyle.Regular, System.Drawing.ColorTranslator.FromHtml("#52514E"));//07.2011
        private TextAttributes profileDSFont = new TextAttributes("Arial", 8f, System.Drawing.FontStyle.Regular, System.Drawing.ColorTranslator.FromHtml("#333333"));//07.2011
        private TextAttributes profileDSCaptionFont = new TextAttributes("Arial", 8f, System.Drawing.FontStyle.Bold, System.Drawing.ColorTranslator.FromHtml("#333333"));//07.2011
        private System.Drawing.Color profileBackColor = System.Drawing.ColorTranslator.FromHtml("#F9F9F9");
        private System.Drawing.Color profileForeColor = System.Drawing.ColorTranslator.FromHtml("#333333");
        private System.Drawing.Color profileCaptionBackColor = System.Drawing.ColorTranslator.FromHtml("#D4DCDD");
        /// <summary>
        /// Named Color.Blue, unlike the hex-based profile colors around it.
        /// </summary>
        private System.Drawing.Color profileAnchorForeColor = System.Drawing.Color.Blue;//04.2011
        private System.Drawing.Color profileForeOverColor = System.Drawing.ColorTranslator.FromHtml("#B70004");
        private System.Drawing.Color profileCommentsBackColor = System.Drawing.ColorTranslator.FromHtml("#E7ECEF");
        private System.Drawing.Color profileDSBackColor = System.Drawing.Color.White;
        private System.Drawing.Color profileDSCaptionBackColor = System.Drawing.ColorTranslator.FromHtml("#E7ECEE");
        private System.Drawing.Color profileGridColor = System.Drawing.ColorTranslator.FromHtml("#CDCDCD");
        /// <summary>
        /// Plain integer with no range check.
        /// </summary>
        private Int32 profileEntrySpliiterHeight = 5;

        // ChatBot and AutomatedHelp Window
        private AlfaGuiScheme.AutomatedHelpWindowSkin assistantSkin = new AutomatedHelpWindowSkin(AutomatedWinSkinType.AutomatedHelpAssistant);
        /// <summary>
        /// Together with assistantSkin there are twelve AutomatedHelpWindowSkin fields. Each is
        /// built with its own AutomatedWinSkinType value, and no two share one.
        /// </summary>
        private AlfaGuiScheme.AutomatedHelpWindowSkin chatBotSkin = new AutomatedHelpWindowSkin(AutomatedWinSkinType.ChatBot);
        private AlfaGuiScheme.AutomatedHelpWindowSkin helpBotSkin = new AutomatedHelpWindowSkin(AutomatedWinSkinType.HelpBot);
        private AlfaGuiScheme.AutomatedHelpWindowSkin feedbackBotSkin = new AutomatedHelpWindowSkin(AutomatedWinSkinType.FeedbackBot);
        private AlfaGuiScheme.AutomatedHelpWindowSkin broadcastMessageSkin = new AutomatedHelpWindowSkin(AutomatedWinSkinType.BroadcastMessage);
        private AlfaGuiScheme.AutomatedHelpWindowSkin myLastEventFeedbackBotSkin = new AutomatedHelpWindowSkin(AutomatedWinSkinType.MyLastEventFeedbackBot);
        private AlfaGuiScheme.AutomatedHelpWindowSkin qualityWidgetSkin = new AutomatedHelpWindowSkin(AutomatedWinSkinType.QualityWidget);
        private AlfaGuiScheme.AutomatedHelpWindowSkin guidedNavigationSkin = new AutomatedHelpWindowSkin(AutomatedWinSkinType.GuidedNavigation);
        private AlfaGuiScheme.AutomatedHelpWindowSkin communityFeedbackSkin = new AutomatedHelpWindowSkin(AutomatedWinSkinType.CommunityFeedback);
        private AlfaGuiScheme.AutomatedHelpWindowSkin eventFeedbackSkin = new AutomatedHelpWindowSkin(AutomatedWinSkinType.EventFeedback);
        private AlfaGuiScheme.AutomatedHelpWindowSkin teamsCollaborationPanelSkin = new AutomatedHelpWindowSkin(AutomatedWinSkinType.TeamsCollaborationPanel);
        private AlfaGuiScheme.AutomatedHelpWindowSkin checkFeedbackObjectSkin = new AutomatedHelpWindowSkin(AutomatedWinSkinType.CheckFeedbackObject);
        /// <summary>
        /// This one uses a different type, LightWeightTextWindowSkin. Its role comes from the
        /// nested enum WinRole.
        /// </summary>
        private AlfaGuiScheme.LightWeightTextWindowSkin controlHintLWSkin = new AlfaGuiScheme.LightWeightTextWindowSkin(AlfaGuiScheme.LightWeightTextWindowSkin.WinRole.ControlHint);

        // ChatBot and AutomatedHelp Window positioning settings
        private AlfaGuiScheme.AutomatedHelpWindowPos automatedHelpWinPosDefault = new AutomatedHelpWindowPos(AutomatedHelpOwner.Default);
        /// <summary>
        /// With the Default entry above there are twenty position objects. Each is constructed with
        /// a distinct AutomatedHelpOwner value.
        /// </summary>
        private AlfaGuiScheme.AutomatedHelpWindowPos automatedHelpWinPosUserProfile = new AutomatedHelpWindowPos(AutomatedHelpOwner.UserProfile);
        private AlfaGuiScheme.AutomatedHelpWindowPos automatedHelpWinPosGuidePage = new AutomatedHelpWindowPos(AutomatedHelpOwner.GuidePage);
        private AlfaGuiScheme.AutomatedHelpWindowPos automatedHelpWinPosGuideView = new AutomatedHelpWindowPos(AutomatedHelpOwner.GuideView);
        private AlfaGuiScheme.AutomatedHelpWindowPos automatedHelpWinPosGuideViewPanel = new AutomatedHelpWindowPos(AutomatedHelpOwner.GuideViewPanel);
        private AlfaGuiScheme.AutomatedHelpWindowPos automatedHelpWinPosBusinessFunction = new AutomatedHelpWindowPos(AutomatedHelpOwner.BusinessFunction);
        private AlfaGuiScheme.AutomatedHelpWindowPos automatedHelpWinPosObjectView = new AutomatedHelpWindowPos(AutomatedHelpOwner.ObjectView);
        private AlfaGuiScheme.AutomatedHelpWindowPos automatedHelpWinPosCockpit = new AutomatedHelpWindowPos(AutomatedHelpOwner.Cockpit);
        private AlfaGuiScheme.AutomatedHelpWindowPos automatedHelpWinPosEditor = new AutomatedHelpWindowPos(AutomatedHelpOwner.Editor);
        private AlfaGuiScheme.AutomatedHelpWindowPos automatedHelpWinPosWizard = new AutomatedHelpWindowPos(AutomatedHelpOwner.Wizard);
        /// <summary>
        /// Although the name ends in Wizard, this field is built with
        /// AutomatedHelpOwner.EventFeedback. The Wizard owner belongs to automatedHelpWinPosWizard.
        /// </summary>
        private AlfaGuiScheme.AutomatedHelpWindowPos eventFeedbackWinPosWizard = new AutomatedHelpWindowPos(AutomatedHelpOwner.EventFeedback);
        /// <summary>
        /// Likewise built with AutomatedHelpOwner.CheckFeedbackObject, not Wizard.
        /// </summary>
        private AlfaGuiScheme.AutomatedHelpWindowPos checkFeedbackObjectPosWizard = new AutomatedHelpWindowPos(AutomatedHelpOwner.CheckFeedbackObject);
        private AlfaGuiScheme.AutomatedHelpWindowPos automatedHelpWinPosReport = new AutomatedHelpWindowPos(AutomatedHelpOwner.Report);
        private AlfaGuiScheme.AutomatedHelpWindowPos automatedHelpWinPosGraphicView = new AutomatedHelpWindowPos(AutomatedHelpOwner.GraphicView);
        private AlfaGuiScheme.AutomatedHelpWindowPos automatedHelpWinPosChatBot = new AutomatedHelpWindowPos(AutomatedHelpOwner.ChatBot);
        private AlfaGuiScheme.AutomatedHelpWindowPos automatedHelpWinPosHelpBot = new AutomatedHelpWindowPos(AutomatedHelpOwner.HelpBot);
        private AlfaGuiScheme.AutomatedHelpWindowPos automatedHelpWinPosFeedbackBot = new AutomatedHelpWindowPos(AutomatedHelpOwner.FeedbackBot);
        private AlfaGuiScheme.AutomatedHelpWindowPos automatedHelpWinPosBrodcastMessge = new AutomatedHelpWindowPos(AutomatedHelpOwner.BroadcastMessage);
        private AlfaGuiScheme.AutomatedHelpWindowPos automatedHelpWinPosMyLastEventFeedbackBot = new AutomatedHelpWindowPos(AutomatedHelpOwner.MyLastEventFeedbackBot);
        /// <summary>
        /// Paired by owner value with guidedNavigationSkin, which uses the matching
        /// GuidedNavigation skin type.
        /// </summary>
        private AlfaGuiScheme.AutomatedHelpWindowPos automatedHelpWinPosguidedNavigation = new AutomatedHelpWindowPos(AutomatedHelpOwner.GuidedNavigation);

        // SlideInToolbar
        private System.Drawing.Color slideInBackgroundColor = System.Drawing.ColorTranslator.FromHtml("#FFFFFF");
        private System.Drawing.Color slideInBorderColor = System.Drawing.ColorTranslator.FromHtml("#777777");
        /// <summary>
        /// Plain integer with no minimum, next to the border color above.
        /// </summary>
        private Int32 slideInBorderWidth = 1;
        /// <summary>
        /// SlideInToolbarMode.SlideIn is the starting mode.
        /// </summary>
        private SlideInToolbarMode slideInMode = SlideInToolbarMode.SlideIn;

        //AboutDialog
        private System.Drawing.Color aboutDialogBackColor = System.Drawing.ColorTranslator.FromHtml("#E7ECEF");
        /// <summary>
        /// Same default as captionBarHeight, 32. The two are independent.
        /// </summary>
        private Int32 aboutDialogIconPanelHeight = 32;

        private Int32 maxGanttDatasetWidth = -1;

        /// <summary>
        /// Private file and relative-path strings, kept apart from the public CustomLogoURL and
        /// CustomLogoTooltip properties.
        /// </summary>
        private String customLogoFile = "";
        private String customLogoRelPath = "";

        /// <summary>
        /// Both bookmark-tree menu flags start as true.
        /// </summary>
        private Boolean bShowBmkTreeInMenu = true;
        private Boolean bShowCurrentViewBmkTreeInMenu = true;

        /// <summary>
        /// The expire and login logos each have three strings (file, relative path, runtime file
        /// name), all empty by default. The custom logo has only the first two.
        /// </summary>
        private String expireLogoFile = "";
        private String expireLogoRelPath = "";
        private String expireLogoRuntimeFileName = "";
        private String loginLogoFile = "";
        private String loginLogoRelPath = "";
        private String loginLogoRuntimeFileName = "";

        //UsageTermsAkbowledgement properties
        private AlfaGuiScheme.UsageTermsAknowledgement usageTermsAknowledgementOptions = new UsageTermsAknowledgement();

        //Voice recorder bar properties
        private AlfaGuiScheme.VoiceRecorderFeedbackBar voiceRecorderFeedbackBarOptions = new AlfaGuiScheme.VoiceRecorderFeedbackBar();

        /// <summary>
        /// Built with its parameterless constructor, once per instance.
        /// </summary>
        private AlfaGuiScheme.DatasetHeaderStyle datasetHeaderSkin = new AlfaGuiScheme.DatasetHeaderStyle();

        //Gantt Chart
        private AlfaGuiScheme.GanttTimeMarkerStyle ganttMonthStyle = new GanttTimeMarkerStyle(GanttTimeMarkerStyle.StyleType.Month);
        /// <summary>
        /// The three Gantt marker styles differ only in the nested StyleType passed in: Month,
        /// Quarter or Year.
        /// </summary>
        private AlfaGuiScheme.GanttTimeMarkerStyle ganttQuarterStyle = new GanttTimeMarkerStyle(GanttTimeMarkerStyle.StyleType.Quarter);
        private AlfaGuiScheme.GanttTimeMarkerStyle ganttYearStyle = new GanttTimeMarkerStyle(GanttTimeMarkerStyle.StyleType.Year);
        /// <summary>
        /// Color here is a member of GanttRowHeaderStyling, not System.Drawing.Color. The
        /// qualifying enum name keeps the two from clashing.
        /// </summary>
        public GanttRowHeaderStyling GanttRowHeaderStyle { get; set; } = GanttRowHeaderStyling.Color;
        //ThirdPartyServiceDataSecurityInfo presentation CockpitTitle, ListView
        private AlfaGuiScheme.ThirdPartyServiceDataSecurityInfoStyle thirdPartyServiceDataSecurityInfoSkin = new AlfaGuiScheme.ThirdPartyServiceDataSecurityInfoStyle();

        // cockpit contained object behaviour
        private AlfaGuiScheme.CockpitContainedObjectsBehaviour cockpitContObjsBehaviour = new AlfaGuiScheme.CockpitContainedObjectsBehaviour();

        // new GUI, attributes of buttons etc
        private AlfaControlStyle commonContainerSkin = AlfaControlStyle.CreateCommonContainerSkinStyle();
        /// <summary>
        /// Button and view styles come from static AlfaControlStyle factory methods. Each is called
        /// once for every new scheme during field initialization, as for commonContainerSkin above.
        /// </summary>
        private AlfaControlStyle primaryButtonSkin = AlfaControlStyle.CreatePrimaryButtonStyle();
        private AlfaControlStyle secondaryButtonSkin = AlfaControlStyle.CreateSecondaryButtonStyle();
        private AlfaControlStyle viewControlsSkin = AlfaControlStyle.CreateViewControlsStyle();

        // new GUI, attributes of buttons in windows caption
        private AlfaGuiScheme.WindowsCaptionStyles winCaptStyles = new WindowsCaptionStyles();
        
        // 09.2021 new GUI, attributes of chat bot options
        private AlfaGuiScheme.ChatbotOptionStyles chatBotOptStyles = new ChatbotOptionStyles();

        // 11.2021 Bottom element padding in tabs
        private AlfaGuiScheme.TabBottomPaddingStyle tabBottomPaddings = new AlfaGuiScheme.TabBottomPaddingStyle();

        // 07.2020 advanced filter switch
        private AlfaGuiScheme.GlobalSearchStyleSetting globalSearchStyle = new AlfaGuiScheme.GlobalSearchStyleSetting();

        //Presentation toolbar
        private AlfaGuiScheme.PresentationToolbarStyle presObjectToolbarStyle = new PresentationToolbarStyle(PresentationToolbarStyle.ToolbarType.Presentation);
        /// <summary>
        /// Same type as presObjectToolbarStyle; the two are told apart only by ToolbarType.Profile.
        /// </summary>
        private AlfaGuiScheme.PresentationToolbarStyle objectPrifileToolbarStyle = new PresentationToolbarStyle(PresentationToolbarStyle.ToolbarType.Profile);

        //Common for Matrix Selectors and Embedded Selectors
        public Rectangle MatrixItemInsetMargins { get; set; } = AlfaGuiScheme.DefaultMatrixItemInsetMargins;
        /// <summary>
        /// A get-only auto-property has a readonly backing field. Its reference can only be set by
        /// this initializer or by a constructor of this class, and the copy constructor body does
        /// not reassign it.
        /// </summary>
        public AlfaGuiScheme.VisualSelectionLayout MatrixVisualSelectionLayout { get; } = new VisualSelectionLayout();
        #endregion
    }
}
