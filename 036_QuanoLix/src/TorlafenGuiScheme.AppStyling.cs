/*
 * Holds one named GUI scheme's application-wide styling values, mostly as get/set wrappers over
 * fields declared elsewhere in the partial class: fonts, colors, widths, heights and image strings
 * for headers, menus, messages, the login form, buttons, explorer and profile panels. The
 * constructor sets the name and builds six GSFontStyle objects. Instances sort and print by that
 * name. GetFontFamilyStyleString joins AppFontFamily and the two fallback family strings into one
 * comma-separated family list. When runtime fonts are not allowed, it swaps any family listed by
 * GetRuntimeFonts for a fixed substitute. Properties marked JsonIgnore are skipped by
 * Newtonsoft.Json in both directions; the unmarked ones are written and read by property name.
 */
using Newtonsoft.Json;
using System.Xml.Serialization;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Diagnostics.CodeAnalysis;

namespace QuanoLix
{
	public partial class AlfaGuiScheme : AlfaObjectDef, IComparable, IIxviDexInfo, IAlfaXmlSerializable, IDisposable
	{
		#region	Construction, destruction, duplication, object conversion, overriden members invocation
		/// <summary>
		/// Only name and the six caption font-style objects are assigned here. Each GSFontStyle
		/// receives a string equal to its field name with the first letter upper-cased. Any other
		/// field keeps whatever value its declaration gives it.
		/// </summary>
		public AlfaGuiScheme(string aName)
		{
			name = aName;
			valueControlCaptionFontStyle = new GSFontStyle("ValueControlCaptionFontStyle");
			attributesGroupCaptionFontStyle = new GSFontStyle("AttributesGroupCaptionFontStyle");
			previewPropCaptionFontStyle = new GSFontStyle("PreviewPropCaptionFontStyle");
			hlpCtrlCaptionFontStyle = new GSFontStyle("HlpCtrlCaptionFontStyle");
			flPnlPresCaptionFontStyle = new GSFontStyle("FlPnlPresCaptionFontStyle");
			workspaceCaptionFontStyle = new GSFontStyle("WorkspaceCaptionFontStyle");
		}

		#endregion Construction, destruction, duplication, object conversion, overriden members invocation

		#region	Properties and indexers

		/// <summary>
		/// No format check is made, so any string, null included, is stored as given.
		/// </summary>
		public string Guid { 
			get { return guid; }
			set { guid = value; }
		}
		#endregion	Properties and indexers

		#region	Standard members, inherited
		/// <summary>IComparable member</summary>
		public int CompareTo(object anObj) 
		{
			// The cast throws InvalidCastException when anObj is not an AlfaGuiScheme. A null
			// anObj passes the cast and then throws NullReferenceException at gs.name.
			AlfaGuiScheme gs = (AlfaGuiScheme)anObj;	
			// string.CompareTo compares using the current culture, so the order of schemes follows
			// culture rules for their names. A null name on this instance throws.
			return name.CompareTo( gs.name);
		}
		/// <summary>
		/// Returns the bare name, so lists show a scheme by the same key CompareTo sorts on.
		/// </summary>
		public override string ToString()
		{
			return name;
		}

		#endregion	Standard members, inherited

		#region	IIxviDexInfo implementation
		public IxviDexInfo TechInfo { 
			get { return techInfo; }
			set { techInfo = value; }
		}
		/// <summary>
		/// Forwards to the held techInfo object; if TechInfo has not been set to a non-null value,
		/// this throws NullReferenceException.
		/// </summary>
		public void ChangeTechInfo() 
		{ 
			techInfo.ChangeTechInfo();
		}
		#endregion	IIxviDexInfo implementation

		/// <summary>
		/// Lists the families that GetFontFamilyStyleString treats as runtime fonts. A new list is
		/// built on every call, so a caller that changes the returned list does not affect later
		/// calls. It holds one entry.
		/// </summary>
		public static List<string> GetRuntimeFonts() {
			return new List<string>() { "Roboto" };
		}

