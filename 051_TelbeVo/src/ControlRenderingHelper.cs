/*
 * Renders recurring pieces of the web presentation layer: presence icons with chat links, file
 * download dialogs, input placeholder texts, navigation query strings, app-link spans and images,
 * and HTML trees built from SVG element models. Most methods either attach new child controls
 * under a given parent control or queue client script on a content provider through
 * AddContentObject. Both navigation-link builders follow the same path: resolve a view type, build
 * a query string, append extra parameters, encrypt it when the application's URL security mode is
 * High, then put the prefix in front. A private query key is added to URLs by one method, tested
 * by another and stripped by a third before the browser URL is replaced.
 */
using System;
using System.Drawing;
using ZendeLin;
using PrideRen;
using QuanoLix;
using AlfaCore;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Web;
using System.Linq;
using System.Xml.Serialization;
using System.IO;
using PrideRen.Html;
using QuanoLix.Utilities;

namespace TelbeVo
{
	/// <summary>
	/// All members are static and the only shared data are two string constants, so no call depends
	/// on an earlier one except where a method calls another one directly.
	/// </summary>
	public static class ControlRenderingHelper
	{
        #region Constants

        /// <summary>
        /// Query-string key written by AddSessionExpiredUrlParam, tested by
        /// HasSessionExpiredUrlParam and removed by RemoveSessionExpiredUrlParam; changing it means
        /// URLs that already carry the old key are no longer recognised or stripped.
        /// </summary>
        private const string SessionExpParamName = "_sess_exp_par";

        #endregion

        #region Public methods
        /// <summary>
        /// Attribute name for filling tip.
        /// </summary>
        public const string FillingTipAttributeName = "pointer-events";

