/*
 * Builds a caption bar div for a presentation object by walking CaptionBarInfo.Infos in order and
 * turning each entry into markup. Buttons become links carrying the button Id, strings become text
 * spans, and exceptions become a text span with the message. Entries of any other type produce
 * nothing. When the owner uses ARIA, each button caption and text span gets aria-live and the next
 * value of the shared tab index counter.
 */
using System;
using System.Web;
using System.Web.UI;
using PrideRen;
using PrideRen.Html;
using QuanoLix;
using QuanoLix.Utilities;
using System.Security.Cryptography;
using AlfaCore;

namespace TelbeVo
{
    public class POCaptionBar : GenericControl
    {
        private const string CaptionBarClass = "po_captionbar";
        public const string TextContainerClass = "po_captionbar_txt";

        private AlfaPresentationObject po = null;

        public POCaptionBar(IContentProvider anOwner, AlfaPresentationObject anObj)
            : base(anOwner, "div")
        {
            po = anObj;
            ClassName = CaptionBarClass;
        }

        public override void CreateContent(bool bInsertScript)
        {
            foreach (object oCaptionBarPart in po.CaptionBarInfo.Infos)
            {
                if (oCaptionBarPart is AlfaButton) // a button ?
                {
                    AlfaButton btn = oCaptionBarPart as AlfaButton;
                    GenericControl cBtn = CreateControl("a");                    
                    // The button is identified only by the data-btn-id attribute; no href is set
                    // here.
                    cBtn.Attributes["data-btn-id"] = btn.Id;
                    cBtn.AddClass("view_link");
                    GenericControl span = cBtn.CreateControl("span");
                    span.InnerText = btn.Caption;
                    // The tooltip falls back to the caption when the hint has no content.
                    string sHint = btn.Hint.HasContent() ? btn.Hint : btn.Caption;
                    span.Attributes["title"] = sHint.CleanInvalidXmlChars();
                    if (owner.UseAria)
                    {
                        span.Attributes["aria-live"] = "assertive";
                        span.SetTabIndexAttribute(tabIndex++);
                    }
                }
                else if (oCaptionBarPart is string) // just a text ?
                {
                    CreateFormattedTextBarPart(oCaptionBarPart as string);
                }
                else if (oCaptionBarPart is System.Exception) // Exception ?
                {
                    Exception ex = oCaptionBarPart as Exception;
                    CreateFormattedTextBarPart(ex.Message);
                    // In application debug mode, the stack trace goes into a hidden span after the
                    // message, so it is in the markup but not shown.
                    GenericControl c = CreateControl("span");
                    c.Style["display"] = "none";
                    c.InnerText = owner.IsApplicationDebugMode ? ex.StackTrace : string.Empty;
                }
            }
        }

        /// <summary>
        /// Creates a span holding the text both as content and as its title, with the title cleaned
        /// of characters invalid in XML. String entries and exception messages both use it, and it
        /// returns the span.
        /// </summary>
        private GenericControl CreateFormattedTextBarPart(string aText)
        {
			GenericControl c = CreateControl("span");
			c.ClassName = TextContainerClass;
			c.InnerText = aText;
			c.Attributes["title"] = aText.CleanInvalidXmlChars();
            if (owner.UseAria)
            {
                c.Attributes["aria-live"] = "assertive";
                c.SetTabIndexAttribute(tabIndex++);
            }
            return c;
        }
    }
}