		/// <summary>
		/// Builds the family list from the primary family and the two fallbacks, in that order,
		/// joined by commas with no spaces. When bAllowRuntimeFonts is false, each family that
		/// exactly matches a GetRuntimeFonts entry is replaced by a fixed substitute for its slot:
		/// Arial, Sans Serif or Tahoma. The match uses List.IndexOf and is case-sensitive. Example:
		/// families Roboto, Open Sans, Verdana give Arial,'Open Sans',Verdana with false and
		/// Roboto,'Open Sans',Verdana with true.
		/// </summary>
		public string GetFontFamilyStyleString(bool bAllowRuntimeFonts)
		{
			// Fetched once per call and reused for all three slots.
			List<string> lstRtFonts = GetRuntimeFonts();

			// An empty substitute means the configured family is kept; a non-empty one replaces it
			// inside GetFontFamilyStyleStringForRule.
			string sFFSPrim = GetFontFamilyStyleStringForRule(AppFontFamily,
				!bAllowRuntimeFonts && lstRtFonts.IndexOf(AppFontFamily) >= 0 ? "Arial" : "");
		

			// The second-slot substitute Sans Serif contains a space, so it comes back quoted as
			// 'Sans Serif'.
			string sFFSSec = GetFontFamilyStyleStringForRule(AppFallbackFontFamily1,
				!bAllowRuntimeFonts && lstRtFonts.IndexOf(AppFallbackFontFamily1) >= 0 ? "Sans Serif" : "");

			// The third slot runs the same test against AppFallbackFontFamily2, with Tahoma as the
			// substitute.
			string sFFSTer = GetFontFamilyStyleStringForRule(AppFallbackFontFamily2,
				!bAllowRuntimeFonts && lstRtFonts.IndexOf(AppFallbackFontFamily2) >= 0 ? "Tahoma" : "");

			// The result always contains the two joining commas, even for empty parts. Example:
			// primary Arial, empty first fallback and Tahoma give Arial,,Tahoma.
			return string.Join(',', sFFSPrim, sFFSSec, sFFSTer);
		}

		/// <summary>
		/// Returns the substitute when one is given, otherwise the configured name. The chosen name
		/// is wrapped in single quotes if it contains a space after its first character.
		/// </summary>
		private static string GetFontFamilyStyleStringForRule(string aString, string aFallBackNameIfRuntimeNotAllowed)
		{
			// Only the empty string counts as no substitute. A null aString with no substitute
			// makes the IndexOf call below throw NullReferenceException.
			aString = aFallBackNameIfRuntimeNotAllowed == "" ? aString : aFallBackNameIfRuntimeNotAllowed;

			string sFmlNmAttrs = "";
			// The test is greater than zero, so a space at index 0 alone does not trigger quoting.
			// Open Sans, with its space at index 4, becomes 'Open Sans', while Verdana stays bare.
			if (aString.IndexOf(" ") > 0)
			{
				sFmlNmAttrs = "'" + aString + "'";
			}
			else
			{
				sFmlNmAttrs = aString;
			}

			return sFmlNmAttrs;
		}
		#region Selections
		/// <summary>
		/// Starts false, so multiline matrix item captions stay off until the property is set.
		/// </summary>
		private bool bAllowMultilineMatrixItemCaption = false;
		public bool AllowMultilineMatrixItemCaption {
			get { return bAllowMultilineMatrixItemCaption; }
			set { bAllowMultilineMatrixItemCaption = value; }
		}

		/// <summary>
		/// Nothing is stored here. Each read creates a new MarginsDesign bound to this scheme and
		/// the key MatrixItemInsetMargins, and JsonIgnore keeps this computed object out of JSON.
		/// </summary>
		[JsonIgnore]
		public MarginsDesign MatrixItemInsetMarginsDesign { get { return new MarginsDesign(this, "MatrixItemInsetMargins"); } }


		/// <summary>
		/// No range check is made; any int, negative values included, is stored. It has no
		/// JsonIgnore, so it takes part in JSON.
		/// </summary>
		public int MaxGanttDatasetWidth
		{
			get { return maxGanttDatasetWidth; }
			set { maxGanttDatasetWidth = value; }

		}

		/// <summary>
		/// Has no initializer, so it starts as false, the bool default.
		/// </summary>
		private bool bPOToolFullButtonsOpacity;
		public bool POToolFullButtonsOpacity{
			get { return bPOToolFullButtonsOpacity; }
			set { bPOToolFullButtonsOpacity = value; }
		}