        /// <summary>
        /// Create a skype field (image with hyperlink)
        /// </summary>
        /// <param name="parent">the web control where created</param>
        /// <param name="toSkypeId">Skype id</param>
        /// <param name="toUserReference">user reference</param>
        /// <param name="bIsTeams">is MS teams</param>
        /// <returns>The skype object created</returns>
        public static GenericControl CreateSkypeImage(GenericControl parent, string toSkypeId, string toUserReference, bool bIsTeams = false)
        {
            // Builds a span, an anchor inside it and an image inside the anchor, all attached
            // under parent, and returns the anchor rather than the span; the span stays attached
            // to parent either way.
            bool showSkype = false;
            string defaultIconName = "skype_unknown";
            // defaultIconPath is used when the gallery lookup for imgSrc yields an empty path, and
            // it is also written to the presence_unknown attribute further down.
            string defaultIconPath = AlfaRunTimeEnv.GetGalleryIconFullPath(defaultIconName, AlfaIconType.Unknown);

            string presenceIconName = string.Format("skype_{0}", "unknown");
            string imgSrc = AlfaRunTimeEnv.GetGalleryIconFullPath(presenceIconName, AlfaIconType.Unknown);
            if (string.IsNullOrEmpty(imgSrc)) imgSrc = defaultIconPath;
            // The outer span gets a Teams or Skype class depending on bIsTeams and starts with
            // visibility hidden; nothing in this method changes that.
            GenericControl spSkype_presence_div = parent.CreateControl("span");
            if (!bIsTeams) spSkype_presence_div.AddClass("skype_presence_div");
            else spSkype_presence_div.AddClass("teams_presence_div");
            spSkype_presence_div.Style["visibility"] = "hidden";
            GenericControl aSkype_presence_link = spSkype_presence_div.CreateControl("a");
            // Both variants build the href from the same "sip:" scheme and toSkypeId; only the CSS
            // classes and the tooltip wording differ between them.
            if (!bIsTeams)
            {
                aSkype_presence_link.AddClass("skype_presence_link");
                aSkype_presence_link.Attributes["href"] = "sip:" + toSkypeId;
            }
            else
            {
                aSkype_presence_link.AddClass("teams_presence_link");
                aSkype_presence_link.Attributes["href"] = "sip:" + toSkypeId;
            }
            GenericControl imgSkype_presence = aSkype_presence_link.CreateControl("img");
            imgSkype_presence.Attributes["src"] = imgSrc;
            // The image is sized 22 by 22 pixels with an 8 pixel left margin; when it is hidden
            // below, its width is also reset to 0 so it takes no horizontal space.
            imgSkype_presence.Style["width"] = "22px";
            imgSkype_presence.Style["height"] = "22px";
            imgSkype_presence.Style["margin-left"] = "8px";
            if (!showSkype)
            {
                imgSkype_presence.Style["visibility"] = "hidden";
                imgSkype_presence.Style["width"] = "0";
            }
            else imgSkype_presence.Style["visibility"] = "visible";
            if (!bIsTeams)
            {
                imgSkype_presence.AddClass("skype_presence");
            }
            else
            {
                imgSkype_presence.AddClass("teams_presence");
            }
            // The image carries the chat id and the user reference as attributes, next to the
            // label and icon attributes added below.
            imgSkype_presence.Attributes["contactId"] = toSkypeId;
            imgSkype_presence.Attributes["contactGUID"] = toUserReference;
            if (!bIsTeams) imgSkype_presence.Attributes["tooltip1"] = Tr.Translate("Click to start Skype chat with:");
            else imgSkype_presence.Attributes["tooltip1"] = Tr.Translate("Click to start MS Teams chat with: ");
            // Each presence_<state>_Tr attribute holds Tr.Translate("presence"), one space, and
            // Tr.Translate of the state name, so "presence" and "Busy" are combined as two
            // separately passed words.
            imgSkype_presence.Attributes["presence_online_Tr"] = Tr.Translate("presence") + " " + Tr.Translate("Online");
            imgSkype_presence.Attributes["presence_available_Tr"] = Tr.Translate("presence") + " " + Tr.Translate("Available");
            imgSkype_presence.Attributes["presence_offline_Tr"] = Tr.Translate("presence") + " " + Tr.Translate("Offline");
            imgSkype_presence.Attributes["presence_hidden_Tr"] = Tr.Translate("presence") + " " + Tr.Translate("Hidden");
            imgSkype_presence.Attributes["presence_busy_Tr"] = Tr.Translate("presence") + " " + Tr.Translate("Busy");
            imgSkype_presence.Attributes["presence_idle_Tr"] = Tr.Translate("presence") + " " + Tr.Translate("Idle");
            imgSkype_presence.Attributes["presence_idlebusy_Tr"] = Tr.Translate("presence") + " " + Tr.Translate("IdleBusy");
            imgSkype_presence.Attributes["presence_idleonline_Tr"] = Tr.Translate("presence") + " " + Tr.Translate("IdleOnline");
            imgSkype_presence.Attributes["presence_none_Tr"] = Tr.Translate("presence") + " " + Tr.Translate("None");
            imgSkype_presence.Attributes["presence_berightback_Tr"] = Tr.Translate("presence") + " " + Tr.Translate("BeRightBack");
            imgSkype_presence.Attributes["presence_away_Tr"] = Tr.Translate("presence") + " " + Tr.Translate("Away");
            imgSkype_presence.Attributes["presence_donotdisturb_Tr"] = Tr.Translate("presence") + " " + Tr.Translate("DoNotDisturb");
            imgSkype_presence.Attributes["presence_unknown_Tr"] = Tr.Translate("presence") + " " + Tr.Translate("Unknown");
            imgSkype_presence.Attributes["aVarName"] = "_navigatorDiv";
            imgSkype_presence.Attributes["presence_unknown"] = defaultIconPath;
            // The tooltip is built for the "Unknown" state: the chat prompt, a space, toSkypeId,
            // then the presence word and state in parentheses, e.g. id "abc" gives "<prompt> abc
            // (<presence> <Unknown>)".
            string presence = "Unknown";
            if (!bIsTeams) imgSkype_presence.Tooltip = Tr.Translate("Click to start Skype chat with:") + " " + toSkypeId + " (" + Tr.Translate("presence") + " " + Tr.Translate(presence) + ")";
            else imgSkype_presence.Tooltip = Tr.Translate("Click to start MS Teams chat with:") + " " + toSkypeId + " (" + Tr.Translate("presence") + " " + Tr.Translate(presence) + ")";

            // Icon paths per state follow; these keys use hyphenated state names such as
            // presence_do-not-disturb and presence_be-right-back, while the label keys above use
            // joined names such as presence_donotdisturb_Tr, so renaming one set leaves the other
            // unchanged.
            string imgpath = AlfaRunTimeEnv.GetGalleryIconFullPath("skype_online", AlfaIconType.Unknown);
            imgSkype_presence.Attributes["presence_available"] = imgpath;
            imgpath = AlfaRunTimeEnv.GetGalleryIconFullPath("skype_busy", AlfaIconType.Unknown);
            imgSkype_presence.Attributes["presence_busy"] = imgpath;
            imgpath = AlfaRunTimeEnv.GetGalleryIconFullPath("skype_away", AlfaIconType.Unknown);
            imgSkype_presence.Attributes["presence_away"] = imgpath;
            imgpath = AlfaRunTimeEnv.GetGalleryIconFullPath("skype_do-not-disturb", AlfaIconType.Unknown);
            imgSkype_presence.Attributes["presence_do-not-disturb"] = imgpath;
            imgpath = AlfaRunTimeEnv.GetGalleryIconFullPath("skype_offline", AlfaIconType.Unknown);
            imgSkype_presence.Attributes["presence_offline"] = imgpath;
            imgpath = AlfaRunTimeEnv.GetGalleryIconFullPath("skype_idle", AlfaIconType.Unknown);
            imgSkype_presence.Attributes["presence_idle"] = imgpath;
            imgpath = AlfaRunTimeEnv.GetGalleryIconFullPath("skype_idlebusy", AlfaIconType.Unknown);
            imgSkype_presence.Attributes["presence_idlebusy"] = imgpath;
            imgpath = AlfaRunTimeEnv.GetGalleryIconFullPath("skype_idleonline", AlfaIconType.Unknown);
            imgSkype_presence.Attributes["presence_idleonline"] = imgpath;
            imgpath = AlfaRunTimeEnv.GetGalleryIconFullPath("skype_none", AlfaIconType.Unknown);
            imgSkype_presence.Attributes["presence_none"] = imgpath;
            imgpath = AlfaRunTimeEnv.GetGalleryIconFullPath("skype_be-right-back", AlfaIconType.Unknown);
            imgSkype_presence.Attributes["presence_be-right-back"] = imgpath;
            imgpath = AlfaRunTimeEnv.GetGalleryIconFullPath("skype_hidden", AlfaIconType.Unknown);
            imgSkype_presence.Attributes["presence_hidden"] = imgpath;
            imgpath = AlfaRunTimeEnv.GetGalleryIconFullPath("skype_unknown", AlfaIconType.Unknown);
            imgSkype_presence.Attributes["presence_unknown"] = imgpath;
            return aSkype_presence_link;
        }

        /// <summary>
        /// Creates the download form.
        /// </summary>
        /// <param name="aContentProvider">The content provider.</param>
        /// <param name="aRelativeFileName">Name of the relative file.</param>
        /// <param name="aTargetFileName">Name of the target file.</param>
        /// <param name="aComments">The comments.</param>
        public static void CreateDownloadForm(IContentProvider aContentProvider, string aRelativeFileName, string aTargetFileName, string aComments)
        {
            // aTargetFileName must be non-null because Contains is called on it; every space
            // becomes an underscore, e.g. "Sales report.xlsx" becomes "Sales_report.xlsx".
            if (aTargetFileName.Contains(' '))
                aTargetFileName = aTargetFileName.Replace(' ', '_');
            FileDownloadForm form = new FileDownloadForm(aContentProvider, aRelativeFileName, aTargetFileName, aComments);
            // The tab index equals (ModalLevel + 2) * 3000: ModalLevel 0 gives 6000 and ModalLevel
            // 1 gives 9000, so each modal depth starts 3000 higher than the one below.
            form.TabIndex = (aContentProvider.PresentationManager.ModalLevel + 1) * 3000 + 3000;
            // Content is created before ShowDialog so the form is fully built when it is handed to
            // the modal dialog.
            form.CreateContent(true);
            ModalDialogForm.ShowDialog(aContentProvider, form);
        }

