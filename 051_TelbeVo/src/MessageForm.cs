/*
 * Shows one EventMessage or a whole EventMessageArray as a modal message box, using the
 * ModalDialogForm frame. Create builds the form, sets its tab index and the close-cross option,
 * then calls CreateContent. The base CreateContent then calls the overrides here in a set order:
 * caption colors, view controls, footer buttons and the embedded script. The caption, the colors,
 * the button set and the conclusion come from one prototype message taken from the array, while
 * each table row comes from one array entry. Rendering a row also writes that message to the log
 * according to its type.
 */
using System;
using System.Drawing;
using System.Collections.Specialized;
using System.Web;
using System.Net;

using PrideRen;
using AlfaCore;
using QuanoLix;

namespace TelbeVo
{
    public class MessageForm : ModalDialogForm
    {
        #region Constants
        public const string MarkerClass = "_messageFormClass";
        #endregion Constants


        #region Constructor
        /// <summary>
        /// anObj must be an EventMessage or an EventMessageArray; any other non-null object fails
        /// the cast below. A null anObj leaves msgArray and message null, and CreateContent then
        /// renders nothing.
        /// </summary>
        public MessageForm(IContentProvider anOwner, object anObj, NameValueCollection anXmlAttributes) : base(anOwner)
		{
            ID = "_messageForm";
            AddClass(MarkerClass);
			// The embedded script assigns the client object to a variable with the same name as
			// the element ID.
			varName = ID;
            theObj = anObj;
            xmlAttributes = anXmlAttributes;
            // This replaces the base value of 20000, so the message shield stacks above dialogs
            // that keep that value.
            Style["z-index"] = "22550";
            msgArray = new EventMessageArray();
            if (theObj is EventMessage)
                msgArray.Add(theObj);
            else
                msgArray = (EventMessageArray) theObj;

            // The prototype stands for the whole array in every setting that is not per row.
            if (msgArray != null)
                message = msgArray.GetMessagePrototype();
        }
        #endregion Constructor

        #region Properties
        /// <summary>
        /// Write-only property. None leaves the attribute unset; any other value writes its enum
        /// name into the close_event attribute.
        /// </summary>
        public PresentationEventType CloseEvent
        {
            set
            {
                if (value != PresentationEventType.None)
                    Attributes["close_event"] = value.ToString();
            }
        }
        #endregion Properties

        #region Attributes
        /// <summary>
        /// Kept only so CreateContent can skip rendering when it is null.
        /// </summary>
        private Object theObj = null;
        EventMessageArray msgArray = null;
        /// <summary>
        /// Supplies the caption, the type-based caption and button colors, the button set and the
        /// conclusion.
        /// </summary>
        EventMessage message = null;
        /// <summary>
        /// Optional. Every key becomes a SetServerAttribute call in the script, and Create also
        /// reads DisableCloseCross from it.
        /// </summary>
        NameValueCollection xmlAttributes = null;
        #endregion Attributes

        #region Protected members
        public static MessageForm Create(IContentProvider anOwner, object aMsgParam, NameValueCollection anXmlAttributes = null)
        {
            MessageForm msgForm = new MessageForm(anOwner, aMsgParam, anXmlAttributes);
            // Each modal level gets its own block of tab indices, so a message raised over a
            // dialog tabs above it. Level 0 starts at 6000 and level 1 at 9000, and each block
            // leaves room for the base class's later increments of 1000 and 500.
            msgForm.TabIndex = (anOwner.PresentationManager.ModalLevel + 1) * 3000 + 3000;
            // This must be set before CreateContent, because the base reads it while it builds the
            // close cross. Only the exact lowercase string "true" counts.
            if(anXmlAttributes != null && anXmlAttributes["DisableCloseCross"] == "true")
            {
                msgForm.DisableCloseCross = true;
            }

            // Passing true also adds the embedded script. When the form holds no object, nothing
            // is built, but it is still handed to ShowDialog.
            msgForm.CreateContent(true);
            ShowDialog(anOwner, msgForm);
            return msgForm;
        }

        /// <summary>
        /// Fixed size. Under the AccentBar caption style the base widens it to 606 pixels.
        /// </summary>
        protected override Size GetFrameSize()
        {
            return new Size(600, 400);
        }

        public override void CreateContent(bool bInsertScript)
        {
            if (theObj != null)
                base.CreateContent(bInsertScript);
        }

        /// <summary>
        /// The base constructor calls this before this class's constructor body runs, so it may use
        /// owner but none of the fields above.
        /// </summary>
        protected override void SetCaptionRenderingStyle()
        {
            captionRenderingStyle = owner.GuiScheme.WinCaptStyles.MsgBox;
        }