		/// <summary>
		/// Reads and writes the Name of the appFont object directly rather than a separate field,
		/// so the setter needs appFont to be non-null. JsonIgnore stops it from being written or
		/// read as its own JSON member.
		/// </summary>
		[JsonIgnore]
		public string AppFontFamily {
			get { return appFont.Name; }
			set { appFont.Name = value; }
		}

		/// <summary>
		/// Plain string with no check; GetFontFamilyStyleString places it second in the list it
		/// builds.
		/// </summary>
		public string AppFallbackFontFamily1 {
			get { return appFallbackFontFamily1; }
			set { appFallbackFontFamily1 = value; }
		}
				
		/// <summary>
		/// GetFontFamilyStyleString places this third and last in its list.
		/// </summary>
		public string AppFallbackFontFamily2 {
			get { return appFallbackFontFamily2; }
			set { appFallbackFontFamily2 = value; }
		}
		/// <summary>
		/// Like AppFontFamily, this changes appFont in place and is left out of JSON.
		/// </summary>
		[JsonIgnore]
		public Color AppFontColor {
			get { return appFont.Color; }
			set { appFont.Color = value; }
		}

		/// <summary>
		/// Read-only and not marked JsonIgnore. Each get constructs a new TextAttributes from
		/// appFont, so two reads never return the same instance. Family and color are changed
		/// through AppFontFamily and AppFontColor.
		/// </summary>
		public TextAttributes AppFont {
			get { return new TextAttributes( appFont ); }
		}

		/// <summary>
		/// From here through ScrollbarThumbColor no property carries JsonIgnore, so Newtonsoft.Json
		/// handles all of them. The focus outline color, width and style are separate values with
		/// no checks against each other; a width of zero or less is kept as given.
		/// </summary>
		public Color FocusOutlineColor{
			get { return focusOutlineColor; }
			set { focusOutlineColor = value;}
		}

		public int FocusOutlineWidth{
			get { return focusOutlineWidth; }
			set { focusOutlineWidth = value;}
		}

		public LineStyle FocusOutlineStyle{
			get { return focusOutlineStyle; }
			set { focusOutlineStyle = value;}
		}

		public Color FocusBackgroundColor{
			get { return focusBackgroundColor; }
			set { focusBackgroundColor = value;}
		}

		public Color FocusForegroundColor{
			get { return focusForegroundColor; }
			set { focusForegroundColor = value;}
		}

		public Color AppHeaderBackColor {
			get { return appHeaderBackColor; }
			set { appHeaderBackColor = value; }
		}

		public Color AppHeaderForeColor {
			get { return appHeaderForeColor; }
			set { appHeaderForeColor = value; }
		}

		public Color PlaceholderTextColor
		{
			get { return placeholderTextColor; }
			set { placeholderTextColor = value;}
		}

		public Color TextInputControlsForeColor
		{
			get { return textInputControlsForeColor; }
			set { textInputControlsForeColor = value;}
		}

		public Color AppHeaderBtnBackColorDropDownShown {
			get { return appHeaderBtnBackColorDropDownShown; }
			set { appHeaderBtnBackColorDropDownShown = value; }
		}

		public Color AppHeaderBtnForeColorDropDownShown {
			get { return appHeaderBtnForeColorDropDownShown; }
			set { appHeaderBtnForeColorDropDownShown = value; }
		}

		/// <summary>
		/// Starts true, unlike the other two bool flags in this file, which start false.
		/// </summary>
		private bool bUserMenuCaptionFromClassSetting = true;
		public bool UserMenuCaptionFromClassSetting
		{
			get { return bUserMenuCaptionFromClassSetting; }
			set { bUserMenuCaptionFromClassSetting = value; }
		}

		/// <summary>
		/// The image properties hold plain strings; nothing here checks or resolves their content.
		/// </summary>
		public string AppHeaderBtnImgHome {
			get { return appHeaderBtnImgHome; }
			set { appHeaderBtnImgHome = value; }
		}

		public string AppHeaderBtnImgBookmarkCurrentView
		{
			get { return appHeaderBtnImgBookmarkCurrentView; }
			set { appHeaderBtnImgBookmarkCurrentView = value; }
		}

		public string AppHeaderBtnImgBookmark {
			get { return appHeaderBtnImgBookmark; }
			set { appHeaderBtnImgBookmark = value; }
		}

		public string AppHeaderBtnImgDesigners {
			get { return appHeaderBtnImgDesigners; }
			set { appHeaderBtnImgDesigners = value; }
		}