        /// <summary>
        /// Prepares the file for download.
        /// </summary>
        /// <param name="aContentProvider">The content provider.</param>
        /// <param name="aRealFilePath">real path of the file being downloads</param>
        /// <param name="aTargetFileName">Name of the target file.</param>
        /// <param name="aComments">The comments.</param>
        public static void PrepareFileDownload(IContentProvider aContentProvider, string aRealFilePath, string aTargetFileName, string aComments)
        {
            // aRealFilePathToUse tracks where the file lives after the optional rename; every
            // later step reads it instead of aRealFilePath.
            string aRealFilePathToUse = aRealFilePath;

            string targetFileNameNoExt = Path.GetFileNameWithoutExtension(aRealFilePath);
            string cleanTargetFileNameNoExt = DownloadManager.VetFileNameForWeb(targetFileNameNoExt);

            // Only the name without extension is vetted; when DownloadManager.VetFileNameForWeb
            // changes it, the file is moved inside the same directory to the vetted name plus the
            // original extension.
            if (targetFileNameNoExt != cleanTargetFileNameNoExt)
            {
                string directoryPath = Path.GetDirectoryName(aRealFilePath);
                aRealFilePathToUse = Path.Combine(directoryPath, cleanTargetFileNameNoExt + Path.GetExtension(aRealFilePath));
                // Any file already at the destination is deleted first because File.Move throws
                // when the destination exists.
                File.Delete(aRealFilePathToUse);
                File.Move(aRealFilePath, aRealFilePathToUse);
            }
            FileInfo fInfo = new FileInfo(aRealFilePathToUse);
            // Empty arguments get defaults: the target name becomes the on-disk file name after
            // any rename, and the comments become a translated ready message.
            if (string.IsNullOrEmpty(aTargetFileName))
                aTargetFileName = fInfo.Name;
            if (string.IsNullOrEmpty(aComments))
                aComments = Tr.Translate("Export file is ready for download.");

            // Set by exactly one of the two branches below and then handed to CreateDownloadForm
            // as the relative file name.
            string relativeFilePath;
            // check if the embedded web server is being used
            if (aContentProvider.IsEmbeddedWebServer)
            {
                // create a folder for the download physical files
                string physicalTempPath = WebUtils.NormalizeFileName(Path.Combine(AlfaRunTimeEnv.TmpPhysicalPath, "Download", fInfo.Name));
                // copy export file to temporary path
                fInfo.CopyTo(physicalTempPath, true);
                // The file is copied into the temp Download folder, overwriting a file of the same
                // name, and the source is then deleted, so only the temp copy remains; fInfo.Name
                // is still usable afterwards because FileInfo takes it from the path.
                fInfo.Delete();

                // calculate the relative paths of the download generated file
                relativeFilePath = WebUtils.NormalizeFileName(Path.Combine(AlfaRunTimeEnv.TmpRelativePath, "Download", fInfo.Name));
            }
            else
            {
                // Outside the embedded server the file is not moved; the provider derives the
                // relative path from the file name and the target name.
                relativeFilePath =  aContentProvider.CreateStreamFilePath(fInfo.Name, aTargetFileName, true);
            }
            // create download form
            ControlRenderingHelper.CreateDownloadForm(aContentProvider, relativeFilePath, aTargetFileName, aComments);
        }