        protected override Tuple<Color, Color> GetCaptionColors()
        {
            Tuple<Color, Color> captionColors = base.GetCaptionColors();
            // Error and Exception share the error palette. Any other type keeps the base
            // window-header colors.
            switch ((int)message.MessageType)
            {
                case (int)MessageType.Error:
                case (int)MessageType.Exception:
                    captionColors = new Tuple<Color, Color>(owner.GuiScheme.ErrorBackColor, owner.GuiScheme.ErrorForeColor);
                    break;
                case (int)MessageType.Info:
                    captionColors = new Tuple<Color, Color>(owner.GuiScheme.InfoBackColor, owner.GuiScheme.InfoForeColor);
                    break;
                case (int)MessageType.Question:
                    captionColors = new Tuple<Color, Color>(owner.GuiScheme.QuestionBackColor, owner.GuiScheme.QuestionForeColor);
                    break;
                case (int)MessageType.Warning:
                    captionColors = new Tuple<Color, Color>(owner.GuiScheme.WarningBackColor, owner.GuiScheme.WarningForeColor);
                    break;
            }

            return captionColors;
        }

        public override void CreateDlgViewControls(GenericControl aViewDiv)
        {
            owner.AddSaveLastFocusedScript();
            // Points the dialog's description at the ID that every message text span receives.
            SetAriaDescribedBy(GetMsgSpanId());

            // Without a caption, the header span stays empty. SetDlgCaption works here because the
            // base has already built the header.
            if (!string.IsNullOrEmpty(message.Caption))
            {
				SetDlgCaption(message.Caption.CleanInvalidXmlChars());
			}

            GenericControl spanObj = null;
            GenericControl divCont = aViewDiv.CreateControl("div");
            divCont.ClassName = "msg_content";
            divCont.ID = "msgContent";

            // Sorts first and then loops from the last index down, so the rows appear in the
            // reverse of the sorted order.
            msgArray.Sort();
            // Two columns: a narrow one for the type icon and a wide one for the text.
            GenericControl table = divCont.CreateControl("table");
            table.Style["width"] = "95%";
            GenericControl col = table.CreateControl("col");
            col.Attributes["width"] = "10%";
            col = table.CreateControl("col");
            col.Attributes["width"] = "90%";

            for (int i = msgArray.Count - 1; i >= 0; i--)
            {
                EventMessage msg = msgArray[i];
                GenericControl tr = table.CreateControl("tr");
                GenericControl td = tr.CreateControl("td");
                td.Style["padding-left"] = "10px";
                td.Style["vertical-align"] = "top";
                // Exception and Error log the message together with its details, Warning and Info
                // log the message only, and Question logs nothing. Types outside these cases get
                // no icon and no log entry.
                switch ((int)msg.MessageType)
                {
                    case (int)MessageType.Exception:

                        string iconPath = AlfaRunTimeEnv.GetSystemIconFullPath("error32.png");
                        GenericControl img = td.CreateControl("img");
                        img.Attributes["src"] = iconPath;
                        // For example, Message "Save failed" with Details "Timeout" logs "Save
                        // failed", a newline, then "Timeout". Empty details log the message alone.
                        LogHelper.WriteError(LogSubjects.Presentation, msg.Message + (!string.IsNullOrEmpty(msg.Details) ? Environment.NewLine + msg.Details : ""), null, false);

                        break;
                    case (int)MessageType.Error:
                        string errIconPath = AlfaRunTimeEnv.GetSystemIconFullPath("stop32.png");
                        GenericControl imgErr = td.CreateControl("img");
                        imgErr.Attributes["src"] = errIconPath;
                        LogHelper.WriteError(LogSubjects.Presentation, msg.Message + (!string.IsNullOrEmpty(msg.Details) ? Environment.NewLine + msg.Details : ""), null, false);

                        break;
                    case (int)MessageType.Warning:
                        string warningIconPath = AlfaRunTimeEnv.GetSystemIconFullPath("warning32.png");
                        GenericControl imgWarning = td.CreateControl("img");
                        imgWarning.Attributes["src"] = warningIconPath;
                        LogHelper.WriteWarning(LogSubjects.Presentation, msg.Message);
                        break;

                    case (int)MessageType.Question:
                        string questionIconPath = AlfaRunTimeEnv.GetSystemIconFullPath("questionmark32.png");
                        GenericControl imgQuestion = td.CreateControl("img");
                        imgQuestion.Attributes["src"] = questionIconPath;
                        break;

                    case (int)MessageType.Info:
                        string infoIconPath = AlfaRunTimeEnv.GetSystemIconFullPath("info32.png");
                        GenericControl imgInfo = td.CreateControl("img");
                        imgInfo.Attributes["src"] = infoIconPath;
                        LogHelper.WriteInfo(LogSubjects.Presentation, msg.Message);

                        break;
                }

                td = tr.CreateControl("td");
                td.Style["vertical-align"] = "top";
                spanObj = td.CreateControl("span");
                spanObj.ClassName = "msg_text";
                spanObj.ID = GetMsgSpanId();
                // Encoding happens before the newlines are replaced, so the characters of the
                // message show as text and only the inserted break tags act as markup.
                string msgMessage = WebUtility.HtmlEncode(msg.Message);
                msgMessage = Utils.ReplaceNewLinesWithHtmlBreaks(msgMessage);
                spanObj.InnerHtml = msgMessage;

                // The subject link goes under the text, separated by a clearing div.
                GenericControl subjectControl = GetSubjectControl(msg);
                if (subjectControl != null)
                {
                    td.Controls.Add(GenericControl.CreateClearDiv());
                    td.Controls.Add(subjectControl);
                }

                // Details appear only in application debug mode, and they are set as text rather
                // than as HTML.
                if (!string.IsNullOrEmpty(msg.Details) && owner.IsApplicationDebugMode)
                {
                    td.Controls.Add(GenericControl.CreateClearDiv());
                    spanObj = td.CreateControl("span");
                    spanObj.ClassName = "msg_details";
                    spanObj.InnerText = msg.Details;
                }
            }

            // The conclusion comes from the prototype and adds one bold row after all messages.
            // Its first cell is left empty so the text lines up with the text column.
            if (!string.IsNullOrEmpty(message.Conclusion))
            {
                GenericControl tr = table.CreateControl("tr");
                GenericControl td = tr.CreateControl("td");
                td = tr.CreateControl("td");
                spanObj = td.CreateControl("span");
                spanObj.ClassName = "msg_text";
                spanObj.Style["font-weight"] = "bold";
                spanObj.InnerText = message.Conclusion;
            }
        }