		public string AppHeaderBtnImgMetamodel {
			get { return appHeaderBtnImgMetamodel; }
			set { appHeaderBtnImgMetamodel = value; }
		}

		public string AppHeaderBtnImgUser {
			get { return appHeaderBtnImgUser; }
			set { appHeaderBtnImgUser = value; }
		}

		public string AppHeaderBtnImgHelp {
			get { return appHeaderBtnImgHelp; }
			set { appHeaderBtnImgHelp = value; }
		}

		public string AppHeaderDDSignImg {
			get { return appHeaderDDSignImg; }
			set { appHeaderDDSignImg = value; }
		}

		public string AppHeaderSubmenuRightArrowImg {
			get { return appHeaderSubmenuRightArrowImg; }
			set { appHeaderSubmenuRightArrowImg = value; }
		}

		public string AppHeaderMnuImgShowBookmark {
			get { return appHeaderMnuImgShowBookmark; }
			set { appHeaderMnuImgShowBookmark = value; }
		}

		public string AppHeaderMnuImgBmkTreeRoot {
			get { return appHeaderMnuImgBmkTreeRoot; }
			set { appHeaderMnuImgBmkTreeRoot = value; }
		}

		public string AppHeaderMnuImgCreateBookmark {
			get { return appHeaderMnuImgCreateBookmark; }
			set { appHeaderMnuImgCreateBookmark = value; }
		}

		public string AppHeaderMnuImgSendExprView {
			get { return appHeaderMnuImgSendExprView; }
			set { appHeaderMnuImgSendExprView = value; }
		}

		public string AppHeaderMnuImgEditSplashScreen {
			get { return appHeaderMnuImgEditSplashScreen; }
			set { appHeaderMnuImgEditSplashScreen = value; }
		}
		/// <summary>
		/// The property name differs from its field naviMenuBackColor, and JSON uses the property
		/// name, NavigationMenuBackColor.
		/// </summary>
		public Color NavigationMenuBackColor {
			get { return naviMenuBackColor; }
			set { naviMenuBackColor = value; }
		}

		public Color NaviMenuTopItemBackColorDropDownShown
		{
			get { return naviMenuTopItemBackColorDropDownShown; }
			set { naviMenuTopItemBackColorDropDownShown = value; }
		}

		public Color NavigationMenuForeColor {
			get { return naviMenuForeColor; }
			set { naviMenuForeColor = value; }
		}

		public Color NaviMenuForeColorMouseHover
		{
			get { return naviMenuForeColorMouseHover; }
			set { naviMenuForeColorMouseHover = value; }
		}

		public Color NaviMenuTopItemForeColorDropDownShown {
			get { return naviMenuTopItemForeColorDropDownShown; }
			set { naviMenuTopItemForeColorDropDownShown = value; }
		}

		public Color NaviMenuBoundaryLineColor {
			get { return naviMenuBoundaryLineColor; }
			set { naviMenuBoundaryLineColor = value; }
		}
		
		/// <summary>
		/// Has no range check, so zero or negative widths are stored as given.
		/// </summary>
		public int NaviMenuBoundaryLineWidth {
			get { return naviMenuBoundaryLineWidth; }
			set { naviMenuBoundaryLineWidth = value; }
		}

		public Color SubmenuItemBackColor {
			get { return submenuItemBackColor; }
			set { submenuItemBackColor = value; }
		}

		public Color SubmenuItemForeColor {
			get { return submenuItemForeColor; }
			set { submenuItemForeColor = value; }
		}

		public Color SubmenuItemMouseOverBackColor {
			get { return submenuItemMouseOverBackColor; }
			set { submenuItemMouseOverBackColor = value; }
		}

		public Color SubmenuItemMouseOverForeColor {
			get { return submenuItemMouseOverForeColor; }
			set { submenuItemMouseOverForeColor = value; }
		}

		/// <summary>
		/// The KeySelect pair is stored apart from the MouseOver pair, so each pair can hold
		/// different colors.
		/// </summary>
		public Color SubmenuItemKeySelectBackColor
		{
			get { return submenuItemKeySelectBackColor; }
			set { submenuItemKeySelectBackColor = value; }
		}