        /// <summary>
        /// Get text box placeholder
        /// </summary>
        /// <param name="aWebControl">generic control</param>
        /// <param name="aCtrl">Alfa control</param>
        /// <returns></returns>
        public static string GetTextPlaceholder(GenericControl aWebControl, AlfaControl aCtrl = null)
        {
            // Resolution order: the definition's own placeholder, used only for an enabled
            // control; then a text chosen by web control type; then, for a control whose Type is
            // "Edit", a value-type hint that replaces the type-based text.
            string ret = "";

            AlfaControlDef ctrlDef = null;
            // ctrlDef is non-null only when aCtrl is non-null, so every later aCtrl access guarded
            // by ctrlDef != null cannot meet a null aCtrl.
            if (aCtrl != null)
            {
                ctrlDef = aCtrl.ControlDef;
            }
            if (ctrlDef != null)
            {
              // A disabled control skips its configured placeholder and falls through to the
              // generic texts below.
              if (aCtrl.Enabled) ret = Tr.TranslateMM(aCtrl.ControlDef.Placeholder);
            }
            if (String.IsNullOrEmpty(ret))
            {
                if (aWebControl is Edit || aWebControl is EditDropdown || aWebControl is EditLookahead)  // Text box Placeholder
                {
                    // Caption text applies only to a plain Edit (not EditDropdown or
                    // EditLookahead) that is multi-line or wider than 200 and has a caption; e.g.
                    // a single-line Edit of width 150 gets "Type text".
                    if (ctrlDef != null && ((aWebControl is Edit && (((Edit)aWebControl).MultiLine || (ctrlDef.Width > 200)) && !string.IsNullOrEmpty(aCtrl.Caption))))
                        ret = string.Format(Tr.Translate("Type to define {0}."), aCtrl.Caption.CleanInvalidXmlChars());
                    else
                        ret = Tr.Translate("Type text");
                }
                else if (aWebControl is Combobox)  // Combo box Placeholder
                {
                    // The combo box text needs a definition and a non-empty caption; the caption
                    // is stripped of characters invalid in XML before it is formatted into the
                    // translated template.
                    if (ctrlDef != null && !string.IsNullOrEmpty(aCtrl.Caption))
                        ret = string.Format(Tr.Translate("Select {0}."), aCtrl.Caption.CleanInvalidXmlChars());
                    else
                        ret = Tr.Translate("Select");
                }
                else if (aWebControl is EditSearch)  // Search text box Placeholder
                {
                    ret = Tr.Translate("Type to search.");
                    // Width bands: 100 or less keeps the generic text, 101 to 199 names the
                    // caption, 200 or more adds "by name"; e.g. width 150 with caption "Customer"
                    // gives "Type to search Customer." before translation of the template.
                    if (ctrlDef != null && ctrlDef.Width > 100 && !string.IsNullOrEmpty(aCtrl.Caption))
                    {
                        if (ctrlDef.Width < 200)
                            ret = string.Format(Tr.Translate("Type to search {0}."), aCtrl.Caption.CleanInvalidXmlChars());
                        else
                            ret = string.Format(Tr.Translate("Type to search {0} by name."), aCtrl.Caption.CleanInvalidXmlChars());
                    }
                }
                else if (aWebControl is ColorPicker)  // Color picker textbox Placeholder
                    ret = Tr.Translate("Enter color.");
                else if (aWebControl is DatePickerHtmlControl)  // Date picker textbox Placeholder
                    ret = Tr.Translate("Enter date.");
                else if (aWebControl is FilePicker)  // File picker textbox Placeholder
                    ret = Tr.Translate("Select file.");
                else if (aWebControl is PicturePicker)  // Picture picker textbox Placeholder
                    ret = Tr.Translate("Select file.");
                // Search for numeric placeholders to preffer them.
                if (ctrlDef != null && aCtrl.Type == "Edit")
                {
                    // Because this sits inside the empty-placeholder branch, a configured
                    // placeholder is never replaced. The view reference gives the class, the class
                    // gives the property named by the definition, and a numeric property type
                    // selects the hint through GetPlaceholder; set records that, so the
                    // definition's own ValueType is consulted only when the class or property is
                    // missing or not numeric.
                    bool set = false;
                    AlfaReference typeRef = aCtrl.View.GetViewReference(aCtrl);
                    AlfaClass cls = aCtrl.View.ModelSource.FindClassById(typeRef.ClassId);
                    if (cls != null)
                    {
                        AlfaProperty prop = cls.GetProperty(ctrlDef.PropertyName);
                        if (prop != null && Utils.IsNumericType(prop.Type))
                        {
                            ret = GetPlaceholder(prop.Type);
                            set = true;
                        }
                    }
                    if (!set && ctrlDef != null && Utils.IsNumericType(ctrlDef.ValueType))
                        ret = GetPlaceholder(ctrlDef.ValueType);
                }
            }
            // An empty string comes back when nothing matched, e.g. a web control of an unlisted
            // type with no placeholder in its definition.
            return ret;
        }

        /// <summary>
        /// Maps a value type to an input hint: Date, Time, Integer, Real and Email have their own
        /// texts, and every other type gets "Type text".
        /// </summary>
        public static string GetPlaceholder(AlfaValueType aValueType)
        {
            string ret = "";
            switch (aValueType)
            {
                case AlfaValueType.Date:
                    ret = Tr.Translate("Enter date.");
                    break;
                case AlfaValueType.Time:
                    ret = Tr.Translate("Enter time.");
                    break;
                case AlfaValueType.Integer:
                    ret = Tr.Translate("Enter integer.");
                    break;
                case AlfaValueType.Real:
                    ret = Tr.Translate("Enter number.");
                    break;
                case AlfaValueType.Email:
                    ret = Tr.Translate("Enter email.");
                    break;
                default:
                    ret = Tr.Translate("Type text");
                    break;
            }
            return ret;
        }

        /// <summary>
        /// Returns client script text: the date picker's global script followed by one assignment
        /// per line that stores a gallery image path in a script variable, each path placed inside
        /// a double-quoted literal as it is.
        /// </summary>
        public static string GetGlobalScripts()
        {
            string ret = DatePickerHtmlControl.GetGlobalScript();

            ret += "wu.arUp = \"" + GenericControl.SysGalleryImagePaths.CaretUpGrey + "\";" + Environment.NewLine;
            ret += "wu.arDown = \"" + GenericControl.SysGalleryImagePaths.CaretDownGrey + "\";" + Environment.NewLine;
            ret += "wu.arLeft = \"" + GenericControl.SysGalleryImagePaths.CaretLeftGrey + "\";" + Environment.NewLine;
            ret += "wu.arRight = \"" + GenericControl.SysGalleryImagePaths.CaretRightGrey + "\";" + Environment.NewLine;
            ret += "wu.chkSign = \"" + GenericControl.SysGalleryImagePaths.CheckSignGrey + "\";" + Environment.NewLine;
            ret += "wu.closeCross = \"" + GenericControl.SysGalleryImagePaths.CloseCross + "\";" + Environment.NewLine;
            ret += "ObjectNavigator.prototype.docSignImg = \"" + AlfaRunTimeEnv.GetGalleryIconFullPath("DlDocWhite", AlfaIconType.Unknown) + "\";" + Environment.NewLine;
            return ret;
        }

        /// <summary>
        /// Builds the profile suffix for navigation links: "&amp;prf=" plus ProfileId, then
        /// "&amp;userref=" plus the user reference only when that reference is not empty; e.g.
        /// ProfileId 7 with an empty reference gives "&amp;prf=7".
        /// </summary>
        public static string GetLinkProfileParam(IContentProvider aContentProvider)
        {
            string param = "&prf=" + aContentProvider.ProfileId;
            if (!aContentProvider.ModelSource.User.Reference.IsEmpty)
                param += "&userref=" + aContentProvider.ModelSource.User.Reference.ToString();
            return param;
        }

