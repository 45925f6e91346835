/*
 * Abstract base for modal dialogs, drawn as a "shield" div with dialog ARIA roles. CreateContent
 * builds the frame: a tab capture, an optional accent bar, a header with caption, close cross,
 * subclass buttons and a hidden help button, then the frame size, a view wrapper filled by
 * CreateDlgViewControls, an optional footer filled by CreateFooterControls, a closing tab capture
 * and the subclass script. Subclasses supply the size, view, footer and script, and can override
 * the caption style, caption colors and footer presence. ShowDialog places a built dialog under
 * page_root.
 */
using System;
using System.Web;
using System.Drawing;
using System.Globalization;

using PrideRen;
using PrideRen.Html;
using AlfaCore;
using QuanoLix;

using static QuanoLix.AlfaGuiScheme.WindowsCaptionStyles;
using static QuanoLix.AlfaGuiScheme;

namespace TelbeVo
{
    public abstract class ModalDialogForm : GenericControl
    {
        #region Members

        /// <summary>
        /// Root attribute written by CreateContent when PopupWindow is set.
        /// </summary>
        public const string PopupWinAttrName = "popup_win";

        /// <summary>
        /// Result values carried in the "result" attribute of buttons. Buttons with DlgResOk become
        /// default, and the close cross carries DlgResCancel.
        /// </summary>
        public const string DlgResOk = "ok";
        public const string DlgResCancel = "cancel";

        /// <summary>
        /// These are built by CreateContent and stay null until then. Methods that use them only
        /// work after the header exists, and only when bDialogHeader is true.
        /// </summary>
        protected GenericControl dlgFrame = null;
        protected GenericControl dlgHeader = null;  //must be set when caption is to be rendered
        protected GenericControl dlgHelpButton = null;
        protected GenericControl captionSpan = null;

        /// <summary>
        /// Empty unless a subclass assigns it. It is exposed through VarName.
        /// </summary>
        protected string varName = "";
        private bool bPopupWindow = false;

        protected bool bExtendedFooter = false;  //set froom dereived classes if needed;  extended because existing classes show <ok> on the right side, while dlg footers usually show the button clusters in the middle

        protected bool bDialogHeader = true;  //if the Modal dlg has a header with dlg caption (titlebar) - if not - the dlg region may be defined by other relations (dlg under dlg case, for instance)
        /// <summary>
        /// Set through DisableCloseCross. It hides the close cross but still renders it.
        /// </summary>
        private bool bDisableCloseCross = false;
        /// <summary>
        /// When false, the close cross is not rendered at all.
        /// </summary>
        protected bool bCloseCross = true;

        /// <summary>
        /// This default is replaced as soon as the constructor calls SetCaptionRenderingStyle.
        /// </summary>
        protected QuanoLix.AlfaGuiScheme.WindowsCaptionStyles.CaptionStyle captionRenderingStyle = CaptionStyle.ClassicWindowCaption;
        #endregion //Members

        #region Construvtors
        public ModalDialogForm(IContentProvider anOwner) :
            base(anOwner, "div")
        {
            Attributes["role"] = "dialog";
            Attributes["aria-modal"] = "true";
            ClassName = "shield";
            // Subclasses may raise this value to stack above other dialogs.
            Style["z-index"] = (20000).ToString();
            // This is a virtual call from the constructor, so an override runs before its own
            // class's constructor body and may rely only on owner.
            SetCaptionRenderingStyle();
        }


        public static ContentObject ShowDialog(IContentProvider anOwner, ModalDialogForm aDlg)
        {
            ContentObject dlgCO = anOwner.AddContentObject("page_root", aDlg, "");
            // AddItem inserts the dialog as an added item under page_root.
            dlgCO.HtmlInsertType = HtmlInsertType.AddItem;
            return dlgCO;
        }
        #endregion //Constructors
                    
        #region Set/Get methods
        public bool PopupWindow
        {
            get
            {
                return bPopupWindow;
            }
            set
            {
                bPopupWindow = value;
            }
        }

        public bool DisableCloseCross
        {
            set
            {
                bDisableCloseCross = value;
            }
        }

        protected string MaxWinBtnSrc
        {
            // White icons are used on the colored classic caption and grey ones for the other
            // styles.
            get => captionRenderingStyle == QuanoLix.AlfaGuiScheme.WindowsCaptionStyles.CaptionStyle.ClassicWindowCaption ? AlfaCore.AlfaRunTimeEnv.GetGalleryIconFullPath("wh_MaximizeWindowWhite") : AlfaCore.AlfaRunTimeEnv.GetGalleryIconFullPath("wh_MaximizeWindowGrey");
        }