		public Color SubmenuItemKeySelectForeColor
		{
			get { return submenuItemKeySelectForeColor; }
			set { submenuItemKeySelectForeColor = value; }
		}

		/// <summary>
		/// This group repeats the Submenu set and adds a Selected pair. Each getter returns its own
		/// field, with no fallback to the matching Submenu value.
		/// </summary>
		public Color AppHeaderSubmenuItemBackColor {
			get { return appHeaderSubmenuItemBackColor; }
			set { appHeaderSubmenuItemBackColor = value; }
		}
		public Color AppHeaderSubmenuItemForeColor {
			get { return appHeaderSubmenuItemForeColor; }
			set { appHeaderSubmenuItemForeColor = value; }
		}
		public Color AppHeaderSubmenuItemMouseOverBackColor {
			get { return appHeaderSubmenuItemMouseOverBackColor; }
			set { appHeaderSubmenuItemMouseOverBackColor = value; }
		}
		public Color AppHeaderSubmenuItemMouseOverForeColor {
			get { return appHeaderSubmenuItemMouseOverForeColor; }
			set { appHeaderSubmenuItemMouseOverForeColor = value; }
		}
		public Color AppHeaderSubmenuItemKeySelectBackColor
		{
			get { return appHeaderSubmenuItemKeySelectBackColor; }
			set { appHeaderSubmenuItemKeySelectBackColor = value; }
		}
		public Color AppHeaderSubmenuItemKeySelectForeColor
		{
			get { return appHeaderSubmenuItemKeySelectForeColor; }
			set { appHeaderSubmenuItemKeySelectForeColor = value; }
		}
		public Color AppHeaderSubmenuItemSelectedBackColor
		{
			get { return appHeaderSubmenuItemSelectedBackColor; }
			set { appHeaderSubmenuItemSelectedBackColor = value; }
		}
		public Color AppHeaderSubmenuItemSelectedForeColor
		{
			get { return appHeaderSubmenuItemSelectedForeColor; }
			set { appHeaderSubmenuItemSelectedForeColor = value; }
		}

		/// <summary>
		/// Warning, Error, Info and Question each have their own fore and back pair, read and
		/// written independently.
		/// </summary>
		public Color WarningForeColor {
			get { return warningForeColor; }
			set { warningForeColor = value; }
		}
		public Color WarningBackColor {
			get { return warningBackColor; }
			set { warningBackColor = value; }
		}

		public Color ErrorForeColor {
			get { return errorForeColor; }
			set { errorForeColor = value; }
		}
		
		public Color ErrorBackColor {
			get { return errorBackColor; }
			set { errorBackColor = value; }
		}
		
		public Color InfoForeColor {
			get { return infoForeColor; }
			set { infoForeColor = value; }
		}
		
		public Color InfoBackColor {
			get { return infoBackColor; }
			set { infoBackColor = value; }
		}

		public Color QuestionForeColor {
			get { return questionForeColor; }
			set { questionForeColor = value; }
		}
		public Color QuestionBackColor {
			get { return questionBackColor; }
			set { questionBackColor = value; }
		}

		public Color WindowHeaderBackColor {
			get { return windowHeaderBackColor; }
			set { windowHeaderBackColor = value; }
		}

		public Color WindowHeaderForeColor {
			get { return windowHeaderForeColor; }
			set { windowHeaderForeColor = value; }
		}
		
		public Color LoginFormForeColor {
			get { return loginFormForeColor; }
			set { loginFormForeColor = value; }
		}
		/// <summary>
		/// LoginFormForeColor1 and LoginFormForeColor2 are separate fields from LoginFormForeColor,
		/// so setting one leaves the others unchanged.
		/// </summary>
		public Color LoginFormForeColor1 {
			get { return loginFormForeColor1; }
			set { loginFormForeColor1 = value; }
		}
		public Color LoginFormForeColor2 {
			get { return loginFormForeColor2; }
			set { loginFormForeColor2 = value; }
		}

		public Color LoginFormBtnTextColor {
			get { return loginFormBtnTextColor; }
			set { loginFormBtnTextColor = value; }
		}

		public Color LoginFormBtnBackColor {
			get { return loginFormBtnBackColor; }
			set { loginFormBtnBackColor = value; }
		}

		public Color LoginFormBtnBackColorHover {
			get { return loginFormBtnBackColorHover; }
			set { loginFormBtnBackColorHover = value; }
		}