        /// <summary>
        /// Returns "" for unhandled view types or on any exception. Url views return early as
        /// "?Navigate_ExternalUrl=" plus the view text with server variables applied, skipping the
        /// extra parameters, the profile suffix, encryption and aPrefix. For other types the suffix
        /// order is ContextArgs, tab, ro, glb, _externalVars_, then profile; in High URL security
        /// mode that whole query is encrypted, and aPrefix is added afterwards so it stays
        /// unencrypted.
        /// </summary>
        public static string CreateViewNavigationLink(IContentProvider aContentProvider, string aPrefix, PrideRen.AlfaActionInfo anInfo, int aNewTab, string aGlobals)
        {
            string link = "";
            try
            {
                string sView = anInfo.View;
                // ParseViewLink takes sView by reference, so the cases below use whatever text it
                // leaves there; BusinessFunction instead escapes the unparsed anInfo.View and uses
                // "0-0-0" as the reference.
                QuanoLix.AlfaViewType viewType = QuanoLix.AlfaObjectDef.ParseViewLink(ref sView);
                switch (viewType)
                {
                    case AlfaViewType.ObjectGraphView:
                        link = string.Format(AlfaHtmlOperation.GetNavigationParamPrefix(PresentationEventType.ShowObjGraphViewExe) + "{0}&View={1}", anInfo.Reference, Uri.EscapeDataString(sView));
                        break;
                    case AlfaViewType.ObjectView:
                        link = string.Format(AlfaHtmlOperation.GetNavigationParamPrefix(PresentationEventType.Navigate_OpenObjectView) + "{0}&View={1}", anInfo.Reference, Uri.EscapeDataString(sView));
                        break;
                    case AlfaViewType.Workflow:
                        link = string.Format(AlfaHtmlOperation.GetNavigationParamPrefix(PresentationEventType.ShowTaskExe) + "{0}&View={1}", anInfo.Reference, Uri.EscapeDataString(sView));
                        break;
                    case AlfaViewType.BusinessFunction:
                        link = string.Format(AlfaHtmlOperation.GetNavigationParamPrefix(PresentationEventType.ShowTaskExe) + "0-0-0&View={0}", Uri.EscapeDataString(anInfo.View));
                        break;
                    case AlfaViewType.Report:
                        link = string.Format(AlfaHtmlOperation.GetNavigationParamPrefix(PresentationEventType.Navigate_OpenReportView) + "{0}&View={1}", anInfo.Reference, Uri.EscapeDataString(sView));
                        break;
                    case AlfaViewType.GraphicView:
                        link = string.Format(AlfaHtmlOperation.GetNavigationParamPrefix(PresentationEventType.ShowGraphViewExe) + "{0}", Uri.EscapeDataString(sView));
                        break;
                    case AlfaViewType.SelectorView:
                        link = AlfaHtmlOperation.GetNavigationParamPrefix(PresentationEventType.ShowSearchExe) + Uri.EscapeDataString(sView);
                        break;
                    case AlfaViewType.Folder:
                        link = AlfaHtmlOperation.GetNavigationParamPrefix(PresentationEventType.ShowFolderViewExe) + Uri.EscapeDataString(sView);
                        break;
                    case AlfaViewType.Url:
                        link = aContentProvider.ModelSource.Alias.ServerOptions.ServerVars.ApplyTo(sView, false);
                        link = "?Navigate_ExternalUrl=" + link;
                        return link;
                }
                if (!string.IsNullOrEmpty(link))
                {
                    if (!string.IsNullOrEmpty(anInfo.Parameters))
                        link += "&ContextArgs=" + anInfo.Parameters;
                    // aNewTab 0 adds nothing; any other value is appended as its number, e.g. 2
                    // gives "&tab=2".
                    if (aNewTab != 0)
                        link += "&tab=" + aNewTab.ToString();
                    if (anInfo.ViewMode == AppViewMode.ReadOnly)
                        link += "&ro=1";
                    if (!string.IsNullOrEmpty(aGlobals))
                        link += "&glb=" + aGlobals;
                    // Local variables are serialized by ToString with "|" and "_del_" and then
                    // escaped as one value, so the "|" separator travels percent-encoded.
                    if (anInfo.LocalVars.Count > 0)
                        link += "&_externalVars_=" + Uri.EscapeDataString(anInfo.LocalVars.ToString("|", "_del_"));
                    link += GetLinkProfileParam(aContentProvider);
                    if (aContentProvider.App.UrlSecurityMode == UrlSecurityMode.High)
                    {
                        // The URL manager is fetched from the host service provider on each call;
                        // GetRequiredService throws when AlfaUrlManager is not registered, and the
                        // catch below then returns an empty link.
                        link = Microsoft.Extensions.DependencyInjection.ServiceProviderServiceExtensions.GetRequiredService<AlfaUrlManager>(AlfaRunTimeEnv.HostServiceProvider).EncryptUrlDataString(link);
                    }
                    link = aPrefix + link;
                }
            }
            catch
            {
                // Any failure, from view parsing to encryption, yields an empty link rather than a
                // partial one.
                link = "";
            }
            return link;
        }

