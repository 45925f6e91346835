/*
 * Base dialog that renders a frame with a header, a body and a footer. Frame size, body controls
 * and client script are left to subclasses through three virtual hooks. CreateContent drives the
 * whole build: it makes the header with caption and close link, calls CreateViewControls for the
 * body, adds Cancel and OK buttons, then runs AddEmbededScripts if asked. The protected helpers
 * position controls absolutely, place labels above them and fill comboboxes for the subclass
 * forms.
 */
using System.Drawing;
using System.Web;
using AlfaCore;
using QuanoLix;
using PrideRen.Html;

namespace TelbeVo
{
	/// <summary>
	/// Generic class for dialogs creation
	/// </summary>
	public class DD_DialogForm : GenericControl
    {
        /// <summary>
        /// Subclasses overwrite caption and varName in their constructors, before CreateContent
        /// reads them.
        /// </summary>
        protected string caption = "Diagram Designer Dialog";
		protected string varName = "dd_dialogform";
		//constructors
		public DD_DialogForm(IContentProvider anOwner) : base(anOwner, "div")
		{
			ClassName = "shield dd-dialog";
			Style["background"] = "rgba(255, 255, 255, 0.5)";
		}
		public string VarName
		{
			get
			{
				return varName;
			}
		}
		//methods
		protected virtual void AddEmbededScripts()
		{
			// do nothing to be overridden
		}
		public override void CreateContent(bool bInsertScript)
		{
			var frame = CreateControl("div");
			frame.ClassName = "edt_frame";
			SetFrameSize(frame);
			// header
			var header = frame.CreateControl("div");
			header.ClassName = "edt_header";
			// ColorTranslator.ToHtml turns the scheme colors into CSS text: a name for named
			// colors, otherwise a #RRGGBB value.
			header.Style["background-color"] = ColorTranslator.ToHtml(owner.GuiScheme.WindowHeaderBackColor);
			frame.Controls.Add(header);
			// caption
			var caption_html = header.CreateControl("span");
			caption_html.ClassName = "edt_caption";
			caption_html.Style["color"] = ColorTranslator.ToHtml(owner.GuiScheme.WindowHeaderForeColor);
			caption_html.InnerText = caption;
			// cancel html_link
			var close_cancel_link = header.CreateControl("a");
		    // A tab index of -1 keeps the close cross out of the keyboard tab order.
		    close_cancel_link.SetTabIndexAttribute(-1);
			close_cancel_link.Attributes["title"] = Tr.Translate("Click here to exit without saving data");
            close_cancel_link.Style["top"] = "4px";
            // The close cross carries the same "cancel" result value as the Cancel button in the
            // footer.
            close_cancel_link.Attributes["result"] = "cancel";
            close_cancel_link.ClassName = "close_cross";
		    // caption_html is reused for the icon span inside the link; the caption span is
		    // already complete at this point.
		    caption_html = close_cancel_link.CreateControl("span");
            caption_html.ClassName = "ico18 ico18-delete";
            // dialog body
            var body = frame.CreateControl("div");
            body.ClassName = "edt_view_wrapper";
            // Subclass hook that fills the body; the base version adds nothing.
            CreateViewControls(body);
			// dialog footer
			var footer = frame.CreateControl("div");
            footer.ClassName = "edt_footer";
            // ok and cancel buttons
            CreateButton(footer, "cancel", Tr.Translate("Cancel"));
			CreateButton(footer, "ok", Tr.Translate("OK"));
			if (bInsertScript) AddEmbededScripts();
		}
		protected virtual void SetFrameSize(GenericControl aFrame)
        {
            // override in concrete sub-class
            aFrame.Style["width"] = "400px";
            aFrame.Style["height"] = "300px"; 
        }
		protected virtual void CreateViewControls(GenericControl aParent)
        {
            // do nothing to be overridden
        }
        /// <summary>
        /// The button ID joins the dialog ID, an underscore and the result, for example
        /// dd_fp_form_ok. Only the "ok" button is marked Default.
        /// </summary>
        protected WebButton CreateButton(GenericControl aParent, string aRes, string aCaption)
        {
            WebButton pButton = new WebButton(owner);
			aParent.Controls.Add(pButton);
			pButton.ID = ID + "_" + aRes;
			pButton.Attributes["result"] = aRes;
			if (aRes == "ok") pButton.Default = true;
            pButton.AddClass("edt_btn");
			pButton.Caption = aCaption;
			pButton.CreateContent(true);
			return pButton;
        }
		/// <summary>
		/// The label is placed 18 pixels above the control, so a control at top 70 gets its label
		/// at top 52. Returns the inner span, not the positioned div.
		/// </summary>
		protected GenericControl CreateCaptionControl(GenericControl aParent,
                 int aCtrlLeft, int aCtrlTop, string aCtrlCaption)
		{
			var _lblDiv = aParent.CreateControl("div");
			_lblDiv.Style["position"] = "absolute";
			_lblDiv.Style["left"] = aCtrlLeft.ToString() + "px";
			_lblDiv.Style["top"] = (aCtrlTop-18).ToString() +"px";
			var _lblSpan = _lblDiv.CreateControl("span");
			_lblSpan.ClassName = "ctrl_cap";
			_lblSpan.InnerText = aCtrlCaption.CleanInvalidXmlChars();
			return _lblSpan;
		}
        protected void SetControlPosition(GenericControl aCtrl, 
                  int aCtrlLeft, int aCtrlTop)
		{
			aCtrl.Style["position"] = "absolute";
			aCtrl.Style["left"] = aCtrlLeft.ToString() + "px";
			aCtrl.Style["top"] = aCtrlTop.ToString() +"px";
		}
		/// <summary>
		/// Each item's value is its index as text, "0", "1" and so on. Only the item whose index
		/// equals aSelIndex is selected, so an index outside the range selects none.
		/// </summary>
		protected void SetComboboxItems(Combobox aCombobox, AlfaStrArray captions, int aSelIndex)
		{
			for (int N = 0; N < captions.Count; N++)
			{
                string capt = captions[N];
				var vp = new ValuePair(capt, N.ToString());
                aCombobox.Items.Add(vp);
                if (N == aSelIndex) vp.Selected = true;
			}
		}
	}
}