        /// <summary>
        /// Returns null when the subject is missing or not an AlfaReference, or when its class has
        /// no content area. Otherwise it returns an anchor that opens the subject object's view.
        /// </summary>
        private GenericControl GetSubjectControl(EventMessage msg)
        {
            GenericControl subjectControl = null;
            // Only TorlafenReference subjects get a link. If FindClassById returns null,
            // subjClass.Name throws.
            if (msg.Subject != null && msg.Subject is AlfaReference)
            {
                AlfaReference subRef = msg.Subject as AlfaReference;
                AlfaModelSource modelSource = owner.App.ModelSource;
                AlfaClass subjClass = modelSource.FindClassById(subRef.ClassId);
                // The class name selects the object view. A null or empty result means no link.
                string subjObjView = modelSource.Solution.GetClassContentArea(subjClass.Name);
                if (!String.IsNullOrEmpty(subjObjView))
                {
                    GPProject project = new GPProject();
                    project.SecMode = UrlSecurityMode.None;
                    GPAppLink appLink = new GPAppLink(project);
                    appLink.AppLinkType = GPAppLinkType.ObjectView;
                    appLink.ObjectView = subjObjView;
                    // The reference's string form identifies the object that the link opens.
                    appLink.BaseRef = subRef.ToString();

                    subjectControl = new GenericControl("a");
                    GPRenderer.SetAppLinkClientEvents(subjectControl, AlfaPresentationManager.GetGPLinkAttributeValue(appLink, false), true);
                    subjectControl.AddClass("appLink");
                    subjectControl.InnerText = Tr.Translate("Click here to navigate to the object causing the problem.");
                }
            }

            return subjectControl;
        }