        /// <summary>
        /// Add  link to Web Report
        /// </summary>
        /// <param name="aContentProvider">Content provider</param>
        /// <param name="aPrefix">Prefix</param>
        /// <param name="anInfo">action info</param>
        /// <param name="aNewTab">new tab</param>
        /// <returns>link</returns>
        public static string CreateReportNavigationLink(IContentProvider aContentProvider, string aPrefix, PrideRen.AlfaActionInfo anInfo, int aNewTab)
        {
            // anInfo.View is read as "name=value" pairs joined by "&": the View pair, matched
            // without regard to case, picks the view and every other pair becomes an external
            // variable "@name_del_value"; e.g. "View=Sales&Region=North" gives sView "Sales" and
            // the single variable "@Region_del_North".
            string link = "";
            try
            {
                AlfaStrArray parts = new AlfaStrArray(anInfo.View, '&');
                string sView = "";
                AlfaStrArray exVars = new AlfaStrArray();
                foreach (string part in parts)
                {
                    AlfaStrArray attValues = new AlfaStrArray(part, '=');
                    // Pairs that do not split into exactly two parts, such as "flag" or "a=b=c",
                    // are dropped; when View appears twice the last value wins.
                    if (attValues.Count != 2) continue;
                    if (attValues[0].Equals("View", StringComparison.InvariantCultureIgnoreCase))
                        sView = attValues[1];
                    else exVars.Add("@" + attValues[0] + "_del_" + attValues[1]);
                }
                // Without a View pair no link is built and "" is returned before any parsing of
                // the view.
                if (string.IsNullOrEmpty(sView))
                    return "";

                QuanoLix.AlfaViewType viewType = QuanoLix.AlfaObjectDef.ParseViewLink(ref sView);
                // Only six view types are handled; others leave link empty, so "" is returned.
                // Unlike CreateViewNavigationLink, no ContextArgs, ro, glb or profile parameters
                // are added, and GraphicView and SelectorView carry no reference.
                switch (viewType)
                {
                    case AlfaViewType.ObjectGraphView:
                        link = string.Format(AlfaHtmlOperation.GetNavigationParamPrefix(PresentationEventType.ShowObjGraphViewExe) + "{0}&View={1}", anInfo.Reference, Uri.EscapeDataString(sView));
                        break;
                    case AlfaViewType.Report:
                        link = string.Format(AlfaHtmlOperation.GetNavigationParamPrefix(PresentationEventType.Navigate_OpenReportView) + "{0}&View={1}", anInfo.Reference, Uri.EscapeDataString(sView));
                        break;
                    case AlfaViewType.ObjectView:
                        link = string.Format(AlfaHtmlOperation.GetNavigationParamPrefix(PresentationEventType.Navigate_OpenObjectView) + "{0}&View={1}", anInfo.Reference, Uri.EscapeDataString(sView));
                        break;
                    case AlfaViewType.Workflow:
                        link = string.Format(AlfaHtmlOperation.GetNavigationParamPrefix(PresentationEventType.ShowTaskExe) + "{0}&View={1}", anInfo.Reference, Uri.EscapeDataString(sView));
                        break;
                    case AlfaViewType.GraphicView:
                        link = AlfaHtmlOperation.GetNavigationParamPrefix(PresentationEventType.ShowGraphViewExe) + Uri.EscapeDataString(sView);
                        break;
                    case AlfaViewType.SelectorView:
                        link = AlfaHtmlOperation.GetNavigationParamPrefix(PresentationEventType.ShowSearchExe) + Uri.EscapeDataString(sView);
                        break;
                }
                if (!string.IsNullOrEmpty(link))
                {
                    if (aNewTab != 0)
                        link += "&tab=" + aNewTab.ToString();
                    if (exVars.Count > 0)
                        link += "&_externalVars_=" + Uri.EscapeDataString(exVars.ToString("|"));
                    if (aContentProvider.App.UrlSecurityMode == UrlSecurityMode.High)
                    {
                        link = Microsoft.Extensions.DependencyInjection.ServiceProviderServiceExtensions.GetRequiredService<AlfaUrlManager>(AlfaRunTimeEnv.HostServiceProvider).EncryptUrlDataString(link);
                    }
                    // As in CreateViewNavigationLink, the prefix is added after encryption so it
                    // stays readable.
                    link = aPrefix + link;
                }
            }
            catch
            {
                // Any exception during parsing, formatting or encryption returns "" instead of a
                // partial link.
                link = "";
            }
            return link;
        }

        /// <summary>
        /// Adds the remove session expired URL parameter scrip.
        /// </summary>
        /// <param name="anOwner">The an owner.</param>
        /// <param name="anUrl">An URL.</param>
        public static void AddRemoveSessionExpiredUrlParamScrip(IContentProvider anOwner, string anUrl)
        {
            // The marker is stripped first, then ReplaceUrl is queued with the cleaned URL, so the
            // replaced browser address no longer carries the key.
            anUrl = RemoveSessionExpiredUrlParam(anUrl);
            AddReplaceUrlScriptScrip(anOwner, anUrl);
        }

        /// <summary>
        /// Removes the session expired URL parameter.
        /// </summary>
        /// <param name="anUrl">An URL.</param>
        /// <returns></returns>
        private static string RemoveSessionExpiredUrlParam(string anUrl)
        {
            string result = anUrl;
            try
            {
                // The query is parsed into a collection, the key is removed and the remaining
                // parameters are re-serialized by the collection's ToString; if any step throws,
                // the empty catch returns the input unchanged.
                UriBuilder uribuider = new UriBuilder(anUrl);
                NameValueCollection qscoll = HttpUtility.ParseQueryString(uribuider.Query);
                qscoll.Remove(ControlRenderingHelper.SessionExpParamName);
                uribuider.Query = qscoll.ToString();
                result = uribuider.ToString();
            }
            catch
            {
            }
            return result;
        }

        /// <summary>
        /// Adds the replace URL script scrip.
        /// </summary>
        /// <param name="anOwner">The an owner.</param>
        /// <param name="anUrl">An URL.</param>
        public static void AddReplaceUrlScriptScrip(IContentProvider anOwner, string anUrl)
        {
            // JavaScriptStringEncode escapes quotes and backslashes so the URL stays inside the
            // double-quoted argument of ReplaceUrl.
            string script = string.Format("ReplaceUrl(\"{0}\");", HttpUtility.JavaScriptStringEncode(anUrl));
            // The script is queued on the content provider with an empty name and no object, the
            // same way AddPageCSSRules queues its script.
            anOwner.AddContentObject("", null, script);
        }
        /// <summary>
        /// Adds the session expired URL parameter.
        /// </summary>
        /// <param name="anUrl">An URL.</param>
        /// <returns></returns>
        public static string AddSessionExpiredUrlParam(string anUrl)
        {
            string result = anUrl;
            try
            {
                UriBuilder uribuider = new UriBuilder(anUrl);
                NameValueCollection qscoll = HttpUtility.ParseQueryString(uribuider.Query);
                // The indexer sets the key to "true", overwriting any existing value, so repeated
                // calls never add a second copy; e.g. a query "x=1" becomes
                // "x=1&_sess_exp_par=true". A URL that cannot be parsed is returned as given.
                qscoll[ControlRenderingHelper.SessionExpParamName] = "true";
                uribuider.Query = qscoll.ToString();
                result = uribuider.ToString();
            }
            catch
            {
            }
            return result;
        }