		public Color LoginFormFieldBorderColor {
			get { return loginFormFieldBorderColor; }
			set { loginFormFieldBorderColor = value; }
		}

		public Color LoginFormFieldBorderColorFocus {
			get { return loginFormFieldBorderColorFocus; }
			set { loginFormFieldBorderColorFocus = value; }
		}
						
		public Color LinkForeColor
		{
			get { return linkForeColor; }
			set { linkForeColor = value;}
		}

		public Color ScrollbarThumbColor
		{
			get { return scrollbarThumbColor; }
			set { scrollbarThumbColor = value;}
		}

		/// <summary>
		/// From here to the end every property is marked JsonIgnore, so none of these values pass
		/// through Newtonsoft.Json. The attribute has no effect on other serializers such as
		/// XmlSerializer.
		/// </summary>
		[JsonIgnore]
		public Color DataSetBorderColor {
			get { return dsBorderColor; }
			set { dsBorderColor = value; }
		}
		[JsonIgnore]
		public Color ViewBorderColor {
			get { return viewBorderColor; }
			set { viewBorderColor = value; }
		}
		[JsonIgnore]
		public Color ViewPanelColor {
			get { return viewPanelColor; }
			set { viewPanelColor = value; }
		}
		/// <summary>
		/// TextAttributes properties from here on store and return the reference they are given,
		/// null included. AppFont differs: it builds a new object on each read.
		/// </summary>
		[JsonIgnore]
		public TextAttributes AppFontSel {
			get { return appFontSel; }
			set { appFontSel = value; }
		}
		[JsonIgnore]
		public TextAttributes ProfileFont {
			get { return profileFont; }
			set { profileFont = value; }
		}

		[JsonIgnore]
		public Color ProfileBackColor {
			get { return profileBackColor; }
			set { profileBackColor = value; }
		}
		[JsonIgnore]
		public Color ProfileForeColor {
			get { return profileForeColor; }
			set { profileForeColor = value; }
		}
		[JsonIgnore]
		public Color ProfileCaptionBackColor {
			get { return profileCaptionBackColor; }
			set { profileCaptionBackColor = value; }
		}
		[JsonIgnore]
		public Color ProfileAnchorForeColor {
			get { return profileAnchorForeColor; }
			set { profileAnchorForeColor = value; }
		}

		[JsonIgnore]
		public Color ProfileForeOverColor {
			get { return profileForeOverColor; }
			set { profileForeOverColor = value; }
		}

		[JsonIgnore]
		public TextAttributes ProfileTopicFont {
			get { return profileTopicFont; }
			set { profileTopicFont = value; }
		}
		[JsonIgnore]
		public TextAttributes ProfileCaptionFont {
			get { return profileCaptionFont; }
			set { profileCaptionFont = value; }
		}
		[JsonIgnore]
		public TextAttributes ProfileAttrFont {
			get { return profileAttrFont; }
			set { profileAttrFont = value; }
		}

		[JsonIgnore]
		public TextAttributes ProfileValueFont {
			get { return profileValueFont; }
			set { profileValueFont = value; }
		}

		[JsonIgnore]
		public TextAttributes ProfileCommentsFont {
			get { return profileCommentsFont; }
			set { profileCommentsFont = value; }
		}
		[JsonIgnore]
		public Color ProfileCommentsBackColor {
			get { return profileCommentsBackColor; }
			set { profileCommentsBackColor = value; }
		}

		[JsonIgnore]
		public Color ProfileDSBackColor {
			get { return profileDSBackColor; }
			set { profileDSBackColor = value; }
		}

		[JsonIgnore]
		public Color ProfileDSCaptionBackColor {
			get { return profileDSCaptionBackColor; }
			set { profileDSCaptionBackColor = value; }
		}
		[JsonIgnore]
		public TextAttributes ProfileDSFont {
			get { return profileDSFont; }
			set { profileDSFont = value; }
		}

		[JsonIgnore]
		public TextAttributes ProfileDSCaptionFont {
			get { return profileDSCaptionFont; }
			set { profileDSCaptionFont = value; }
		}
		[JsonIgnore]
		public Color ProfileGridColor {
			get { return profileGridColor; }
			set { profileGridColor = value; }
		}
		/// <summary>
		/// Integer with no range check, stored as given.
		/// </summary>
		[JsonIgnore]
		public int ProfileEntrySpliiterHeight {
			get { return profileEntrySpliiterHeight; }
			set { profileEntrySpliiterHeight = value; }
		}
		[JsonIgnore]
		public Color PreviewBackColor {
			get { return previewBackColor; }
			set { previewBackColor = value; }
		}