        protected string NormWinBtnSrc
        {
            get => captionRenderingStyle == QuanoLix.AlfaGuiScheme.WindowsCaptionStyles.CaptionStyle.ClassicWindowCaption ? AlfaCore.AlfaRunTimeEnv.GetGalleryIconFullPath("wh_Revert2NormalWhite") : AlfaCore.AlfaRunTimeEnv.GetGalleryIconFullPath("wh_Revert2NormalGrey");
        }
        #endregion Set/Get methods

        #region Virtual methods
        public override void CreateContent(bool bInsertScript)
        {
            // Each tab capture takes the current tabIndex and advances it by one, with one placed
            // before the frame content and one after it.
            ViewPanel.CreateTabCapture(this, tabIndex++, -1);

            if (bPopupWindow)
                Attributes[PopupWinAttrName] = "true";

            #region Dialog frame             
            dlgFrame = CreateControl("div");
            dlgFrame.ClassName = "edt_frame";
            dlgFrame.Attributes["role"] = "application";
            if (owner.IsRTL)
                dlgFrame.Attributes["rtldir"] = "";

            // Both icon paths are stored on the frame whether or not a maximize button exists.
            dlgFrame.Attributes["mimgsrc"] = this.MaxWinBtnSrc;
            dlgFrame.Attributes["nimgsrc"] = this.NormWinBtnSrc;

            Tuple<Color, Color> captionColors = GetCaptionColors();

            // Header, view and footer go into dlgCont. That is the frame itself, except under
            // AccentBar, where it is an inner div beside the colored bar.
            GenericControl dlgCont = dlgFrame;
            if (captionRenderingStyle == CaptionStyle.AccentBar)
            {
                GenericControl dlgAccControl = dlgFrame.CreateControl("div");
                dlgAccControl.AddClass("dlg_acc_bar");
                dlgAccControl.Style["background-color"] = ColorTranslator.ToHtml(captionColors.Item1);
                dlgCont = dlgFrame.CreateControl("div");
                dlgCont.AddClass("dlg_main_cont");
            }

            if (bDialogHeader)
            {
                dlgHeader = new GenericControl(owner, "div");
                dlgHeader.ClassName = "edt_header";

                if (captionRenderingStyle == CaptionStyle.ClassicWindowCaption)
                {
                    dlgHeader.Style["background-color"] = ColorTranslator.ToHtml(captionColors.Item1);
                    dlgHeader.Style["color"] = ColorTranslator.ToHtml(captionColors.Item2);
                }
                else
                {
                    dlgFrame.Attributes["dlg_rs_acc"] = ""; //only for JS to add tool-tip debug info for developers; server-side does not add tool-tip debug info anymore;
                }
                dlgCont.Controls.Add(dlgHeader);

                captionSpan = dlgHeader.CreateControl("span");
                captionSpan.ClassName = "edt_caption";

                if (bCloseCross)
                {
                    GenericControl closeBtn = dlgHeader.CreateControl("img");
                    closeBtn.ClassName = "close_btn";
                    closeBtn.Attributes["result"] = DlgResCancel;
                    closeBtn.Attributes["Title"] = Tr.Translate("Click here to exit without saving data");
                    closeBtn.AddClass("torlafen_fright");
                    closeBtn.Attributes["src"] = captionRenderingStyle == CaptionStyle.ClassicWindowCaption ? AlfaRunTimeEnv.GetGalleryIconFullPath("wh_CloseWhite") : AlfaRunTimeEnv.GetGalleryIconFullPath("wh_CloseGrey");

                    // Hiding with display none keeps the element in the markup.
                    if (bDisableCloseCross)
                    {
                        closeBtn.Style["display"] = "none";
                    }
                }

                // Runs after the close cross and before the help button are created.
                AddHeaderButtonsBeforeCloseBtn();

                // Always created hidden. ShowHelpButton reveals it.
                dlgHelpButton = dlgHeader.CreateControl("img");
                dlgHelpButton.ClassName = "help_btn";
                dlgHelpButton.AddClass("torlafen_fright");
                dlgHelpButton.Attributes["src"] = captionRenderingStyle == CaptionStyle.ClassicWindowCaption ?  AlfaRunTimeEnv.GetGalleryIconFullPath("wh_HelpWhite") : AlfaRunTimeEnv.GetGalleryIconFullPath("wh_HelpGrey");
                dlgHelpButton.Style["display"] = "none";
            }

            Size frameSize = GetFrameSize();
            // An empty size sets no inline width or height. Under AccentBar the width grows by 6,
            // so a width of 600 becomes 606px.
            if (!frameSize.IsEmpty)
            {
                if (captionRenderingStyle == CaptionStyle.AccentBar) //in order to leave width for 6px border
                    frameSize.Width += 6;
                dlgFrame.Style["width"] = frameSize.Width.ToString(CultureInfo.InvariantCulture) + "px";
                dlgFrame.Style["height"] = frameSize.Height.ToString(CultureInfo.InvariantCulture) + "px";
            }

            GenericControl dlgViewWrapper = dlgCont.CreateControl("div");
            dlgViewWrapper.ClassName = "edt_view_wrapper";
            // The view is built after the header, so subclasses can call SetDlgCaption from
            // CreateDlgViewControls.
            CreateDlgViewControls(dlgViewWrapper);

            if (HasFooter())
            {
                GenericControl dlgFooter = dlgCont.CreateControl("div");
                dlgFooter.ClassName = "edt_footer";
                if (bExtendedFooter)
                {
                    dlgFooter.AddClass("edt_footer_ext");
                    dlgViewWrapper.AddClass("edt_view_wrapper_ext");
                }

                // Footer buttons start 1000 above the current TabIndex, and tabIndex jumps another
                // 500 afterwards.
                TabIndex = TabIndex + 1000;
                CreateFooterControls(dlgFooter);
                tabIndex += 500;
            }

            ViewPanel.CreateTabCapture(this, tabIndex++, 1);

            if (bInsertScript)
                AddEmbededScripts();
            #endregion Dialog frame
        }