        /// <summary>
        /// Determines whether this instance has session expired URL parameter.
        /// </summary>
        /// <param name="anUrl">An URL.</param>
        /// <returns></returns>
        public static bool HasSessionExpiredUrlParam(string anUrl)
        {
            // Null or empty input is answered false without any parsing.
            if (anUrl.IsEmptyOrNull())
            {
                return false;
            }
            bool result = false;
            try
            {
                // Uri needs an absolute URL; a relative one throws and the empty catch leaves the
                // result false. Contains on AllKeys compares ordinally and with case, and only the
                // key's presence is checked, not its value.
                Uri uribuider = new Uri(anUrl);
                NameValueCollection qscoll = HttpUtility.ParseQueryString(uribuider.Query);
                result = qscoll.AllKeys.Contains(ControlRenderingHelper.SessionExpParamName);
            }
            catch
            {
            }
            return result;
        }

        /// <summary>
        /// Adds the page CSS rules.
        /// </summary>
        /// <param name="anOwner">The an owner.</param>
        /// <param name="rules">The rules.</param>
        public static void AddPageCSSRules(IContentProvider anOwner, string rules)
        {
            // The rules text is placed verbatim inside a double-quoted script literal, so callers
            // must pass text without unescaped double quotes or line breaks.
            anOwner.AddContentObject("", null, "AddCSSRules(\"runtime_styles\", \"" + rules + "\")");
        }

        /// <summary>
        /// Creates the application link.
        /// </summary>
        /// <param name="aParentControl">The a parent control.</param>
        /// <param name="ms">The ms.</param>
        /// <param name="appLinkTYpe">The application link t ype.</param>
        /// <param name="aViewName">Name of a view.</param>
        /// <param name="aRef">Base reference for link.</param>
        /// <param name="aText">A text.</param>
        /// <param name="bNewTab">flag specifying if activity must be oppened on new tab</param>
        /// <param name="linkArguments">Link arguments.</param>
        /// <param name="spanClass">span class</param>
        /// <returns></returns>
        public static GenericControl CreateAppLink(GenericControl aParentControl, AlfaModelSource ms, GPAppLinkType appLinkTYpe, string aViewName, AlfaReference aRef, string aText, bool bNewTab = true, string linkArguments = "", string spanClass = "sol_app_link")
        {
            // The link is built on a new project in High security mode; GraphicView,
            // BusinessFunction and Report keep their type and fill their own view field, while
            // every other type falls back to ObjectView.
            GPProject aGPProject = new GPProject();
            aGPProject.SecMode = UrlSecurityMode.High;
            GPAppLink aGppAppLink = new GPAppLink(aGPProject);
            if (appLinkTYpe == GPAppLinkType.GraphicView)
            {
                aGppAppLink.AppLinkType = appLinkTYpe;
                aGppAppLink.GraphicView = aViewName;
            }
            else if (appLinkTYpe == GPAppLinkType.BusinessFunction)
            {
                aGppAppLink.AppLinkType = appLinkTYpe;
                aGppAppLink.BusinessFunction = aViewName;
            }
            else if (appLinkTYpe == GPAppLinkType.Report)
            {
                aGppAppLink.AppLinkType = appLinkTYpe;
                aGppAppLink.Report = aViewName;
            }
            else
            {
                aGppAppLink.AppLinkType = GPAppLinkType.ObjectView;
                aGppAppLink.ObjectView = aViewName;
            }
            aGppAppLink.BaseRef = aRef.ToString();

            bool bEncoded = false;
            // bEncoded becomes true only when linkArguments is non-empty, and it is passed along
            // with the link to GetGPLinkAttributeValue.
            if (!string.IsNullOrEmpty(linkArguments))
            {
                aGppAppLink.Arguments = linkArguments;
                bEncoded = true;
            }

            string gpAppLinkAttValue = AlfaPresentationManager.GetGPLinkAttributeValue(aGppAppLink, bEncoded);
            string tabInstruction = "";
            // With bNewTab the handlers get an extra ", nt=true" argument; otherwise nothing is
            // appended to their argument list.
            if (bNewTab)
                tabInstruction = ", nt=true";

            // A null or empty spanClass falls back to "sol_app_link", so the span never gets a
            // blank class.
            if (string.IsNullOrEmpty(spanClass))
                spanClass = "sol_app_link";
            GenericControl sol_app_link_Ctrl = aParentControl.CreateControl("span");
            sol_app_link_Ctrl.ClassName = spanClass;
            // The text color is the GUI scheme's link color, converted to an HTML color string by
            // ColorTranslator.ToHtml.
            sol_app_link_Ctrl.Style["color"] = ColorTranslator.ToHtml(ms.GuiScheme.LinkForeColor);
            sol_app_link_Ctrl.Style["cursor"] = "pointer";
            // onclick and onkeydown call the guidePage handlers with the same link value and tab
            // instruction, the value enclosed in single quotes inside the script.
            sol_app_link_Ctrl.Attributes["onclick"] = "window.guidePage.AppLinkClicked('" + gpAppLinkAttValue + "', event" + tabInstruction + ")";
            sol_app_link_Ctrl.Attributes["onkeydown"] = "window.guidePage.AppLinkKeyDown(event, '" + gpAppLinkAttValue + "'" + tabInstruction + ")";
            sol_app_link_Ctrl.InnerText = aText;

            return sol_app_link_Ctrl;
        }

