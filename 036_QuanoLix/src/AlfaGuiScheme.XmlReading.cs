/*
 * Loads an AlfaGuiScheme from its XML element in two passes: first each attribute, matched by name
 * and parsed into a field or property, then each child element. Children that map to one fixed
 * object are read in place by that object's ReadXml. Children that come in several kinds are read
 * into a new instance, and its type, name, class or owner then picks the field that keeps it.
 * Attribute names with no case go to Read_103_to_104_AssWinAttributes. The child loop depends on
 * each child's ReadXml stopping on that child's own end tag, as PresentationToolbarStyle.ReadXml
 * does.
 */
using System;
using System.Xml;
using System.Drawing;
using Microsoft.Win32;

namespace QuanoLix
{
    public partial class AlfaGuiScheme : AlfaObjectDef, IIxviDexInfo, IAlfaXmlSerializable, IComparable, IDisposable
    {
        /// <summary>
        /// Rebuilds this scheme's state from the reader, which must sit on the scheme's start
        /// element. Each attribute overwrites only its own field, so any attribute that is absent
        /// or fails to parse keeps whatever value the field held before the call. Parse failures
        /// are mostly logged at debug level and swallowed, so a single bad value does not abort
        /// loading of the rest of the scheme.
        /// </summary>
        public override void ReadXml(XmlReader reader)
        {
            // Runs before any attribute is read, so customLogo and customLogoFile are reset from
            // an empty name first; a later CustomLogoFile attribute or CustomLogo element then
            // supplies the real values.
            AddImage("", ref customLogo, ref customLogoFile);

            // Attributes
            for (int iAttr = 0; iAttr < reader.AttributeCount; iAttr++)
            {
                // Attributes are visited by index, so they are handled in document order, and a
                // later attribute that writes the same field as an earlier one wins.
                reader.MoveToAttribute(iAttr);

                // reader.Name is the qualified name, so a prefixed attribute such as "x:Name"
                // matches no case. Namespace declarations such as "xmlns" are visited like any
                // other attribute and also reach the default branch.
                String sAttr = reader.Name;
                // Names are matched case-sensitively; an attribute that matches no case here falls
                // through to the default branch rather than being ignored.
                switch (sAttr)
                {
                    // Taken verbatim, without trimming; an empty Name attribute gives an empty
                    // name.
                    case "Name":
                        name = reader.Value;
                        break;
                    // Kept as raw text; nothing here checks that it is a well-formed GUID.
                    case "Guid":
                        guid = reader.Value;
                        break;
                    case "Default":
                        // The catch block is empty, so a malformed Default value leaves bDefault
                        // unchanged and, unlike the other attributes, writes nothing to the log.
                        try
                        { bDefault = XmlConvert.ToBoolean(reader.Value); }
                        catch { }
                        break;
                    // FromHtml accepts "#RRGGBB", the short "#RGB" and colour names such as "Red".
                    // An empty value gives Color.Empty instead of throwing, so an empty attribute
                    // clears the colour. Text such as "#GG0000" throws, is logged here, and leaves
                    // the previous colour.
                    case "AppHeaderBackColor":
                        try
                        { appHeaderBackColor = System.Drawing.ColorTranslator.FromHtml(reader.Value); }
                        catch (Exception e) {
                            LogHelper.WriteDebug(LogSubjects.System, e.Message, e);
                        }
                        break;
                    case "AppHeaderForeColor":
                        try
                        { appHeaderForeColor = System.Drawing.ColorTranslator.FromHtml(reader.Value); }
                        catch (Exception e)
                        {
                            LogHelper.WriteDebug(LogSubjects.System, e.Message, e);
                        }
                        break;
                    // The colour cases below have the same shape: one FromHtml call in its own
                    // try. A failure costs only that one field, and the loop moves on to the next
                    // attribute.
                    case "PlaceholderTextColor":
                        try
                        { placeholderTextColor = System.Drawing.ColorTranslator.FromHtml(reader.Value); }
                        catch (Exception e)
                        {
                            LogHelper.WriteDebug(LogSubjects.System, e.Message, e);
                        }
                        break;
                    case "TextInputControlsForeColor":
                        try
                        { textInputControlsForeColor = System.Drawing.ColorTranslator.FromHtml(reader.Value); }
                        catch (Exception e)
                        {
                            LogHelper.WriteDebug(LogSubjects.System, e.Message, e);
                        }
                        break;
                    case "AppHeaderBtnBackColorDropDownShown":
                        try
                        { appHeaderBtnBackColorDropDownShown = System.Drawing.ColorTranslator.FromHtml(reader.Value); }
                        catch (Exception e)
                        {
                            LogHelper.WriteDebug(LogSubjects.System, e.Message, e);
                        }
                        break;
                    case "AppHeaderBtnForeColorDropDownShown":
                        try
                        { appHeaderBtnForeColorDropDownShown = System.Drawing.ColorTranslator.FromHtml(reader.Value); }
                        catch (Exception e)
                        {
                            LogHelper.WriteDebug(LogSubjects.System, e.Message, e);
                        }
                        break;
                    // XmlConvert.ToBoolean takes "true", "false", "1" and "0", with surrounding
                    // whitespace allowed, but rejects "True" or "yes", which are logged and leave
                    // the flag unchanged.
                    case "UserMenuCaptionFromClassSetting":
                        try
                        { bUserMenuCaptionFromClassSetting = XmlConvert.ToBoolean(reader.Value); }
                        catch (Exception e)
                        {
                            LogHelper.WriteDebug(LogSubjects.System, e.Message, e);
                        }
                        break;
                    // The image attributes from here to AppHeaderMnuImgEditSplashScreen are stored
                    // as given, with no check that an image of that name exists; an empty value
                    // stores an empty name.
                    case "AppHeaderBtnImgHome":
                        appHeaderBtnImgHome = reader.Value;
                        break;
                    case "AppHeaderBtnImgBookmark":
                        appHeaderBtnImgBookmark = reader.Value;
                        break;
                    case "AppHeaderBtnImgBookmarkCurrentView":
                        appHeaderBtnImgBookmarkCurrentView = reader.Value;
                        break;
                    case "AppHeaderBtnImgDesigners":
                        appHeaderBtnImgDesigners = reader.Value;
                        break;
                    case "AppHeaderBtnImgMetamodel":
                        appHeaderBtnImgMetamodel = reader.Value;
                        break;
                    case "AppHeaderBtnImgUser":
                        appHeaderBtnImgUser = reader.Value;
                        break;
                    case "AppHeaderBtnImgHelp":
                        appHeaderBtnImgHelp = reader.Value;
                        break;
                    case "AppHeaderDDSignImg":
                        appHeaderDDSignImg = reader.Value;
                        break;
                    case "AppHeaderSubmenuRightArrowImg":
                        appHeaderSubmenuRightArrowImg = reader.Value;
                        break;
                    case "AppHeaderMnuImgShowBookmark":
                        appHeaderMnuImgShowBookmark = reader.Value;
                        break;
                    case "AppHeaderMnuImgBmkTreeRoot":
                        appHeaderMnuImgBmkTreeRoot = reader.Value;
                        break;
                    case "AppHeaderMnuImgCreateBookmark":
                        appHeaderMnuImgCreateBookmark = reader.Value;
                        break;
                    case "AppHeaderMnuImgSendExprView":
                        appHeaderMnuImgSendExprView = reader.Value;
                        break;
                    case "AppHeaderMnuImgEditSplashScreen":
                        appHeaderMnuImgEditSplashScreen = reader.Value;
                        break;
                    case "SecondaryAppFontColor":
                        try
                        { secondaryAppFontColor = System.Drawing.ColorTranslator.FromHtml(reader.Value); }
                        catch (Exception e)
                        {
                            LogHelper.WriteDebug(LogSubjects.System, e.Message, e);
                        }
                        break;
                    case "ViewCaptionFontColor":
                        try
                        { viewCaptionFontColor = System.Drawing.ColorTranslator.FromHtml(reader.Value); }
                        catch (Exception e)
                        {
                            LogHelper.WriteDebug(LogSubjects.System, e.Message, e);
                        }
                        break;
                    // The view caption and subcaption colours are read separately from
                    // SecondaryAppFontColor; none of the three is derived from another here.
                    case "ViewSubcaptionFontColor":
                        try
                        { viewSubcaptionFontColor = System.Drawing.ColorTranslator.FromHtml(reader.Value); }
                        catch (Exception e)
                        {
                            LogHelper.WriteDebug(LogSubjects.System, e.Message, e);
                        }
                        break;
                    // Focus outline colour, width and style are three separate attributes, each
                    // parsed on its own, so a bad width does not stop the colour or the style from
                    // loading.
                    case "FocusOutlineColor":
                        try
                        { focusOutlineColor = System.Drawing.ColorTranslator.FromHtml(reader.Value); }
                        catch (Exception e)
                        {
                            LogHelper.WriteDebug(LogSubjects.System, e.Message, e);
                        }
                        break;
                    // int.Parse follows the current culture and allows a sign and surrounding
                    // spaces: " 3 " gives 3, and "-1" is accepted with no range check. "2.5", or a
                    // value beyond the Int32 range, throws and is logged.
                    case "FocusOutlineWidth":
                        try
                        { focusOutlineWidth = int.Parse(reader.Value); }
                        catch (Exception e)
                        {
                            LogHelper.WriteDebug(LogSubjects.System, e.Message, e);
                        }
                        break;
                    // With ignoreCase set, "dashed" gives Dashed. A numeric string such as "7"
                    // also parses, producing a value outside the three named members without any
                    // error.
                    case "FocusOutlineStyle":
                        try
                        { focusOutlineStyle = (LineStyle)Enum.Parse(typeof(LineStyle), reader.Value, true); }
                        catch (Exception e)
                        {
                            LogHelper.WriteDebug(LogSubjects.System, e.Message, e);
                        }
                        break;
                    // Like the outline colour, the focus back and fore colours turn an empty
                    // attribute into Color.Empty rather than keeping the old value.
                    case "FocusBackgroundColor":
                        try
                        { focusBackgroundColor = System.Drawing.ColorTranslator.FromHtml(reader.Value); }
                        catch (Exception e)
                        {
                            LogHelper.WriteDebug(LogSubjects.System, e.Message, e);
                        }
                        break;
                    case "FocusForegroundColor":
                        try
                        { focusForegroundColor = System.Drawing.ColorTranslator.FromHtml(reader.Value); }
                        catch (Exception e)
                        {
                            LogHelper.WriteDebug(LogSubjects.System, e.Message, e);
                        }
                        break;
                    // The attribute is spelled SagLogoImage and the enum SAGLogoImage; only the
                    // attribute spelling counts for matching. Parsing ignores case, so "ultimate"
                    // gives Ultimate, and "10" gives the same member.
                    case "SagLogoImage":
                        try
                        { sagLogoImage = (SAGLogoImage)Enum.Parse(typeof(SAGLogoImage), reader.Value, true); }
                        catch (Exception e)
                        {
                            LogHelper.WriteDebug(LogSubjects.System, e.Message, e);
                        }
                        break;
                    case "SearchFieldBorderColor":
                        // Writes into the existing globalSearchStyle object. A
                        // GlobalSearchStyleSetting child element read later passes through the
                        // same object, so any colour it carries replaces this one, because
                        // elements are read after all attributes.
                        try
                        { globalSearchStyle.BorderColor = System.Drawing.ColorTranslator.FromHtml(reader.Value); }
                        catch (Exception e)
                        {
                            LogHelper.WriteDebug(LogSubjects.System, e.Message, e);
                        }
                        break;
                    // These two cases write properties of a nested object rather than fields of
                    // the scheme, so globalSearchStyle must already be set when attributes are
                    // read.
                    case "SearchFieldTextColor":
                        try
                        { globalSearchStyle.ForeColor = System.Drawing.ColorTranslator.FromHtml(reader.Value); }
                        catch (Exception e)
                        {
                            LogHelper.WriteDebug(LogSubjects.System, e.Message, e);
                        }
                        break;
                    // The XML names here use the long "NavigationMenu" prefix while the fields use
                    // "naviMenu". The boundary line attributes further down use the short
                    // "NaviMenu" prefix in the XML as well, so each spelling must stay as it is.
                    case "NavigationMenuBackColor":
                        try
                        { naviMenuBackColor = System.Drawing.ColorTranslator.FromHtml(reader.Value); }
                        catch (Exception e)
                        {
                            LogHelper.WriteDebug(LogSubjects.System, e.Message, e);
                        }
                        break;
                    case "NavigationMenuTopItemBackColorDropDownShown":
                        try
                        { naviMenuTopItemBackColorDropDownShown = System.Drawing.ColorTranslator.FromHtml(reader.Value); }
                        catch (Exception e)
                        {
                            LogHelper.WriteDebug(LogSubjects.System, e.Message, e);
                        }
                        break;
                    case "NavigationMenuForeColor":
                        try
                        { naviMenuForeColor = System.Drawing.ColorTranslator.FromHtml(reader.Value); }
                        catch (Exception e)
                        {
                            LogHelper.WriteDebug(LogSubjects.System, e.Message, e);
                        }
                        break;
                    case "NavigationMenuForeColorMouseHover":
                        try
                        { naviMenuForeColorMouseHover = System.Drawing.ColorTranslator.FromHtml(reader.Value); }
                        catch (Exception e)
                        {
                            LogHelper.WriteDebug(LogSubjects.System, e.Message, e);
                        }
                        break;
                    case "NavigationMenuTopItemForeColorDropDownShown":
                        try
                        { naviMenuTopItemForeColorDropDownShown = System.Drawing.ColorTranslator.FromHtml(reader.Value); }
                        catch (Exception e)
                        {
                            LogHelper.WriteDebug(LogSubjects.System, e.Message, e);
                        }
                        break;
                    case "NaviMenuBoundaryLineColor":
                        try
                        { naviMenuBoundaryLineColor = System.Drawing.ColorTranslator.FromHtml(reader.Value); }
                        catch (Exception e)
                        {
                            LogHelper.WriteDebug(LogSubjects.System, e.Message, e);
                        }
                        break;
                    // Parsed with int.Parse under the current culture; a width of zero or a
                    // negative width is stored as given.
                    case "NaviMenuBoundaryLineWidth":
                        try
                        { naviMenuBoundaryLineWidth = int.Parse(reader.Value); }
                        catch (Exception e)
                        {
                            LogHelper.WriteDebug(LogSubjects.System, e.Message, e);
                        }
                        break;
                    // The submenu colours come as back and fore pairs for the normal, mouse-over
                    // and key-select states, and each half of a pair is read on its own.
                    case "SubmenuItemBackColor":
                        try
                        { submenuItemBackColor = System.Drawing.ColorTranslator.FromHtml(reader.Value); }
                        catch (Exception e)
                        {
                            LogHelper.WriteDebug(LogSubjects.System, e.Message, e);
                        }
                        break;
                    case "SubmenuItemForeColor":
                        try
                        { submenuItemForeColor = System.Drawing.ColorTranslator.FromHtml(reader.Value); }
                        catch (Exception e)
                        {
                            LogHelper.WriteDebug(LogSubjects.System, e.Message, e);
                        }
                        break;
                    case "SubmenuItemMouseOverBackColor":
                        try
                        { submenuItemMouseOverBackColor = System.Drawing.ColorTranslator.FromHtml(reader.Value); }
                        catch (Exception e)
                        {
                            LogHelper.WriteDebug(LogSubjects.System, e.Message, e);
                        }
                        break;
                    case "SubmenuItemMouseOverForeColor":
                        try
                        { submenuItemMouseOverForeColor = System.Drawing.ColorTranslator.FromHtml(reader.Value); }
                        catch (Exception e)
                        {
                            LogHelper.WriteDebug(LogSubjects.System, e.Message, e);
                        }
                        break;
                    case "SubmenuItemKeySelectBackColor":
                        try
                        { submenuItemKeySelectBackColor = System.Drawing.ColorTranslator.FromHtml(reader.Value); }
                        catch (Exception e)
                        {
                            LogHelper.WriteDebug(LogSubjects.System, e.Message, e);
                        }
                        break;
                    case "SubmenuItemKeySelectForeColor":
                        try
                        { submenuItemKeySelectForeColor = System.Drawing.ColorTranslator.FromHtml(reader.Value); }
                        catch (Exception e)
                        {
                            LogHelper.WriteDebug(LogSubjects.System, e.Message, e);
                        }
                        break;
                    // The application header submenu has the same three state pairs as the general
                    // submenu, plus a selected pair, each under its own attribute name.
                    case "AppHeaderSubmenuItemBackColor":
                        try
                        { appHeaderSubmenuItemBackColor = System.Drawing.ColorTranslator.FromHtml(reader.Value); }
                        catch (Exception e)
                        {
                            LogHelper.WriteDebug(LogSubjects.System, e.Message, e);
                        }
                        break;
                    case "AppHeaderSubmenuItemForeColor":
                        try
                        { appHeaderSubmenuItemForeColor = System.Drawing.ColorTranslator.FromHtml(reader.Value); }
                        catch (Exception e)
                        {
                            LogHelper.WriteDebug(LogSubjects.System, e.Message, e);
                        }
                        break;
                    case "AppHeaderSubmenuItemMouseOverBackColor":
                        try
                        { appHeaderSubmenuItemMouseOverBackColor = System.Drawing.ColorTranslator.FromHtml(reader.Value); }
                        catch (Exception e)
                        {
                            LogHelper.WriteDebug(LogSubjects.System, e.Message, e);
                        }
                        break;
                    case "AppHeaderSubmenuItemMouseOverForeColor":
                        try
                        { appHeaderSubmenuItemMouseOverForeColor = System.Drawing.ColorTranslator.FromHtml(reader.Value); }
                        catch (Exception e)
                        {
                            LogHelper.WriteDebug(LogSubjects.System, e.Message, e);
                        }
                        break;
                    case "AppHeaderSubmenuItemKeySelectBackColor":
                        try
                        { appHeaderSubmenuItemKeySelectBackColor = System.Drawing.ColorTranslator.FromHtml(reader.Value); }
                        catch (Exception e)
                        {
                            LogHelper.WriteDebug(LogSubjects.System, e.Message, e);
                        }
                        break;
                    case "AppHeaderSubmenuItemKeySelectForeColor":
                        // This case assigns through the property, not the field, so any logic in
                        // that setter runs here, unlike the neighbouring cases.
                        try
                        { AppHeaderSubmenuItemKeySelectForeColor = System.Drawing.ColorTranslator.FromHtml(reader.Value); }
                        catch (Exception e)
                        {
                            LogHelper.WriteDebug(LogSubjects.System, e.Message, e);
                        }
                        break;
                    case "AppHeaderSubmenuItemSelectedBackColor":
                        try
                        { appHeaderSubmenuItemSelectedBackColor = System.Drawing.ColorTranslator.FromHtml(reader.Value); }
                        catch (Exception e)
                        {
                            LogHelper.WriteDebug(LogSubjects.System, e.Message, e);
                        }
                        break;
                    case "AppHeaderSubmenuItemSelectedForeColor":
                        try
                        { appHeaderSubmenuItemSelectedForeColor = System.Drawing.ColorTranslator.FromHtml(reader.Value); }
                        catch (Exception e)
                        {
                            LogHelper.WriteDebug(LogSubjects.System, e.Message, e);
                        }
                        break;
                    // Warning, error, info and question colours are read as back and fore pairs. A
                    // document may set either half alone, and the other half keeps its prior
                    // value.
                    case "WarningForeColor":
                        try
                        { warningForeColor = System.Drawing.ColorTranslator.FromHtml(reader.Value); }
                        catch (Exception e)
                        {
                            LogHelper.WriteDebug(LogSubjects.System, e.Message, e);
                        }
                        break;
                    case "WarningBackColor":
                        try
                        { warningBackColor = System.Drawing.ColorTranslator.FromHtml(reader.Value); }
                        catch (Exception e)
                        {
                            LogHelper.WriteDebug(LogSubjects.System, e.Message, e);
                        }
                        break;
                    case "ErrorForeColor":
                        try
                        { errorForeColor = System.Drawing.ColorTranslator.FromHtml(reader.Value); }
                        catch (Exception e)
                        {
                            LogHelper.WriteDebug(LogSubjects.System, e.Message, e);
                        }
                        break;
                    case "ErrorBackColor":
                        try
                        { errorBackColor = System.Drawing.ColorTranslator.FromHtml(reader.Value); }
                        catch (Exception e)
                        {
                            LogHelper.WriteDebug(LogSubjects.System, e.Message, e);
                        }
                        break;
                    case "InfoForeColor":
                        try
                        { infoForeColor = System.Drawing.ColorTranslator.FromHtml(reader.Value); }
                        catch (Exception e)
                        {
                            LogHelper.WriteDebug(LogSubjects.System, e.Message, e);
                        }
                        break;
                    case "InfoBackColor":
                        try
                        { infoBackColor = System.Drawing.ColorTranslator.FromHtml(reader.Value); }
                        catch (Exception e)
                        {
                            LogHelper.WriteDebug(LogSubjects.System, e.Message, e);
                        }
                        break;
                    case "QuestionForeColor":
                        try
                        { questionForeColor = System.Drawing.ColorTranslator.FromHtml(reader.Value); }
                        catch (Exception e)
                        {
                            LogHelper.WriteDebug(LogSubjects.System, e.Message, e);
                        }
                        break;
                    case "QuestionBackColor":
                        try
                        { questionBackColor = System.Drawing.ColorTranslator.FromHtml(reader.Value); }
                        catch (Exception e)
                        {
                            LogHelper.WriteDebug(LogSubjects.System, e.Message, e);
                        }
                        break;
                    case "WindowHeaderForeColor":
                        try
                        { windowHeaderForeColor = System.Drawing.ColorTranslator.FromHtml(reader.Value); }
                        catch (Exception e)
                        {
                            LogHelper.WriteDebug(LogSubjects.System, e.Message, e);
                        }
                        break;
                    case "WindowHeaderBackColor":
                        try
                        { windowHeaderBackColor = System.Drawing.ColorTranslator.FromHtml(reader.Value); }
                        catch (Exception e)
                        {
                            LogHelper.WriteDebug(LogSubjects.System, e.Message, e);
                        }
                        break;
                    // LoginFormForeColor, LoginFormForeColor1 and LoginFormForeColor2 are three
                    // distinct attributes with three distinct fields; the numbered ones are not
                    // derived from the first.
                    case "LoginFormForeColor":
                        try
                        { loginFormForeColor = System.Drawing.ColorTranslator.FromHtml(reader.Value); }
                        catch (Exception e)
                        {
                            LogHelper.WriteDebug(LogSubjects.System, e.Message, e);
                        }
                        break;
                    case "LoginFormForeColor1":
                        try
                        { loginFormForeColor1 = System.Drawing.ColorTranslator.FromHtml(reader.Value); }
                        catch (Exception e)
                        {
                            LogHelper.WriteDebug(LogSubjects.System, e.Message, e);
                        }
                        break;
                    case "LoginFormForeColor2":
                        try
                        { loginFormForeColor2 = System.Drawing.ColorTranslator.FromHtml(reader.Value); }
                        catch (Exception e)
                        {
                            LogHelper.WriteDebug(LogSubjects.System, e.Message, e);
                        }
                        break;
                    case "LoginFormBtnTextColor":
                        try
                        { loginFormBtnTextColor = System.Drawing.ColorTranslator.FromHtml(reader.Value); }
                        catch (Exception e)
                        {
                            LogHelper.WriteDebug(LogSubjects.System, e.Message, e);
                        }
                        break;
                    case "LoginFormBtnBackColor":
                        try
                        { loginFormBtnBackColor = System.Drawing.ColorTranslator.FromHtml(reader.Value); }
                        catch (Exception e)
                        {
                            LogHelper.WriteDebug(LogSubjects.System, e.Message, e);
                        }
                        break;
                    case "LoginFormBtnBackColorHover":
                        try
                        { loginFormBtnBackColorHover = System.Drawing.ColorTranslator.FromHtml(reader.Value); }
                        catch (Exception e)
                        {
                            LogHelper.WriteDebug(LogSubjects.System, e.Message, e);
                        }
                        break;
                    case "LoginFormFieldBorderColor":
                        try
                        { loginFormFieldBorderColor = System.Drawing.ColorTranslator.FromHtml(reader.Value); }
                        catch (Exception e)
                        {
                            LogHelper.WriteDebug(LogSubjects.System, e.Message, e);
                        }
                        break;
                    case "LoginFormFieldBorderColorFocus":
                        try
                        { loginFormFieldBorderColorFocus = System.Drawing.ColorTranslator.FromHtml(reader.Value); }
                        catch (Exception e)
                        {
                            LogHelper.WriteDebug(LogSubjects.System, e.Message, e);
                        }
                        break;
                    case "LinkForeColor":
                        try
                        { linkForeColor = System.Drawing.ColorTranslator.FromHtml(reader.Value); }
                        catch (Exception e)
                        {
                            LogHelper.WriteDebug(LogSubjects.System, e.Message, e);
                        }
                        break;
                    // The scrollbar thumb colour is guarded like most colours here: a bad value is
                    // logged and the thumb keeps its previous colour.
                    case "ScrollbarThumbColor":
                        try
                        { scrollbarThumbColor = System.Drawing.ColorTranslator.FromHtml(reader.Value); }
                        catch (Exception e)
                        {
                            LogHelper.WriteDebug(LogSubjects.System, e.Message, e);
                        }
                        break;
                    case "AllowMultilineMatrixItemCaption":
                        try
                        { bAllowMultilineMatrixItemCaption = XmlConvert.ToBoolean(reader.Value); }
                        catch (Exception e)
                        {
                            LogHelper.WriteDebug(LogSubjects.System, e.Message, e);
                        }
                        break;
                    case "MatrixItemInsetMargins":
                        try
                        {
                            // Goes through the property setter. ParseEdgeRectangle is expected to
                            // throw on malformed text, which the catch then logs.
                            MatrixItemInsetMargins = AlfaXMLUtils.ParseEdgeRectangle(reader.Value);
                        }
                        catch (Exception e)
                        {
                            LogHelper.WriteDebug(LogSubjects.System, e.Message, e);
                        }
                        break;
                    // No range check follows int.Parse, so a width of 0 or a negative width is
                    // stored as written.
                    case "MaxGanttDatasetWidth":
                        try
                        { maxGanttDatasetWidth = int.Parse(reader.Value); }
                        catch (Exception e)
                        {
                            LogHelper.WriteDebug(LogSubjects.System, e.Message, e);
                        }
                        break;
                    case "POToolFullButtonsOpacity":
                        try
                        { bPOToolFullButtonsOpacity = XmlConvert.ToBoolean(reader.Value); }
                        catch (Exception e)
                        {
                            LogHelper.WriteDebug(LogSubjects.System, e.Message, e);
                        }
                        break;
                    case "Accessibility":
                        // This call has no try/catch, so an exception from
                        // AccessibilityUtils.Parse reaches the caller of ReadXml and stops the
                        // load.
                        accessibility = AccessibilityUtils.Parse(reader.Value);
                        break;
                    case "Visibility":
                        // Like Accessibility, this call is not guarded, so an exception from
                        // VisibilityUtils.Parse aborts the whole read.
                        visibility = VisibilityUtils.Parse(reader.Value);
                        break;
                    // The dataset row colours cover hover, focus, selection and their combinations
                    // as back and fore pairs. Each is parsed on its own, so a file may style only
                    // some states.
                    case "DsRowHoverBackColor":
                        try
                        { dsRowHoverBackColor = System.Drawing.ColorTranslator.FromHtml(reader.Value); }
                        catch (Exception e)
                        {
                            LogHelper.WriteDebug(LogSubjects.System, e.Message, e);
                        }
                        break;
                    case "DsRowHoverForeColor":
                        try
                        { dsRowHoverForeColor = System.Drawing.ColorTranslator.FromHtml(reader.Value); }
                        catch (Exception e)
                        {
                            LogHelper.WriteDebug(LogSubjects.System, e.Message, e);
                        }
                        break;
                    case "DsRowFocusBackColor":
                        try
                        { dsRowFocusBackColor = System.Drawing.ColorTranslator.FromHtml(reader.Value); }
                        catch (Exception e)
                        {
                            LogHelper.WriteDebug(LogSubjects.System, e.Message, e);
                        }
                        break;
                    case "DsRowFocusForeColor":
                        try
                        { dsRowFocusForeColor = System.Drawing.ColorTranslator.FromHtml(reader.Value); }
                        catch (Exception e)
                        {
                            LogHelper.WriteDebug(LogSubjects.System, e.Message, e);
                        }
                        break;
                    case "DsRowSelBackColor":
                        try
                        { dsRowSelBackColor = System.Drawing.ColorTranslator.FromHtml(reader.Value); }
                        catch (Exception e)
                        {
                            LogHelper.WriteDebug(LogSubjects.System, e.Message, e);
                        }
                        break;
                    case "DsRowSelForeColor":
                        try
                        { dsRowSelForeColor = System.Drawing.ColorTranslator.FromHtml(reader.Value); }
                        catch (Exception e)
                        {
                            LogHelper.WriteDebug(LogSubjects.System, e.Message, e);
                        }
                        break;
                    case "DsRowSelHoverBackColor":
                        try
                        { dsRowSelHoverBackColor = System.Drawing.ColorTranslator.FromHtml(reader.Value); }
                        catch (Exception e)
                        {
                            LogHelper.WriteDebug(LogSubjects.System, e.Message, e);
                        }
                        break;
                    case "DsRowSelHoverForeColor":
                        try
                        { dsRowSelHoverForeColor = System.Drawing.ColorTranslator.FromHtml(reader.Value); }
                        catch (Exception e)
                        {
                            LogHelper.WriteDebug(LogSubjects.System, e.Message, e);
                        }
                        break;
                    case "DsRowSelFocusBackColor":
                        try
                        { dsRowSelFocusBackColor = System.Drawing.ColorTranslator.FromHtml(reader.Value); }
                        catch (Exception e)
                        {
                            LogHelper.WriteDebug(LogSubjects.System, e.Message, e);
                        }
                        break;
                    case "DsRowSelFocusForeColor":
                        try
                        { dsRowSelFocusForeColor = System.Drawing.ColorTranslator.FromHtml(reader.Value); }
                        catch (Exception e)
                        {
                            LogHelper.WriteDebug(LogSubjects.System, e.Message, e);
                        }
                        break;
                    // The WAI row and cell colours form a separate set from the Ds row colours
                    // above; setting one set here does not change the other.
                    case "DsWAIRowSelBackColor":
                        try
                        { dsWAIRowSelBackColor = System.Drawing.ColorTranslator.FromHtml(reader.Value); }
                        catch (Exception e)
                        {
                            LogHelper.WriteDebug(LogSubjects.System, e.Message, e);
                        }
                        break;
                    case "DsWAIRowSelForeColor":
                        try
                        { dsWAIRowSelForeColor = System.Drawing.ColorTranslator.FromHtml(reader.Value); }
                        catch (Exception e)
                        {
                            LogHelper.WriteDebug(LogSubjects.System, e.Message, e);
                        }
                        break;
                    case "DsWAIRowActBackColor":
                        try
                        { dsWAIRowActBackColor = System.Drawing.ColorTranslator.FromHtml(reader.Value); }
                        catch (Exception e)
                        {
                            LogHelper.WriteDebug(LogSubjects.System, e.Message, e);
                        }
                        break;
                    case "DsWAIRowActForeColor":
                        try
                        { dsWAIRowActForeColor = System.Drawing.ColorTranslator.FromHtml(reader.Value); }
                        catch (Exception e)
                        {
                            LogHelper.WriteDebug(LogSubjects.System, e.Message, e);
                        }
                        break;
                    case "DsWAICellActBackColor":
                        try
                        { dsWAICellActBackColor = System.Drawing.ColorTranslator.FromHtml(reader.Value); }
                        catch (Exception e)
                        {
                            LogHelper.WriteDebug(LogSubjects.System, e.Message, e);
                        }
                        break;
                    case "DsWAICellActForeColor":
                        try
                        { dsWAICellActForeColor = System.Drawing.ColorTranslator.FromHtml(reader.Value); }
                        catch (Exception e)
                        {
                            LogHelper.WriteDebug(LogSubjects.System, e.Message, e);
                        }
                        break;
                    // The logo URL and tooltip attributes go through their property setters, so
                    // any logic there runs during loading; the text is not validated here.
                    case "ProductLogoURL":
                        ProductLogoURL = reader.Value;
                        break;
                    case "ProductLogoTooltip":
                        ProductLogoTooltip = reader.Value;
                        break;
                    case "CustomLogoURL":
                        CustomLogoURL = reader.Value;
                        break;
                    case "CustomLogoTooltip":
                        CustomLogoTooltip = reader.Value;
                        break;
                    case "CustomLogoLocation":
                        {
                            CustomLogoLocation customLogoLocation;
                            // TryParse matches case-sensitively and never throws, so an unknown
                            // value is skipped silently without a log entry.
                            if (Enum.TryParse(reader.Value, out customLogoLocation))
                                CustomLogoLocation = customLogoLocation;
                        }
                        break;
                    case "CustomLogoFile":
                        // Only the file name is stored here. The image itself comes from a
                        // CustomLogo child element, if one is present.
                        customLogoFile = reader.Value;
                        break;
                    case "CustomLogoLinkedToHome":
                        try
                        { bCustomLogoLinkedToHome = XmlConvert.ToBoolean(reader.Value); }
                        catch (Exception e)
                        {
                            LogHelper.WriteDebug(LogSubjects.System, e.Message, e);
                        }
                        break;
                    case "ProductLogoLinkedToHome":
                        try
                        { bProductLogoLinkedToHome = XmlConvert.ToBoolean(reader.Value); }
                        catch (Exception e)
                        {
                            LogHelper.WriteDebug(LogSubjects.System, e.Message, e);
                        }
                        break;
                    case "ShowBmkTreeInMenu":
                        try
                        { bShowBmkTreeInMenu = XmlConvert.ToBoolean(reader.Value); }
                        catch (Exception e)
                        {
                            LogHelper.WriteDebug(LogSubjects.System, e.Message, e);
                        }
                        break;
                    // The bookmark tree flag and the current view bookmark tree flag are
                    // independent: each is read from its own attribute, and neither value implies
                    // the other here.
                    case "ShowCurrentViewBmkTreeInMenu":
                        try
                        { bShowCurrentViewBmkTreeInMenu = XmlConvert.ToBoolean(reader.Value); }
                        catch (Exception e)
                        {
                            LogHelper.WriteDebug(LogSubjects.System, e.Message, e);
                        }
                        break;
                    // Only the file name is stored; the expireLogo image itself is read later from
                    // the child element named by ExpireLogoTagName.
                    case "ExpireLogoFile":
                        expireLogoFile = reader.Value;
                        break;
                    // As with the expire logo, only the name is kept; loginLogo comes from the
                    // LoginLogoTagName element.
                    case "LoginLogoFile":
                        loginLogoFile = reader.Value;
                        break;
                    // Fallback font family names are stored as text, with no check that such a
                    // font is installed.
                    case "AppFallbackFontFamily1":
                        appFallbackFontFamily1 = reader.Value;
                        break;
                    case "AppFallbackFontFamily2":
                        appFallbackFontFamily2 = reader.Value;
                        break;
                    case "ActiveViewTabUnderlineColor":
                        {
                            // This case has no try/catch, so a colour that FromHtml rejects
                            // propagates out of ReadXml and leaves the remaining attributes and
                            // all child elements unread.
                            activeViewTabUnderlineColor = System.Drawing.ColorTranslator.FromHtml(reader.Value);
                        }
                        break;
                    case "ActiveViewTabForeColor":
                        {
                            // If this unguarded FromHtml throws, attributes handled earlier in the
                            // loop have already been written to their fields and stay written, so
                            // the scheme is left partly loaded.
                            activeViewTabForeColor = System.Drawing.ColorTranslator.FromHtml(reader.Value);
                        }
                        break;
                    // An empty value here does not throw: FromHtml gives Color.Empty, so the tab
                    // text colour is cleared rather than kept.
                    case "ViewTabForeColor":
                        {
                            viewTabForeColor = System.Drawing.ColorTranslator.FromHtml(reader.Value);
                        }
                        break;
                    // Unlike the neighbouring tab colours, the underline height is guarded: a bad
                    // number is logged and the old height stays.
                    case "ActiveViewTabUnderlineHeight":
                        {
                            try
                            { activeViewTabUnderlineHeight = int.Parse(reader.Value); }
                            catch (Exception e)
                            {
                                LogHelper.WriteDebug(LogSubjects.System, e.Message, e);
                            }

                        }
                        break;
                    case "ExplorerTreeNodeSelBackColor":
                        // Like the tab colours, these explorer and slide-in cases are unguarded,
                        // so a bad value ends the whole read instead of keeping a default.
                        explorerTreeNodeSelBackColor = System.Drawing.ColorTranslator.FromHtml(reader.Value);
                        break;
                    case "ExplorerTreeNodeSelHoverBackColor":
                        explorerTreeNodeSelHoverBackColor = System.Drawing.ColorTranslator.FromHtml(reader.Value);
                        break;
                    case "ExplorerTreeNodeSelForeColor":
                        explorerTreeNodeSelForeColor = System.Drawing.ColorTranslator.FromHtml(reader.Value);
                        break;
                    case "SlideInBackgroundColor":
                        // The slide-in colours are unguarded like the explorer colours, but an
                        // empty value still gives Color.Empty rather than an exception.
                        slideInBackgroundColor = System.Drawing.ColorTranslator.FromHtml(reader.Value);
                        break;
                    case "SlideInBorderColor":
                        slideInBorderColor = System.Drawing.ColorTranslator.FromHtml(reader.Value);
                        break;
                    case "SlideInBorderWidth":
                        // XmlConvert.ToInt32 does not depend on culture, unlike int.Parse
                        // elsewhere, and it throws on bad input with no catch here.
                        slideInBorderWidth = XmlConvert.ToInt32(reader.Value);
                        break;
                    case "ShowNotch":
                        // An empty ShowNotch value leaves slideInMode unchanged. If the value is
                        // non-empty but not a valid XML boolean, ToBoolean throws and nothing here
                        // catches it.
                        if (!string.IsNullOrEmpty(reader.Value))
                        {
                            // Either value gives SlideIn. Because ShowNotch and
                            // SlideInMode both write slideInMode, whichever attribute comes later
                            // in the document wins.
                            var showNotch = XmlConvert.ToBoolean(reader.Value);
                            slideInMode = SlideInToolbarMode.SlideIn;
                        }
                        break;
                    case "SlideInMode":
                        {
                            // Enum.TryParse also accepts numeric text, so "9" succeeds and stores
                            // a value that may name no member.
                            SlideInToolbarMode sliderinToolbarMode;
                            // An unrecognised mode is skipped silently, so the value from
                            // ShowNotch, or the previous one, stays in place.
                            if (Enum.TryParse(reader.Value, out sliderinToolbarMode))
                                slideInMode = sliderinToolbarMode;
                        }
                        break;
                    case "PreventInplaceEditing":
                        // Assigns through the property. The nullable result lets the scheme hold
                        // "unset" as well as true or false.
                        PreventInplaceEditing = XmlSerializableUtils.GetNullableBool(reader.Value);
                        break;
                    case "MainToolbarReducedHeight":
                        try
                        { bMainToolbarReducedHeight = XmlConvert.ToBoolean(reader.Value); }
                        catch (Exception e)
                        {
                            LogHelper.WriteDebug(LogSubjects.System, e.Message, e);
                        }
                        break;
                    // Enum.Parse is called without ignoreCase, so "icon" throws and is logged
                    // while "Icon" is accepted. A number such as "5" parses even though no member
                    // has that value.
                    case "GanttRowHeaderStyle":
                        try
                        { GanttRowHeaderStyle = (GanttRowHeaderStyling)(Enum.Parse(typeof(GanttRowHeaderStyling), reader.Value)); }
                        catch (Exception e)
                        {
                            LogHelper.WriteDebug(LogSubjects.System, e.Message, e);
                        }
                        break;

                    default:
                        // Every attribute not matched above is passed here, including names this
                        // method does not handle at all. The reader is still on the current
                        // attribute when the call is made.
                        Read_103_to_104_AssWinAttributes(reader); 
                        break;
                }
            }
            // Moves the reader back from the last attribute to the element itself. IsEmptyElement
            // and Read both depend on the reader being on the element.
            reader.MoveToElement();

            // A self-closing element has no children and no end tag, so reading further would
            // consume the siblings that follow it.
            if (reader.IsEmptyElement)
                return;

            // Nodes
            while (reader.Read())
            {
                // Text, whitespace, comment and other node kinds have no case here and are passed
                // over. When Read returns false at the end of the input, the loop ends and the
                // method returns without error.
                switch (reader.NodeType)
                {
                    // A child element with no case below is passed over cleanly only if it is
                    // self-closing. If it has content, the loop walks into it and returns on the
                    // first end tag it meets inside or at the end of that element, so later
                    // siblings are not read.
                    case XmlNodeType.Element:
                        // Matched by exact, case-sensitive name, so "appfont" does not reach the
                        // AppFont case.
                        String value = reader.Name;
                        switch (value)
                        {
                            case "AppFont":
                                // The size is forced to 12 after reading, so any size stored in
                                // the XML is always discarded.
                                appFont.ReadXml(reader);
                                appFont.Size = 12F;
                                break;

                            case CustomLogoTagName:
                                // The logo read from this element replaces the placeholder that
                                // was set up at the start of the method.
                                customLogo = ReadLogoImageXml(reader, CustomLogoTagName);
                                break;

                            // Replaces expireLogo with the object ReadLogoImageXml returns, rather
                            // than updating the previous one.
                            case ExpireLogoTagName:
                                expireLogo = ReadLogoImageXml(reader, ExpireLogoTagName);
                                break;

                            case LoginLogoTagName:
                                loginLogo = ReadLogoImageXml(reader, LoginLogoTagName);
                                break;

                            case "IxviDexInfo":
                                // A new techInfo is created each time, so if the element appears
                                // more than once, only the last occurrence is kept.
                                techInfo = new IxviDexInfo(false, true);
                                techInfo.ReadXml(reader);
                                break;

                            // The tag names here, including misspellings such as
                            // "EditorRenderingOptioins", must match the persisted XML exactly.
                            // Correcting the spelling would stop existing files from loading these
                            // settings.
                            case "EditorRenderingOptioins":
                                editorStyle.ReadXml(reader);
                                break;

                            case "UsageTermsAknowledgement":
                                // Like the editor options, this object is updated in place, so the
                                // scheme keeps the same instance.
                                usageTermsAknowledgementOptions.ReadXml(reader);
                                break;



                            case "VisualSelectionLayout":
                                MatrixVisualSelectionLayout.ReadXml(reader);
                                break;

                            case "VoiceRecorderFeedbackBar":
                                voiceRecorderFeedbackBarOptions.ReadXml(reader);
                                break;

                            case "DatasetHeaderStyle":
                                // The dataset header, data security info and cockpit behaviour
                                // objects are also read in place, unlike the kinds further down
                                // that build a new object for each element.
                                datasetHeaderSkin.ReadXml(reader);
                                break;

                            case "GanttTimeMarkerStyle":
                                {
                                    // Month is only the starting type. ReadXml sets the real Type,
                                    // and that type decides which of the three fields receives the
                                    // style. A type not listed here is read and then dropped.
                                    GanttTimeMarkerStyle ganttTMStyle = new GanttTimeMarkerStyle(GanttTimeMarkerStyle.StyleType.Month);
                                    ganttTMStyle.ReadXml(reader);
                                    // A style read with Type Quarter goes to ganttQuarterStyle. A
                                    // second Quarter element replaces the first.
                                    switch (ganttTMStyle.Type)
                                    {
                                        case GanttTimeMarkerStyle.StyleType.Month:
                                            ganttMonthStyle = ganttTMStyle;
                                            break;
                                        case GanttTimeMarkerStyle.StyleType.Quarter:
                                            ganttQuarterStyle = ganttTMStyle;
                                            break;
                                        case GanttTimeMarkerStyle.StyleType.Year:
                                            ganttYearStyle = ganttTMStyle;
                                            break;
                                    }
                                }
                                break;

                            case "ThirdPartyServiceDataSecurityInfoStyle":
                                thirdPartyServiceDataSecurityInfoSkin.ReadXml(reader);
                                break;

                            case "CockpitContainedObjectsBehaviour":
                                cockpitContObjsBehaviour.ReadXml(reader);
                                break;

                            case "ControlStyle":
                                {
                                    // Each ControlStyle element gets its own AlfaControlStyle,
                                    // which is handed to the Set method of the chosen skin rather
                                    // than stored itself.
                                    AlfaControlStyle styleCtrl = new AlfaControlStyle();

                                    styleCtrl.ReadXml(reader);

                                    // Styles are told apart by their short Name. Any name other
                                    // than the three listed, including an empty one, is merged
                                    // into commonContainerSkin.
                                    switch (styleCtrl.Name)
                                    {
                                        case "pbs":
                                            primaryButtonSkin.Set(styleCtrl);
                                            break;

                                        // Names are matched case-sensitively, so "SBS" is not
                                        // taken as the secondary button skin and goes to
                                        // commonContainerSkin.
                                        case "sbs":
                                            secondaryButtonSkin.Set(styleCtrl);
                                            break;

                                        case "vcs":
                                            viewControlsSkin.Set(styleCtrl);
                                            break;

                                        default:
                                            commonContainerSkin.Set(styleCtrl);
                                            break;
                                    }
                                }
                                break;

                            // The tag is matched in capitals only.
                            // PresentationToolbarStyle.ReadXml parses its Type attribute without a
                            // guard, so a toolbar element that lacks Type throws out of this
                            // method and ends the load.
                            case "PRESENTATIONTOOLBARSTYLE":
                                {
                                    // The Presentation type passed here is replaced by whatever
                                    // Type the element names, so it does not decide where the
                                    // style goes.
                                    PresentationToolbarStyle presStyle = new PresentationToolbarStyle(PresentationToolbarStyle.ToolbarType.Presentation);
                                    presStyle.ReadXml(reader);
                                    switch (presStyle.Type)
                                    {
                                        case PresentationToolbarStyle.ToolbarType.Presentation:
                                            presObjectToolbarStyle = presStyle;
                                            break;
                                        case PresentationToolbarStyle.ToolbarType.Profile:
                                            // A toolbar type not handled here is parsed and then
                                            // discarded.
                                            objectPrifileToolbarStyle = presStyle;
                                            break;
                                    }
                                }
                                break;

                            case "AutomatedHelpWindowSkin":
                                {
                                    // Default is only the starting value. WinClass after ReadXml
                                    // decides the target field, and a class that is not listed
                                    // here is parsed but never stored.
                                    AutomatedHelpWindowSkin ahwSkin = new AutomatedHelpWindowSkin(AutomatedWinSkinType.Default);
                                    ahwSkin.ReadXml(reader);
                                    // A skin with WinClass ChatBot lands in chatBotSkin.
                                    // ExternalVirtualAgentSkin returns the ChatBotSkin property
                                    // rather than a skin of its own.
                                    switch (ahwSkin.WinClass)
                                    {
                                        case AutomatedWinSkinType.AutomatedHelpAssistant:
                                            assistantSkin = ahwSkin;
                                            break;
                                        case AutomatedWinSkinType.ChatBot:
                                            chatBotSkin = ahwSkin;
                                            break;
                                        case AutomatedWinSkinType.HelpBot:
                                            helpBotSkin = ahwSkin;
                                            break;
                                        case AutomatedWinSkinType.EventFeedback:
                                            eventFeedbackSkin = ahwSkin;
                                            break;
                                        case AutomatedWinSkinType.TeamsCollaborationPanel:
                                            teamsCollaborationPanelSkin = ahwSkin;
                                            break;
                                        case AutomatedWinSkinType.MyLastEventFeedbackBot:
                                            myLastEventFeedbackBotSkin = ahwSkin;
                                            break;
                                        case AutomatedWinSkinType.CheckFeedbackObject:
                                            checkFeedbackObjectSkin = ahwSkin;
                                            break;
                                        case AutomatedWinSkinType.FeedbackBot:
                                            feedbackBotSkin = ahwSkin;
                                            break;
                                        case AutomatedWinSkinType.BroadcastMessage:
                                            broadcastMessageSkin = ahwSkin;
                                            break;
                                        case AutomatedWinSkinType.QualityWidget:
                                            qualityWidgetSkin = ahwSkin;
                                            break;
                                        case AutomatedWinSkinType.GuidedNavigation:
                                            guidedNavigationSkin = ahwSkin;
                                            break;
                                        case AutomatedWinSkinType.CommunityFeedback:
                                            communityFeedbackSkin = ahwSkin;
                                            break;
                                    }
                                }
                                break;
                            case "LightWeightTextWindowSkin":
                                {
                                    LightWeightTextWindowSkin lwSkin = new LightWeightTextWindowSkin(LightWeightTextWindowSkin.WinRole.Unknown);
                                    lwSkin.ReadXml(reader);
                                    // Only the ControlHint role is kept. Skins with any other role
                                    // are read, which advances the reader, and then discarded.
                                    if (lwSkin.Role == LightWeightTextWindowSkin.WinRole.ControlHint)
                                        controlHintLWSkin = lwSkin;
                                }
                                break;
                            case "GSFontStyle":
                                {
                                    // Each GSFontStyle element yields a new object, and its Name
                                    // is compared case-sensitively against the six names below.
                                    GSFontStyle fSkin = new GSFontStyle();
                                    fSkin.ReadXml(reader);
                                    // A font style whose name is not in this list is parsed but
                                    // not stored.
                                    switch (fSkin.Name)
                                    {
                                        case "ValueControlCaptionFontStyle":
                                            valueControlCaptionFontStyle = fSkin;
                                            break;
                                        case "AttributesGroupCaptionFontStyle":
                                            attributesGroupCaptionFontStyle = fSkin;
                                            break;
                                        case "HlpCtrlCaptionFontStyle":
                                            hlpCtrlCaptionFontStyle = fSkin;
                                            break;
                                        case "PreviewPropCaptionFontStyle":
                                            previewPropCaptionFontStyle = fSkin;
                                            break;
                                        case "FlPnlPresCaptionFontStyle":
                                            flPnlPresCaptionFontStyle = fSkin;
                                            break;
                                        case "WorkspaceCaptionFontStyle":
                                            workspaceCaptionFontStyle = fSkin;
                                            break;
                                    }
                                }
                                break;
                            case "AutomatedHelpWindowPos":
                                {
                                    AutomatedHelpWindowPos ahwPos =
                                        new AutomatedHelpWindowPos(AutomatedHelpOwner.Default);

                                    // If EntityClass is still Default after ReadXml, the position
                                    // goes to automatedHelpWinPosDefault, so the starting value
                                    // also serves as that case.
                                    ahwPos.ReadXml(reader);

                                    // The owner read from the XML picks the field, and the last
                                    // element read for a given owner replaces any earlier one.
                                    // Owners without a case are dropped.
                                    switch (ahwPos.EntityClass)
                                    {
                                        case AutomatedHelpOwner.Default:
                                            automatedHelpWinPosDefault = ahwPos;
                                            break;
                                        case AutomatedHelpOwner.UserProfile:
                                            automatedHelpWinPosUserProfile = ahwPos;
                                            break;
                                        case AutomatedHelpOwner.GuidePage:
                                            automatedHelpWinPosGuidePage = ahwPos;
                                            break;
                                        case AutomatedHelpOwner.GuideViewPanel:
                                            automatedHelpWinPosGuideViewPanel = ahwPos;
                                            break;
                                        case AutomatedHelpOwner.GuideView:
                                            automatedHelpWinPosGuideView = ahwPos;
                                            break;
                                        case AutomatedHelpOwner.BusinessFunction:
                                            automatedHelpWinPosBusinessFunction = ahwPos;
                                            break;
                                        case AutomatedHelpOwner.ObjectView:
                                            automatedHelpWinPosObjectView = ahwPos;
                                            break;
                                        case AutomatedHelpOwner.Cockpit:
                                            automatedHelpWinPosCockpit = ahwPos;
                                            break;
                                        case AutomatedHelpOwner.Editor:
                                            automatedHelpWinPosEditor = ahwPos;
                                            break;
                                        case AutomatedHelpOwner.Wizard:
                                            automatedHelpWinPosWizard = ahwPos;
                                            break;
                                        case AutomatedHelpOwner.EventFeedback:
                                            eventFeedbackWinPosWizard = ahwPos;
                                            break;
                                        case AutomatedHelpOwner.CheckFeedbackObject:
                                            checkFeedbackObjectPosWizard = ahwPos;
                                            break;
                                        case AutomatedHelpOwner.WizardStep:
                                            // WizardStep and GraphicView both write
                                            // automatedHelpWinPosGraphicView, so whichever of the
                                            // two comes later in the document decides that
                                            // position.
                                            automatedHelpWinPosGraphicView = ahwPos;
                                            break;
                                        case AutomatedHelpOwner.Report:
                                            automatedHelpWinPosReport = ahwPos;
                                            break;
                                        case AutomatedHelpOwner.GraphicView:
                                            automatedHelpWinPosGraphicView = ahwPos;
                                            break;
                                        case AutomatedHelpOwner.ChatBot:
                                            automatedHelpWinPosChatBot = ahwPos;
                                            break;
                                        case AutomatedHelpOwner.HelpBot:
                                            automatedHelpWinPosHelpBot = ahwPos;
                                            break;
                                        case AutomatedHelpOwner.FeedbackBot:
                                            automatedHelpWinPosFeedbackBot = ahwPos;
                                            break;
                                        case AutomatedHelpOwner.BroadcastMessage:
                                            automatedHelpWinPosBrodcastMessge = ahwPos;
                                            break;
                                        case AutomatedHelpOwner.MyLastEventFeedbackBot:
                                            automatedHelpWinPosMyLastEventFeedbackBot = ahwPos;
                                            break;
                                        case AutomatedHelpOwner.GuidedNavigation:
                                            automatedHelpWinPosguidedNavigation = ahwPos;
                                            break;
                                    }
                                }
                                break;
                            case "WinCaptStyles":
                                {
                                    // WinCaptStyles, ChatbotOptionStyles and TabBottomPaddings are
                                    // read in place on their existing objects.
                                    winCaptStyles.ReadXml(reader);
                                }
                                break;
                            case "ChatbotOptionStyles":
                                {
                                    chatBotOptStyles.ReadXml(reader);
                                }
                                break;
                            case "TabBottomPaddings":
                                {
                                    tabBottomPaddings.ReadXml(reader);
                                }
                                break;
                            case "GlobalSearchStyleSetting":
                                {
                                    globalSearchStyle.ReadXml(reader);
                                }
                                break;
                        }
                        // Leaves only the inner switch; the while loop then reads the next node.
                        break;
                    // The first EndElement met at this level belongs to the scheme itself.
                    // Returning here leaves the reader on that end tag, so that the caller can
                    // continue from there.
                    case XmlNodeType.EndElement:
                        return;
                }
            }
        }

    }
}