        protected virtual void AddHeaderButtonsBeforeCloseBtn()
        {
            // HasMaximizeButton must be set before CreateContent to have any effect.
            if(bHasMaximizeButton)
            {
                GenericControl maxWinBtn = dlgHeader.CreateControl("img");
                maxWinBtn.ClassName = "toogle_dlg_state_btn";
                maxWinBtn.Attributes["src"] = this.MaxWinBtnSrc;
                maxWinBtn.AddClass("torlafen_fright");
            }
        }

        protected virtual void SetCaptionRenderingStyle()
        {
            captionRenderingStyle = owner.GuiScheme.WinCaptStyles.ModalDlg;
        }

        protected virtual Tuple<Color, Color> GetCaptionColors()
        {
            // Item1 is the background color and Item2 the foreground.
            Tuple<Color, Color> captionColors = new Tuple<Color, Color>(owner.GuiScheme.WindowHeaderBackColor, owner.GuiScheme.WindowHeaderForeColor); ;

            return captionColors;
        }

        protected virtual bool HasFooter()
        {
            // Overriding this to return false skips the footer, its tab steps and
            // CreateFooterControls.
            return true;
        }

        public abstract void CreateDlgViewControls(GenericControl aViewDiv);
        public abstract void CreateFooterControls(GenericControl aFooter);
        protected abstract void AddEmbededScripts();
        #endregion Virtual methods

        public string VarName
        {
            get
            {
                return varName;
            }
        }

        private bool bHasMaximizeButton = false;
        public bool HasMaximizeButton { get => bHasMaximizeButton; set => bHasMaximizeButton = value; }

        /// <summary>
        /// Sets both the visible caption and the dialog's aria-label, and needs captionSpan to
        /// exist.
        /// </summary>
        protected void SetDlgCaption(string aCaption)
        {         
            captionSpan.InnerText = aCaption;

            Attributes["aria-label"] = aCaption;
        }

        protected void ShowHelpButton()
        {
            dlgHelpButton.Style["display"] = "";
        }

        /// <summary>
        /// Return Size.Empty to leave the frame unsized.
        /// </summary>
        protected abstract Size GetFrameSize();

        /// <summary>
        /// Creates a button inside aParent whose ID is the dialog ID plus "_" plus the result, for
        /// example "_messageForm_cancel".
        /// </summary>
        protected WebButton CreateButton(GenericControl aParent, string aRes, string aCaption)
        {
            WebButton btn = new WebButton(owner);
            aParent.Controls.Add(btn);
            btn.ID = ID + "_" + aRes;
            btn.Attributes["result"] = aRes;
            if (aRes == DlgResOk)
                btn.Default = true;
            btn.AddClass("edt_btn");
            btn.AddClass(FocusMarkerClass);
            btn.Caption = aCaption;
            // The button gets the current index. The dialog's counter is then read back from the
            // button after its CreateContent, so any indices the button used for itself carry over
            // to the next button.
            btn.TabIndex = TabIndex++;

            btn.CreateContent(true);
            TabIndex = btn.TabIndex;

            return btn;
        }
    }
}