        /// <summary>
        /// Creates the application link image.
        /// </summary>
        /// <param name="aParentControl">The a parent control.</param>
        /// <param name="ms">The ms.</param>
        /// <param name="appLinkTYpe">The application link t ype.</param>
        /// <param name="aViewName">Name of a view.</param>
        /// <param name="aRef">Base reference for link.</param>
        /// <param name="aText">A text.</param>
        /// <param name="pathIco">The path ico.</param>
        /// <param name="bNewTab">flag specifying if activity must be oppened on new tab</param>
        /// <param name="linkArguments">Link arguments.</param>
        /// <returns></returns>
        public static GenericControl CreateAppLinkImg(GenericControl aParentControl, AlfaModelSource ms, GPAppLinkType appLinkTYpe, string aViewName, AlfaReference aRef, string aText, string pathIco, bool bNewTab = true, string linkArguments = "")
        {
            // The link is built exactly as in CreateAppLink, with the same type fallback to
            // ObjectView; only the rendered element differs.
            GPProject aGPProject = new GPProject();
            aGPProject.SecMode = UrlSecurityMode.High;
            GPAppLink aGppAppLink = new GPAppLink(aGPProject);
            if (appLinkTYpe == GPAppLinkType.GraphicView)
            {
                aGppAppLink.AppLinkType = appLinkTYpe;
                aGppAppLink.GraphicView = aViewName;
            }
            else if (appLinkTYpe == GPAppLinkType.BusinessFunction)
            {
                aGppAppLink.AppLinkType = appLinkTYpe;
                aGppAppLink.BusinessFunction = aViewName;
            }
            else if (appLinkTYpe == GPAppLinkType.Report)
            {
                aGppAppLink.AppLinkType = appLinkTYpe;
                aGppAppLink.Report = aViewName;
            }
            else
            {
                aGppAppLink.AppLinkType = GPAppLinkType.ObjectView;
                aGppAppLink.ObjectView = aViewName;
            }
            aGppAppLink.BaseRef = aRef.ToString();

            bool bEncoded = false;
            if (!string.IsNullOrEmpty(linkArguments))
            {
                aGppAppLink.Arguments = linkArguments;
                bEncoded = true;
            }

            GenericControl img = aParentControl.CreateControl("img");
            img.Attributes["align"] = "right";
            // The text is HTML-encoded for both alt and title, while the icon path goes into src
            // unchanged.
            img.Attributes["alt"] = HttpUtility.HtmlEncode(aText);
            img.Attributes["title"] = HttpUtility.HtmlEncode(aText);
            img.Attributes["src"] = pathIco;

            string gpAppLinkAttValue = AlfaPresentationManager.GetGPLinkAttributeValue(aGppAppLink, bEncoded);
            string tabInstruction = "";
            if (bNewTab)
                tabInstruction = ", nt=true";
            // Same handler pair and tab instruction as CreateAppLink, attached to the image
            // instead of a span.
            img.Attributes["onclick"] = "window.guidePage.AppLinkClicked('" + gpAppLinkAttValue + "', event" + tabInstruction + ")";
            img.Attributes["onkeydown"] = "window.guidePage.AppLinkKeyDown(event, '" + gpAppLinkAttValue + "'" + tabInstruction + ")";

            return img;
        }

        /// <summary>
        /// Creates an HTML SVG (based on <see cref="AlfaSvgElement"/>). 
        /// </summary>
        /// <param name="aParent">Parent container</param>
        /// <param name="aSvgElement">SVG</param>
        /// <param name="bCreateFillingTips">If <c>true</c> it will write information about <see cref="FillingTipAttributeName">filling tips</see>.</param>
        /// <returns>HTML control with SVG, or <c>null</c> if it cannot create a valid control from SVG.</returns>
        public static HtmlGenericControl FromAlfaSvgElement(HtmlGenericControl aParent, AlfaSvgElement aSvgElement, bool bCreateFillingTips)
        {
            // A null element yields null; the recursive calls below pass each child, so a null
            // child is skipped the same way.
            if (aSvgElement == null)
            {
                return null;
            }
            HtmlGenericControl elem = null;
            // An element without a name is treated as the root: no control is created, its
            // children attach directly to aParent, and aParent is returned.
            if (aSvgElement.Name.HasContent())
            {
                elem = aParent.CreateControl(aSvgElement.Name);
                var attrs = aSvgElement.Attributes;
                var attrsDestination = elem.Attributes;
                foreach (string name in attrs.AllKeys)
                {
                    switch (name)
                    {
                        case "style":
                            var destStyle = elem.Style;
                            // The style attribute is split on ";", entries are trimmed and empty
                            // ones dropped, then each is stored in the control's style map, e.g.
                            // "fill:red; stroke:blue" gives fill = "red" and stroke = "blue".
                            foreach (string style in attrs[name].Split(';').Select(e => e.Trim()).Where(e => e.HasContent()))
                            {
                                int indexOfSeparator = style.IndexOf(':');
                                // Entries with no colon or a leading colon are skipped; only the
                                // first colon splits, and its two sides are not trimmed, so "fill:
                                // red" stores the value " red".
                                if (indexOfSeparator <= 0)
                                {
                                    continue;
                                }
                                destStyle[style.Substring(0, indexOfSeparator)] = style.Substring(indexOfSeparator + 1);
                            }
                            break;
                        case "id":
                            // id goes to the control's ID property rather than to the attribute
                            // collection; all other attributes are copied unchanged.
                            elem.ID = attrs[name];
                            break;
                        default:
                            attrsDestination[name] = attrs[name];
                            break;
                    }
                }
                if (aSvgElement.Text.HasContent())
                {
                    elem.InnerText = aSvgElement.Text;
                }
                if (bCreateFillingTips)
                {
                    // FillingTipAttributeName is "pointer-events", the SVG attribute deciding
                    // which painted parts receive pointer input: border and internals give "all",
                    // border only gives "stroke", internals only give "fill", and with neither no
                    // attribute is written.
                    if (aSvgElement.HasBorder)
                    {
                        attrsDestination[FillingTipAttributeName] = (aSvgElement.HasInternals) ? "all" : "stroke";
                    }
                    else if (aSvgElement.HasInternals)
                    {
                        attrsDestination[FillingTipAttributeName] = "fill";
                    }
                }
            }
            else
            {
                // if element has no tag, it's the root: skip to children
                elem = aParent;
            }

            // Recursion follows the element tree; the children's return values are not needed
            // because each child already attaches itself under elem.
            foreach (AlfaSvgElement child in aSvgElement.Children)
            {
                ControlRenderingHelper.FromAlfaSvgElement(elem, child, bCreateFillingTips);
            }

            return elem;
        }
        #endregion        
    }
}
