using QuanoLix;
using AlfaCore;
using PrideRen;
using QuanoLix.Utilities;

namespace TelbeVo
{
	/// <summary>
	/// A view control of type "Html": the control's data shown as HTML, after the rich-text HTML
	/// policy has checked it.
	/// </summary>
	public class HtmlControl : ViewControl
	{
		public HtmlControl(IContentProvider anOwner, AlfaControl aControl)
			: base(anOwner, aControl, "div")
		{
			ID = aControl.Id;
			AddClass("viewctrl");
		}

		/// <summary>
		/// Puts the HTML into the control as its content, not encoded; the caller answers for the source.
		/// </summary>
		public static void SetHtmlText(GenericControl aCtrl, string anHtml)
		{
			aCtrl.InnerHtml = anHtml ?? "";
		}

		public override void CreateContent(bool bInsertScript)
		{
			SetTabIndexAttribute(TabIndex);
			string html = alfaControl.Data;
			if (html.HasContent())
				html = HtmlContentValidator.ValidateRichTextHtmlFragment(html, alfaControl.View.ModelSource.ViewManager).Html;
			SetHtmlText(this, html);
		}
	}
}