		[JsonIgnore]
		public Color EditorBackColor {
			get { return editorBackColor; }
			set { editorBackColor = value; }
		}
		[JsonIgnore]
		public Color SplitterColor {
			get { return splitterColor; }
			set { splitterColor = value; }
		}
		[JsonIgnore]
		public Color CaptionBarBackColor {
			get { return captionBarBackColor; }
			set { captionBarBackColor = value; }
		}
		[JsonIgnore]
		public Color CaptionBarGridColor {
			get { return captionBarGridColor; }
			set { captionBarGridColor = value; }
		}
		/// <summary>
		/// Integer height with no range check; zero or negative values are kept.
		/// </summary>
		[JsonIgnore]
		public int CaptionBarHeight {
			get { return captionBarHeight; }
			set { captionBarHeight = value; }
		}

		[JsonIgnore]
		public Color CaptionBarForeColor {
			get { return captionBarForeColor; }
			set { captionBarForeColor = value; }
		}

		[JsonIgnore]
		public Color CaptionBarErrorForeColor {
			get { return captionBarErrorForeColor; }
			set { captionBarErrorForeColor = value; }
		}

		[JsonIgnore]
		public Color CaptionBarWarningForeColor {
			get { return captionBarWarningForeColor; }
			set { captionBarWarningForeColor = value; }
		}

		[JsonIgnore]
		public TextAttributes CaptionBarFont {
			get { return captionBarFont; }
			set { captionBarFont = value; }
		}
		/// <summary>
		/// Integer width with no range check, stored as given.
		/// </summary>
		[JsonIgnore]
		public int ExplorerPanelWidth {
			get { return explorerPanelWidth; }
			set { explorerPanelWidth = value; }
		}
		[JsonIgnore]
		public TextAttributes ExplorerFont {
			get { return explorerFont; }
			set { explorerFont = value; }
		}

		[JsonIgnore]
		public Color ExplorerBackColor {
			get { return explorerBackColor; }
			set { explorerBackColor = value; }
		}

		[JsonIgnore]
		public Color ExplorerBackSelColor {
			get { return explorerBackSelColor; }
			set { explorerBackSelColor = value; }
		}

		[JsonIgnore]
		public Color ExplorerForeColor {
			get { return explorerForeColor; }
			set { explorerForeColor = value; }
		}

		[JsonIgnore]
		public Color ExplorerForeSelColor {
			get { return explorerForeSelColor; }
			set { explorerForeSelColor = value; }
		}
		/// <summary>
		/// Four solution panel background colors, numbered 1 to 4, each kept in its own field.
		/// </summary>
		[JsonIgnore]
		public Color SolutionPanelBackColor1 {
			get { return solutionPanelBackColor1; }
			set { solutionPanelBackColor1 = value; }
		}
		[JsonIgnore]
		public Color SolutionPanelBackColor2 {
			get { return solutionPanelBackColor2; }
			set { solutionPanelBackColor2 = value; }
		}
		[JsonIgnore]
		public Color SolutionPanelBackColor3 {
			get { return solutionPanelBackColor3; }
			set { solutionPanelBackColor3 = value; }
		}
		[JsonIgnore]
		public Color SolutionPanelBackColor4 {
			get { return solutionPanelBackColor4; }
			set { solutionPanelBackColor4 = value; }
		}

		/// <summary>
		/// The unnumbered BtnBackColor is a separate field from BtnBackColor1 to BtnBackColor3.
		/// </summary>
		[JsonIgnore]
		public Color BtnBackColor {
			get { return btnBackColor; }
			set { btnBackColor = value; }
		}

