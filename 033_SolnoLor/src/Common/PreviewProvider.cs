/*
 * Builds the preview pane content for an item the user points at in a presentation object, plus
 * the navigation button and operations menu shown with it. CreateContent reads the request
 * arguments and resolves the sender, replacing a control with its view. It then dispatches by
 * sender type to a matrix, calendar, diagram, widget or generic instance preview. Each of these
 * sets the selection and then renders either a small header or the result of
 * CreateInstancePreview, which fetches a preview data set and writes it as caption and value
 * lines. CreateButtons fills the navButton and menu fields, which FlushContent writes as XML
 * elements ahead of the base output. The static CreateSkypeImage builds a chat link with presence
 * icons and stands apart from this flow.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Xml;
using QuanoLix;
using QuanoLix.Utilities;
using AlfaCore;
using TelbeVo;
using PrideRen;
using PrideRen.Html;

namespace SolnoLor.Common
{
    /// <summary>
    /// Implements the content provider functions to display object preview in Briritor Web.
    /// </summary>
    public class PreviewProvider : ContentProvider
    {
        /// <summary>
        /// Request state copied from the arguments in CreateContent. jsObject is the raw JSON or
        /// control string that the diagram and widget previews consume.
        /// </summary>
        private string refStr = "";
        private string contextStr = null;
        private string jsObject = null;
        /// <summary>
        /// The resolved presentation object. CreateBusinessGraphicPreview reads this field directly
        /// rather than taking it as a parameter.
        /// </summary>
        private IPresentationObject sender = null;
        /// <summary>
        /// navButton and menu are written by CreateButtons and read by FlushContent. Both stay null
        /// when no buttons were built, and FlushContent then emits only the base content.
        /// </summary>
        private AlfaButton navButton = null;
        private AlfaButtonArray menu = null;

        #region Construction and initialization
        /// <summary>
        /// Initializes the Preview provider object.
        /// </summary>
        /// <param name="aContext">the IAlfaRequestContext object instance.</param>
        public PreviewProvider(IAlfaRequestContext aContext, IAlfaSessionState aSessionState) : base(aContext, aSessionState)
        {
        }
        #endregion

        #region Public members
        /// <summary>
        /// Creates PreviewProvider content.
        /// </summary>
        public override void CreateContent()
        {
            // A new sub-session is treated as expired, so nothing else is read or rendered in that
            // case.
            if (subSession.IsNew)
            {
                HandleSessionExpired();
                return;
            }
            if (LoginRequired(null))
            {
                return;
            }
            // All request arguments are read before the sender lookup. A missing sender id
            // presumably yields a null sender, and the method then produces no content.
            String senderIdStr = args.GetAttribute("sender");
            contextStr = args.GetAttribute("context");
            refStr = args.GetAttribute("alfaref");
            String view = args.GetAttribute("view");
            jsObject = args.GetAttribute("jsobject");
            sender = FindSenderByID(senderIdStr);
            if (sender != null)
            {
                // GetSender maps an AlfaControl to its owning view, so the type checks below test
                // the view rather than the control.
                sender = GetSender(sender);
                // Secondary views get no preview, selection change or toolbar script at all.
                if (!sender.IsSecondaryView)
                {                    
                    // The first matching type wins. Matrix, calendar, diagram and widget senders
                    // get their own handlers, and every other sender gets the generic instance
                    // preview with the selection set.
                    if (sender is AlfaMatrix)
                    {
                        CreateMatrixItemPreview(sender, refStr);
                    }
                    else if (sender is AlfaPresentationCalendar) 
                    {
                        CreateCalendarPreview(sender, refStr);
                    }
                    else if (sender is AlfaPresentationDiagram)
                    {
                        CreateDiagramPreview(sender, refStr);
                    }
                    else if (sender is AlfaPresentationWidget)
                    {
                        CreateWidgetPreview(sender, new AlfaReference(refStr));
                    }
                    else
                    {
                        AlfaReference aRef = new AlfaReference(refStr);
                        CreateInstancePreview(sender, aRef);
                    }
                    // Collaboration desktops get the preview but never the toolbar enabler script.
                    if (sender is AlfaCollaborationDesktop) return;
                    AlfaPresentationObject poPO = sender as AlfaPresentationObject;
                    if (poPO != null && poPO.HasToolBar)
                    {
                        // The enabler script is added as a content object with an empty id and no
                        // control, so only the script part carries data.
                        string script = POToolBar.GetEnablerScript(this, poPO);
                        AddContentObject("", null, script);
                    }
                }
            }
        }

        /// <summary>
        /// Wraps the single reference in an AlfaRefArray and hands it to the PO. Non-PO senders and
        /// a null reference are skipped silently.
        /// </summary>
        private void SetSelection(IPresentationObject aSender, AlfaReference aRef)
        {
            if (aSender != null && aSender is AlfaPresentationObject && aRef != null)
            {
                AlfaPresentationObject poSender = (AlfaPresentationObject)aSender;
                AlfaRefArray selRefArray = new AlfaRefArray(aRef);
                poSender.SetSelection(selRefArray);
            }
        }

        /// <summary>
        /// Creates Instance Preview
        /// </summary>
        /// <param name="aSender">the static PO</param>
        /// <param name="aRef">the AlfaReference</param>
        private void CreateInstancePreview(IPresentationObject aSender, AlfaReference aRef)
        {
            // This is the default path from CreateContent: the selection is set first. The
            // type-specific handlers call the three-argument overload with false because they have
            // already selected through their own API.
            CreateInstancePreview(aSender, aRef, true);
        }

        /// <summary>
        /// Creates Instance Preview
        /// </summary>
        /// <param name="aSender">the static PO</param>
        /// <param name="aRef">the AlfaReference</param>
        /// <param name="bSetSelection">whether to set the selection in the PO</param>
        private void CreateInstancePreview(IPresentationObject aSender, AlfaReference aRef, bool bSetSelection)
        {
            // Selection is applied before SaveSettings, so the persisted settings include the
            // newly selected item.
            if (bSetSelection) SetSelection(aSender, aRef);
            SaveSettings(aSender);

            if (aSender is AlfaPresentationObject)
            {
                AlfaPresentationObject alfaPO = (AlfaPresentationObject)aSender;

                // If a visible "Navigate" button exists, the PO may rewrite the reference through
                // PreprocessNavigationEvent, and the rewritten reference is what gets previewed.
                AlfaButton navigationButton = alfaPO.FindButtonByName("Navigate");
                if (navigationButton != null && navigationButton.Visible)
                {
                    AlfaActionInfo actInfo = new AlfaActionInfo(navigationButton);
                    actInfo.Reference = aRef;
                    alfaPO.PreprocessNavigationEvent(actInfo);
                    // For class id 8969, an empty rewritten reference is ignored and the original
                    // is kept, so the business graphic path below still receives a usable
                    // reference. For any other class id, the rewritten reference is always
                    // adopted, even when it is empty.
                    if (aRef.ClassId != 8969 || !actInfo.Reference.IsEmpty) 
                        aRef = actInfo.Reference;
                }

                AlfaPresentationDataSet dataSetPO = aSender as AlfaPresentationDataSet;
                // A data set PO whose data set disables preview ends here. Selection and settings
                // have already been saved, but no preview content or buttons are produced.
                if (dataSetPO != null && dataSetPO.DataSet != null && !dataSetPO.DataSet.CreatePreviewDataSet) return;
            }

            // References of class id 8969 are rendered from the business graphic link item instead
            // of a preview data set.
            if (aRef.ClassId == 8969)
            {
                CreateBusinessGraphicPreview(aRef);
            }
            else
            {
                AlfaDataSet result = null;
                // The instance is resolved for both branches because CreatePreviewXml passes it on
                // to CreateButtons for the caption rules.
                AlfaInstance inst = App.ModelSource.GetActualInstance(aRef);

                if (aSender is AlfaPresentationObject)
                {
                    AlfaPresentationObject alfaPO = (AlfaPresentationObject)aSender;
                    // A PO builds its own preview data set from the reference. This happens even
                    // when inst is null, whereas a non-PO sender needs a resolved instance.
                    result = alfaPO.GetPreviewDataSet(aRef);
                }
                else
                {
                    if (inst == null) return;
                    result = App.ModelSource.Solution.GetPreviewDataSet(inst);
                }
                // Nothing is rendered for a null or empty result or one with no columns. In that
                // case CreateButtons is not called either, so no navigation button or menu is
                // flushed.
                if (!AlfaDataSet.IsNullOrEmpty(result) && result.Columns.Count != 0) 
                    CreatePreviewXml(aSender, inst, result);
            }
        }

        /// <summary>
        /// The preview of an instance: a line per column of the preview data set's first row
        /// (caption and value, focusable for screen readers), then the sender's buttons.
        /// </summary>
        private void CreatePreviewXml(IPresentationObject aSender, AlfaInstance anInst, AlfaDataSet aPreview)
        {
            // Only row 0 of the data set is shown. Example: with columns A, B and C, three lines
            // "A: value" and so on are produced with tab indexes 1, 2 and 3.
            GenericControl itemContent = new GenericControl(this, "div");
            itemContent.Style["width"] = "100%";
            int tabIndex = 1;
            for (int i = 0; i < aPreview.Columns.Count; i++)
            {
                string caption = Tr.TranslateMM(aPreview.Columns[i]);
                string value = aPreview.GetString(0, aPreview.Columns[i], true);
                GenericControl line = itemContent.CreateControl("div");
                line.Style["padding"] = "4px 4px 4px 8px";
                GenericControl label = line.CreateControl("span");
                label.Style["font-weight"] = "bold";
                label.InnerText = caption + ": ";
                GenericControl text = line.CreateControl("span");
                text.InnerText = value;
                // The aria label joins caption and value with a space, without the colon used in
                // the visible text.
                MakeFocusable(line, caption + " " + value, ref tabIndex);
            }
            // A clear div is appended after the lines, as the other preview builders also do.
            itemContent.Controls.Add(GenericControl.CreateClearDiv());

            AddContentObject("navigator_content", itemContent, "");
            // Buttons are built after the content object is added. anInst decides the navigation
            // caption in CreateButtons.
            CreateButtons(aSender, anInst);
        }

        /// <summary>
        /// Looks up the SVG graphic item that links to the reference and shows its text as a bold
        /// header. When the item is missing or has no text, neither content nor buttons are
        /// produced.
        /// </summary>
        private void CreateBusinessGraphicPreview(AlfaReference aRef)
        {
            AlfaPresentationBusinessGraphics graphicsPO = sender as AlfaPresentationBusinessGraphics;
            AlfaSvgBusinessGraphicItem item = ((AlfaSvgBusinessGraphic)graphicsPO.GraphicObject).GetLinkItem(aRef);
            if (item != null && !string.IsNullOrEmpty(item.Text))
            {
                GenericControl itemContent = new GenericControl(this, "div");
                itemContent.Style["width"] = "100%";
                GenericControl div = itemContent.CreateControl("span");
                div.Style["display"] = "inline-block";
                div.Style["padding"] = "4px 4px 4px 8px";
                div.Style["font-weight"] = "bold";
                div.InnerText = item.Text;
                itemContent.Controls.Add(GenericControl.CreateClearDiv());

                // Add the content object to the page
                AddContentObject("navigator_content", itemContent, "");
                // No instance is passed, so CreateButtons takes the first Modeless context menu
                // button as navButton without renaming it.
                CreateButtons(sender, null);
            }
        }

        /// <summary>
        /// Applies an optional item selection from the jsObject JSON and then previews the
        /// reference from anIdStr without selecting it again.
        /// </summary>
        private void CreateDiagramPreview(IPresentationObject aSender, String anIdStr)
        {
            AlfaReference aRef;

            if (!QuanoLix.Utilities.StringExtensions.IsEmptyOrNull(jsObject))
            {
                Dictionary<String, Object> jsObj = null;
                try
                {
                    // Malformed JSON is swallowed and leaves jsObj null, so the diagram selection
                    // is simply not changed.
                    jsObj = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<String, Object>>(jsObject);
                }
                catch (Exception)
                {
                }
                if (jsObj != null)
                {
                    Object itemID;
                    if (jsObj.TryGetValue("selectedItem", out itemID))
                    {
                        int itemId;
                        // The value is parsed through ToString, so both 42 and "42" select item
                        // 42, while "abc" or null leaves the selection alone.
                        if (itemID != null && int.TryParse(itemID.ToString(), out itemId))
                        {
                            ((AlfaPresentationDiagram)aSender).SetSelection(itemId);
                        }
                    }
                }
            }
            aRef = new AlfaReference(anIdStr);
            CreateInstancePreview(aSender, aRef, false);
        }

        /// <summary>
        /// anIdStr must be an integer element id. A non-numeric value such as "x1" returns before
        /// any selection or output.
        /// </summary>
        private void CreateMatrixItemPreview(IPresentationObject aSender, String anIdStr)
        {
            int selectedElementId = -1;
            if (!int.TryParse(anIdStr, out selectedElementId)) return;

            AlfaMatrix matrixPO = (AlfaMatrix)aSender;
            matrixPO.SetSelection(selectedElementId);
            // With no selected item, the hovered cell, area and connection are each checked
            // independently. More than one preview can therefore be added in the same request.
            if (matrixPO.SelectedItem == null)
            {
                //If e.g. a matrix cell is hovered, show a mini preview with its name.
                if (matrixPO.CurrentCell != null)
                {
                    GenericControl itemContent = new GenericControl(this, "div");
                    itemContent.Style["width"] = "100%";
                    // The cell header is added only when the hint is non-empty. Buttons and the
                    // content object are still created with an empty div otherwise.
                    if (!string.IsNullOrEmpty(matrixPO.CurrentCell.Hint))
                    {
                        GenericControl div = itemContent.CreateControl("span");
                        div.Style["display"] = "inline-block";
                        div.Style["padding"] = "4px 4px 4px 8px";
                        div.Style["font-weight"] = "bold";
                        div.InnerText = matrixPO.CurrentCell.Hint;
                        itemContent.Controls.Add(GenericControl.CreateClearDiv());
                    }
                    CreateButtons(aSender, null);
                    AddContentObject("navigator_content", itemContent, "");
                }
                if (matrixPO.SelectedArea != null)
                {
                    // Area and connection references are built from their stored reference
                    // strings. An empty reference is skipped.
                    AlfaReference aRef = new AlfaReference(matrixPO.SelectedArea.Reference);
                    if (!aRef.IsEmpty) CreateInstancePreview(aSender, aRef, false);
                }
                if (matrixPO.CurrentConnection != null)
                {
                    AlfaReference aRef = new AlfaReference(matrixPO.CurrentConnection.Reference);
                    if (!aRef.IsEmpty) CreateInstancePreview(aSender, aRef, false);
                }
            }
            else
            {
                // A selected matrix item takes precedence, and its reference is previewed
                // directly.
                AlfaReference aRef = matrixPO.SelectedItem.Reference;
                if (!aRef.IsEmpty) CreateInstancePreview(aSender, aRef, false);
            }
        }

        /// <summary>
        /// Non-calendar senders return without output. The calendar receives the raw id string as
        /// its selection.
        /// </summary>
        private void CreateCalendarPreview(IPresentationObject aSender, String anIdStr)
        {
            AlfaPresentationCalendar calendarPO = aSender as AlfaPresentationCalendar;
            if (calendarPO == null) return;
            calendarPO.SetSelection(anIdStr);
            if (calendarPO.SelectedItem == null)
            {
                //If e.g. a calendar date is hovered, show a mini preview with date in long format as header.
                if (calendarPO.SelectedDate != DateTime.MinValue)
                {
                    GenericControl itemContent = new GenericControl(this, "div");
                    itemContent.Style["width"] = "100%";
                    {
                        GenericControl div = itemContent.CreateControl("span");
                        div.Style["display"] = "inline-block";
                        div.Style["padding"] = "4px 4px 4px 8px";
                        div.Style["font-weight"] = "bold";
                        // ToLongDateString formats with the current thread culture.
                        div.InnerText = calendarPO.SelectedDate.ToLongDateString();
                        itemContent.Controls.Add(GenericControl.CreateClearDiv());
                    }
                    CreateButtons(aSender, null);
                    AddContentObject("navigator_content", itemContent, "");
                }
            }
            else
            {
                // A selected calendar entry overrides the date header, and its reference goes
                // through the normal instance preview.
                AlfaReference aRef = calendarPO.SelectedItem.Reference;
                if (!aRef.IsEmpty) CreateInstancePreview(aSender, aRef, false);
            }
        }

        private void CreateWidgetPreview(IPresentationObject aSender, AlfaReference aRef)
        {
            AlfaPresentationWidget widgetPO = (AlfaPresentationWidget)aSender;
            // The raw jsObject string is passed unparsed to the widget before the reference is
            // previewed.
            widgetPO.SetSelectedControl(jsObject);
            CreateInstancePreview(aSender, aRef, false);
        }

        #region CreateSkypeImage
        /// <summary>
        /// Creates Skype / Teams Image control
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="toSkypeId"></param>
        /// <param name="toUserReference"></param>
        /// <param name="bIsTeams"></param>
        /// <returns></returns>
        public static GenericControl CreateSkypeImage(GenericControl parent, string toSkypeId, string toUserReference, bool bIsTeams = false)
        {
            // bConfirmSkype is fixed at false, so the branch at the end of the visibility block
            // always hides the image and sets its width to 0.
            bool bConfirmSkype = false;
            string unknownIcon = AlfaCore.AlfaRunTimeEnv.GetGalleryIconFullPath("skype_unknown", AlfaIconType.Small);
            string availabilityIcon = "unknown";
            // availabilityIcon is fixed at "unknown", so the initial picture is the skype_unknown
            // gallery icon. An empty path falls back to unknownIcon.
            string presenceStatusIcon = AlfaCore.AlfaRunTimeEnv.GetGalleryIconFullPath("skype_" + availabilityIcon, AlfaIconType.Small);
            if (String.IsNullOrEmpty(presenceStatusIcon)) presenceStatusIcon = unknownIcon;
            GenericControl wrapperDiv = parent.CreateControl("span");
            // Skype and Teams differ only in CSS class names and tooltip text. Both use a sip:
            // href and the same skype_* icon set.
            if (!bIsTeams) wrapperDiv.AddClass("skype_presence_div"); else  wrapperDiv.AddClass("teams_presence_div");
            // The whole wrapper starts with visibility hidden in addition to the image itself.
            wrapperDiv.Style["visibility"] = "hidden";
            GenericControl linkAnchor = wrapperDiv.CreateControl("a");
            if (!bIsTeams)
            {
                linkAnchor.AddClass("skype_presence_link");
                linkAnchor.Attributes["href"] = "sip:" + toSkypeId;
            }
            else
            {
                linkAnchor.AddClass("teams_presence_link");
                linkAnchor.Attributes["href"] = "sip:" + toSkypeId;
            }
            // The img is a child of the anchor. The method returns the anchor, not this image,
            // despite the variable name.
            GenericControl result = linkAnchor.CreateControl("img");
            result.Attributes["src"] = presenceStatusIcon;
            result.Style["width"] = "22px";
            result.Style["height"] = "22px";
            result.Style["margin-left"] = "8px";
            if (!bConfirmSkype)
            {//hide the image until presence state is detected
                result.Style["visibility"] = "hidden";
                result.Style["width"] = "0";
            }
            else result.Style["visibility"] = "visible";
            if (!bIsTeams)
            {
                result.AddClass("skype_presence");
            }
            else
            {
                result.AddClass("teams_presence");
            }
            // The contact id and user reference are stored as attributes next to the translated
            // presence labels and icon paths below.
            result.Attributes["contactId"] = toSkypeId;
            result.Attributes["contactGUID"] = toUserReference;
            if (!bIsTeams) result.Attributes["tooltip1"] = Tr.Translate("Click to start Skype chat with:"); else result.Attributes["tooltip1"] = Tr.Translate("Click to start MS Teams chat with: ");
            // Each presence label is "presence" plus the state name, both translated separately.
            // For example, a translation of "presence Busy" is stored in presence_busy_Tr.
            result.Attributes["presence_online_Tr"] = Tr.Translate("presence") + " " + Tr.Translate("Online");
            result.Attributes["presence_available_Tr"] = Tr.Translate("presence") + " " + Tr.Translate("Available");
            result.Attributes["presence_offline_Tr"] = Tr.Translate("presence") + " " + Tr.Translate("Offline");
            result.Attributes["presence_hidden_Tr"] = Tr.Translate("presence") + " " + Tr.Translate("Hidden");
            result.Attributes["presence_busy_Tr"] = Tr.Translate("presence") + " " + Tr.Translate("Busy");
            result.Attributes["presence_idle_Tr"] = Tr.Translate("presence") + " " + Tr.Translate("Idle");
            result.Attributes["presence_idlebusy_Tr"] = Tr.Translate("presence") + " " + Tr.Translate("IdleBusy");
            result.Attributes["presence_idleonline_Tr"] = Tr.Translate("presence") + " " + Tr.Translate("IdleOnline");
            result.Attributes["presence_none_Tr"] = Tr.Translate("presence") + " " + Tr.Translate("None");
            result.Attributes["presence_berightback_Tr"] = Tr.Translate("presence") + " " + Tr.Translate("BeRightBack");
            result.Attributes["presence_away_Tr"] = Tr.Translate("presence") + " " + Tr.Translate("Away");
            result.Attributes["presence_donotdisturb_Tr"] = Tr.Translate("presence") + " " + Tr.Translate("DoNotDisturb");
            result.Attributes["presence_unknown_Tr"] = Tr.Translate("presence") + " " + Tr.Translate("Unknown");
            result.Attributes["aVarName"] = "_navigatorDiv";
            result.Attributes["presence_unknown"] = unknownIcon;
            String availability = "Unknown";
            // availability is fixed at "Unknown", so the initial tooltip always reports an unknown
            // presence for toSkypeId.
            if (!bIsTeams) result.Tooltip = Tr.Translate("Click to start Skype chat with:") + " " + toSkypeId + " (" + Tr.Translate("presence") + " " + Tr.Translate(availability) + ")";
            else result.Tooltip = Tr.Translate("Click to start MS Teams chat with:") + " " + toSkypeId + " (" + Tr.Translate("presence") + " " + Tr.Translate(availability) + ")";
            // Icon paths for each presence state are resolved up front and stored under presence_*
            // attributes. Some attribute names use hyphens, such as presence_do-not-disturb,
            // matching the icon names.
            String imgFileName = AlfaCore.AlfaRunTimeEnv.GetGalleryIconFullPath("skype_online", AlfaIconType.Small);
            result.Attributes["presence_available"] = imgFileName;
            imgFileName = AlfaCore.AlfaRunTimeEnv.GetGalleryIconFullPath("skype_busy", AlfaIconType.Small);
            result.Attributes["presence_busy"] = imgFileName;
            imgFileName = AlfaCore.AlfaRunTimeEnv.GetGalleryIconFullPath("skype_away", AlfaIconType.Small);
            result.Attributes["presence_away"] = imgFileName;
            imgFileName = AlfaCore.AlfaRunTimeEnv.GetGalleryIconFullPath("skype_do-not-disturb", AlfaIconType.Small);
            result.Attributes["presence_do-not-disturb"] = imgFileName;
            imgFileName = AlfaCore.AlfaRunTimeEnv.GetGalleryIconFullPath("skype_offline", AlfaIconType.Small);
            result.Attributes["presence_offline"] = imgFileName;
            imgFileName = AlfaCore.AlfaRunTimeEnv.GetGalleryIconFullPath("skype_idle", AlfaIconType.Small);
            result.Attributes["presence_idle"] = imgFileName;
            imgFileName = AlfaCore.AlfaRunTimeEnv.GetGalleryIconFullPath("skype_idlebusy", AlfaIconType.Small);
            result.Attributes["presence_idlebusy"] = imgFileName;
            imgFileName = AlfaCore.AlfaRunTimeEnv.GetGalleryIconFullPath("skype_idleonline", AlfaIconType.Small);
            result.Attributes["presence_idleonline"] = imgFileName;
            imgFileName = AlfaCore.AlfaRunTimeEnv.GetGalleryIconFullPath("skype_none", AlfaIconType.Small);
            result.Attributes["presence_none"] = imgFileName;
            imgFileName = AlfaCore.AlfaRunTimeEnv.GetGalleryIconFullPath("skype_be-right-back", AlfaIconType.Small);
            result.Attributes["presence_be-right-back"] = imgFileName;
            imgFileName = AlfaCore.AlfaRunTimeEnv.GetGalleryIconFullPath("skype_hidden", AlfaIconType.Small);
            result.Attributes["presence_hidden"] = imgFileName;
            imgFileName = AlfaCore.AlfaRunTimeEnv.GetGalleryIconFullPath("skype_unknown", AlfaIconType.Small);
            result.Attributes["presence_unknown"] = imgFileName;
            return linkAnchor;
        }
        #endregion

        /// <summary>
        /// tabIndex is passed by ref and post-incremented, so consecutive calls number controls 1,
        /// 2, 3 and so on. Each control also gets the "fcs" class.
        /// </summary>
        private void MakeFocusable(GenericControl aCtrl, string aLabel, ref int tabIndex)
        {
            aCtrl.SetTabIndexAttribute(tabIndex++); //make it focusable
            aCtrl.Attributes["aria-label"] = aLabel; //used by screen readers for accessibility
            aCtrl.AddClass("fcs");
        }

        /// <summary>
        /// Picks at most one Modeless context menu entry as the navigation button, renames it by
        /// instance class, and removes it from the menu. For some instances and sender types it
        /// then replaces navButton with a default navigation button.
        /// </summary>
        private void CreateButtons(IPresentationObject aSender, AlfaInstance anInst)
        {
            if (aSender == null) return;

            if (aSender is AlfaPresentationObject)
            {
                AlfaPresentationObject aPO = (AlfaPresentationObject)aSender;
                //Begin -------- Context menu of a PO -----------------------------

                menu = aPO.GetContextMenu();
                // The loop runs backwards so that RemoveAt(i) shifts no entries still to be
                // visited. The last Modeless entry in menu order is the one chosen.
                for (int i = menu.Count - 1; i >= 0; i--)
                {
                    AlfaButton btn = menu[i];
                    if (btn.Operation == ButtonOperation.Modeless || btn.Operation == ButtonOperation.Modeless)
                    {
                        // With an instance, the caption depends on the instance class name. A
                        // button that matches none of these classes and is neither standard nor a
                        // Modeless button with an empty View is left in the menu, and the loop
                        // moves on.
                        if (anInst != null)
                        {
                            if (anInst.Class.Name.Equals("ALFA_SHORTCUT"))
                            {
                                navButton = btn;
                                navButton.Caption = Tr.Translate("Navigate to Bookmark");
                            }
                            else if (anInst.Class.Name.Equals("ALFA_SHORTCUT_FOLDER"))
                            {
                                navButton = btn;
                                navButton.Caption = Tr.Translate("Open Folder");
                            }
                            else if (anInst.Class.Name.Equals("ALFA_URI"))
                            {
                                navButton = btn;
                                navButton.Caption = Tr.Translate("Open Link");
                            }
                            else if (anInst.Class.Name.Equals("ALFA_IDOCUMENT"))
                            {
                                navButton = btn;
                                navButton.Caption = Tr.Translate("Open Document");
                            }
                            else if (anInst.Class.Name.Equals("ALFA_IDOC_FOLDER"))
                            {
                                navButton = btn;
                                navButton.Caption = Tr.Translate("Open Folder");
                            }
                            else if (btn.IsStandard ||
                                (btn.Operation == ButtonOperation.Modeless &&
                                btn.View == ""))
                            {
                                navButton = btn;
                                navButton.Caption = Tr.Translate("Show Details");
                            }
                        }
                        else
                        {
                            // Without an instance, the first Modeless entry from the end becomes
                            // navButton unchanged, and its caption may be filled in later by
                            // FlushContent.
                            navButton = btn;
                        }

                        if (navButton != null)
                        {
                            // break ends the search, so only one entry is removed. Example: with
                            // four entries where index 3 is Modeless and the instance class is
                            // ALFA_URI, entry 3 becomes "Open Link" and three entries remain.
                            menu.RemoveAt(i);
                            break;
                        }
                    }
                }
                //End -------- Context menu of a PO -----------------------------

                //Begin -------- Navigation Button of an Instance  -----------------------------
                if (anInst != null)
                {
                    // For ALFA_URI instances, and for views, profiles, widgets and dashboards, the
                    // chosen menu button is replaced by a default navigation button. The removed
                    // menu entry is not put back.
                    if (anInst.Class.Name.Equals("ALFA_URI"))
                    {
                        navButton = AlfaPresentationObject.CreateDefaultNavigationButton(App.ModelSource, anInst);
                    }
                    else
                    {
                        if (aSender is AlfaView || aSender is AlfaPresentationProfile || aSender is AlfaPresentationWidget || aSender is AlfaDevExpDashboardPresentationObject)
                        {
                            navButton = AlfaPresentationObject.CreateDefaultNavigationButton(App.ModelSource, anInst);
                        }
                    }
                }
                //End -------- Navigation Button of an Instance  -----------------------------
            }
        }

        /// <summary>
        /// Writes the navbtn and menu elements into the document root before the base content. With
        /// neither present, it defers entirely to the base class.
        /// </summary>
        public override void FlushContent(WebXmlObject aXml)
        {
            if (navButton == null && (menu == null || menu.Count == 0))
            {
                base.FlushContent(aXml);
                return;
            }

            if (navButton != null)
            {
                XmlElement navBtnElement = aXml.CreateElement("navbtn");
                aXml.DocumentElement.AppendChild(navBtnElement);
                navBtnElement.SetAttribute("id", navButton.Id);
                // An empty caption falls back to "Show Details", as in the case where
                // CreateButtons took a button without renaming it.
                if (String.IsNullOrEmpty(navButton.Caption)) navButton.Caption = Tr.Translate("Show Details");
                navBtnElement.SetAttribute("cap", navButton.Caption);
            }
            
            if (menu != null && menu.Count > 0)
            {
                XmlElement menuElement = aXml.CreateElement("menu");
                // The menu element carries a translated "Operations" caption, and the buttons are
                // written in their current menu order.
                menuElement.SetAttribute("cap", Tr.Translate("Operations"));
                aXml.DocumentElement.AppendChild(menuElement);
                for (int i = 0; i < menu.Count; i++)
                {
                    XmlElement btnElement = aXml.CreateElement("btn");
                    menuElement.AppendChild(btnElement);
                    btnElement.SetAttribute("id", menu[i].Id);
                    // Caption priority is OperationCaption, then Caption, then Hint (each
                    // translated), and finally the untranslated Name.
                    if (!String.IsNullOrEmpty(menu[i].OperationCaption)) btnElement.SetAttribute("cap", Tr.TranslateMM(menu[i].OperationCaption));
                    else if (!String.IsNullOrEmpty(menu[i].Caption)) btnElement.SetAttribute("cap", Tr.TranslateMM(menu[i].Caption));
                    else if (!String.IsNullOrEmpty(menu[i].Hint)) btnElement.SetAttribute("cap", Tr.TranslateMM(menu[i].Hint));
                    else btnElement.SetAttribute("cap", menu[i].Name);
                    String imgFileName = menu[i].Picture;
                    // A non-empty picture name sets haspic and resolves a gallery icon. An empty
                    // name gets the system nil.gif icon without haspic.
                    if (imgFileName != "")
                    {
                        btnElement.SetAttribute("haspic", "true");
                        imgFileName = AlfaRunTimeEnv.GetGalleryIconFullPath(imgFileName, AlfaIconType.Small);
                    }
                    else
                    {
                        imgFileName = AlfaRunTimeEnv.GetSystemIconFullPath("nil.gif");
                    }
                    btnElement.SetAttribute("pict", imgFileName);
                }
            }
            base.FlushContent(aXml);
        }
        #endregion

        #region Private methods
        /// <summary>
        /// Persists run-time settings for the sender type. Only the first matching branch runs, and
        /// an unmatched type saves nothing.
        /// </summary>
        private void SaveSettings(IPresentationObject aPO)
        {
            if (aPO is AlfaMatrix)
            {
                MatrixControl.SaveSettings(this, (AlfaMatrix)aPO);
            }
            else if (aPO is AlfaBookmarkDesktop)
            {
                ((AlfaBookmarkDesktop)aPO).SaveSettings();
            }
            else if (aPO is AlfaPresentationDataSet)
            {
                ((AlfaPresentationDataSet)aPO).SaveSettings(PresentationManager);
            }
            else if (aPO is AlfaPresentationGanttDiagram)
            {
                GanttControl.SaveSettings(this, (AlfaPresentationGanttDiagram)aPO);
            }
            else if (aPO is AlfaPresentationDiagram)
            {
                DiagramControl.SaveSettings(this, (AlfaPresentationDiagram)aPO);
            }
            else if (aPO is AlfaPresentationTreeDiagram)
            {
                (aPO as AlfaPresentationTreeDiagram).SaveRunTimeSettings();
            }
        }

        /// <summary>
        /// An AlfaView is returned as is before the AlfaControl check. A control is replaced by its
        /// View, and any other object is returned unchanged.
        /// </summary>
        private IPresentationObject GetSender(IPresentationObject aSender)
        {
            if (aSender is AlfaView) return aSender;
            else if (aSender is AlfaControl) return ((AlfaControl)aSender).View;
            else return aSender;
        }

        #endregion
    }
}