        /// <summary>
        /// Picks the buttons from the prototype's Buttons value; any value not listed gives an
        /// empty footer. Each button takes the next tab index in creation order, so Cancel and No
        /// come before Yes.
        /// </summary>
        public override void CreateFooterControls(GenericControl aFooter)
        {
            string msgSpanId = GetMsgSpanId();
            WebButton btn = null;
            switch ((int)message.Buttons)
            {
                // The single button reads "Close" but returns the same cancel result as the close
                // cross.
                case (int)MessageBoxButtons.OK:
                    btn = CreateButton(aFooter, DlgResCancel, Tr.Translate("Close"));
                    SetBtnColors(btn);
                    break;

                case (int)MessageBoxButtons.OKCancel:
                    btn = CreateButton(aFooter, DlgResCancel, Tr.Translate("Cancel"));
                    SetBtnColors(btn);
                    // Only this button uses DlgResOk, so it is the only one CreateButton marks as
                    // default.
                    btn = CreateButton(aFooter, DlgResOk, Tr.Translate("OK"));
                    SetBtnColors(btn);
                    break;

                case (int)MessageBoxButtons.YesNo:
                    // In YesNo the No button returns cancel, while NoYes and YesNoCancel return
                    // "no".
                    btn = CreateButton(aFooter, DlgResCancel, Tr.Translate("No"));
                    SetBtnColors(btn);
                    btn = CreateButton(aFooter, "yes", Tr.Translate("Yes"));
                    SetBtnColors(btn);
                    break;

                case (int)MessageBoxButtons.YesDefault:
                    // The caption reads "OK", but the returned result is "yes".
                    btn = CreateButton(aFooter, "yes", Tr.Translate("OK"));
                    SetBtnColors(btn);
                    break;

                case (int)MessageBoxButtons.NoYes:
                    btn = CreateButton(aFooter, "no", Tr.Translate("No"));
                    SetBtnColors(btn);
                    btn = CreateButton(aFooter, "yes", Tr.Translate("Yes"));
                    SetBtnColors(btn);
                    break;

                case (int)MessageBoxButtons.YesNoCancel:
                    btn = CreateButton(aFooter, DlgResCancel, Tr.Translate("Cancel"));
                    SetBtnColors(btn);
                    btn = CreateButton(aFooter, "no", Tr.Translate("No"));
                    SetBtnColors(btn);
                    btn = CreateButton(aFooter, "yes", Tr.Translate("Yes"));
                    SetBtnColors(btn);
                    break;
            }
        }

        /// <summary>
        /// Because the ID is fixed in the constructor, this always yields "_messageForm_msgspan".
        /// </summary>
        private string GetMsgSpanId()
        {
            return ID + "_msgspan";
        }

        /// <summary>
        /// Uses the same type-to-palette mapping as the caption. Types outside these cases keep the
        /// default button style.
        /// </summary>
        private void SetBtnColors(WebButton aBtn)
        {
            switch ((int)message.MessageType)
            {
                case (int)MessageType.Exception:
                case (int)MessageType.Error:
                    aBtn.Style["color"] = ColorTranslator.ToHtml(owner.GuiScheme.ErrorForeColor);
                    aBtn.Style["background-color"] = ColorTranslator.ToHtml(owner.GuiScheme.ErrorBackColor);
                    break;
                case (int)MessageType.Info:
                    aBtn.Style["color"] = ColorTranslator.ToHtml(owner.GuiScheme.InfoForeColor);
                    aBtn.Style["background-color"] = ColorTranslator.ToHtml(owner.GuiScheme.InfoBackColor);
                    break;
                case (int)MessageType.Question:
                    aBtn.Style["color"] = ColorTranslator.ToHtml(owner.GuiScheme.QuestionForeColor);
                    aBtn.Style["background-color"] = ColorTranslator.ToHtml(owner.GuiScheme.QuestionBackColor);
                    break;
                case (int)MessageType.Warning:
                    aBtn.Style["color"] = ColorTranslator.ToHtml(owner.GuiScheme.WarningForeColor);
                    aBtn.Style["background-color"] = ColorTranslator.ToHtml(owner.GuiScheme.WarningBackColor);
                    break;
            }
        }

        protected override void AddEmbededScripts()
        {
            // Creates the client object with the variable name and the element ID, both
            // "_messageForm".
            string strScript = varName + " = new MessageForm(\"" + varName + "\", \"" + ID + "\");" + Environment.NewLine;
            if (xmlAttributes != null)
            {
                // NameValueCollection joins the values of a repeated key with commas, so each key
                // gives exactly one call.
                for (int i = 0; i < xmlAttributes.Keys.Count; i++)
                {
                    string key = xmlAttributes.Keys[i];
                    // The true argument wraps the encoded value in quotes. For example, key
                    // DisableCloseCross with value "true" yields
                    // _messageForm.SetServerAttribute("DisableCloseCross", "true");.
                    strScript += varName + ".SetServerAttribute(\"" + key + "\", " + HttpUtility.JavaScriptStringEncode(xmlAttributes[key], true) + ");" + Environment.NewLine;
                }
            }

            // A content object with an empty target and no control, carrying only the script.
            owner.AddContentObject("", null, strScript);
        }
        #endregion Protected members
    }
}