		[JsonIgnore]
		public Color BtnBackColor1 {
			get { return btnBackColor1; }
			set { btnBackColor1 = value; }
		}
		[JsonIgnore]
		public Color BtnBackColor2 {
			get { return btnBackColor2; }
			set { btnBackColor2 = value; }
		}
		[JsonIgnore]
		public Color BtnBackColor3 {
			get { return btnBackColor3; }
			set { btnBackColor3 = value; }
		}
		[JsonIgnore]
		public Color BtnBackSelColor1 {
			get { return btnBackSelColor1; }
			set { btnBackSelColor1 = value; }
		}
		[JsonIgnore]
		public Color BtnBackSelColor2 {
			get { return btnBackSelColor2; }
			set { btnBackSelColor2 = value; }
		}
		[JsonIgnore]
		public Color BtnBackSelColor3 {
			get { return btnBackSelColor3; }
			set { btnBackSelColor3 = value; }
		}
		/// <summary>
		/// Button fore and border colors each come in four variants: plain, Sel, Over and Dis. Each
		/// variant is an independent field.
		/// </summary>
		[JsonIgnore]
		public Color BtnForeColor {
			get { return btnForeColor; }
			set { btnForeColor = value; }
		}
		[JsonIgnore]
		public Color BtnForeSelColor {
			get { return btnForeSelColor; }
			set { btnForeSelColor = value; }
		}
		[JsonIgnore]
		public Color BtnForeOverColor {
			get { return btnForeOverColor; }
			set { btnForeOverColor = value; }
		}
		[JsonIgnore]
		public Color BtnForeDisColor {
			get { return btnForeDisColor; }
			set { btnForeDisColor = value; }
		}
		[JsonIgnore]
		public Color BtnBorderColor {
			get { return btnBorderColor; }
			set { btnBorderColor = value; }
		}
		[JsonIgnore]
		public Color BtnBorderSelColor {
			get { return btnBorderSelColor; }
			set { btnBorderSelColor = value; }
		}
		[JsonIgnore]
		public Color BtnBorderOverColor {
			get { return btnBorderOverColor; }
			set { btnBorderOverColor = value; }
		}
		[JsonIgnore]
		public Color BtnBorderDisColor {
			get { return btnBorderDisColor; }
			set { btnBorderDisColor = value; }
		}
		/// <summary>
		/// The drop-down button colors are kept apart from the plain button colors, so changing
		/// BtnBackColor leaves them unchanged.
		/// </summary>
		[JsonIgnore]
		public Color BtnDropDownBackColor {
			get { return btnDropDownBackColor; }
			set { btnDropDownBackColor = value; }
		}
		[JsonIgnore]
		public Color BtnDropDownBackSelColor {
			get { return btnDropDownBackSelColor; }
			set { btnDropDownBackSelColor = value; }
		}
		[JsonIgnore]
		public Color BtnDropDownShadowColor {
			get { return btnDropDownShadowColor; }
			set { btnDropDownShadowColor = value; }
		}
		[JsonIgnore]
		public Color BtnDropDownForeColor {
			get { return btnDropDownForeColor; }
			set { btnDropDownForeColor = value; }
		}
		[JsonIgnore]
		public Color BtnDropDownForeOverColor {
			get { return btnDropDownForeOverColor; }
			set { btnDropDownForeOverColor = value; }
		}
		[JsonIgnore]
		public Color BtnDropDownBorderColor {
			get { return btnDropDownBorderColor; }
			set { btnDropDownBorderColor = value; }
		}
		/// <summary>
		/// The three function colors (plain, Over, Sel) are independent fields with no fallback
		/// between them.
		/// </summary>
		[JsonIgnore]
		public Color FunctionForeColor {
			get { return functionForeColor; }
			set { functionForeColor = value; }
		}
		[JsonIgnore]
		public Color FunctionForeOverColor {
			get { return functionForeOverColor; }
			set { functionForeOverColor = value; }
		}
		[JsonIgnore]
		public Color FunctionForeSelColor {
			get { return functionForeSelColor; }
			set { functionForeSelColor = value; }
		}
		[JsonIgnore]
		public TextAttributes DSFont {
			get { return dsFont; }
			set { dsFont = value; }
		}
		/// <summary>
		/// The grid style is stored as given; nothing here checks it against DSHeaderGridColor.
		/// </summary>
		[JsonIgnore]
		public DataSetGridStyle DSGridStyle {
			get { return dsGridStyle;}
			set { dsGridStyle =value;}
		}
		[JsonIgnore]
		public Color DSHeaderGridColor {
			get { return dsHeaderGridColor; }
			set { dsHeaderGridColor = value; }
		}
		#endregion Selections
	}
}
