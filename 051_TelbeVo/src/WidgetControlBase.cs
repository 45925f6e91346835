/*
 * Base for widget controls built from an AlfaControl, leaving InitializeFromControl for subclasses
 * to implement. It provides shared helpers that turn the source control's style and reference
 * image into HTML attributes and CSS on this control. SetStyleFromControl applies the base
 * styling, then colors, then marks font-size as !important. Vertical alignment is turned into
 * flex-column rules or vertical-align.
 */
using System;
using System.Web.UI;
using QuanoLix;
using QuanoLix.Utilities;
using AlfaCore;
using PrideRen;
using PrideRen.Html;
using Newtonsoft.Json;
using System.Web.UI.WebControls;

namespace TelbeVo
{
    public abstract class WidgetControlBase : GenericControl
    {
        protected abstract void InitializeFromControl(AlfaControl aControl);
        protected WidgetControlBase(IContentProvider aContentProvider, string aTagName) : base(aContentProvider, aTagName)
        {
        }

        /// <summary>
        /// Changes aCtrl only when aControl has a non-empty reference image. It then adds the
        /// widget_active class and an alfaref attribute, copies the id, and sets a title from the
        /// hint with invalid XML characters removed.
        /// </summary>
        protected void PrepareControlForDrillDown(GenericControl aCtrl, AlfaControl aControl)
        {
            AlfaRefImage refImage = aControl.RefImage;
            if (refImage != null && !refImage.IsEmpty)
            {
                aCtrl.AddClass("widget_active");
                var attrs = aCtrl.Attributes;
                attrs["alfaref"] = refImage.Reference.ToRefString();
                aCtrl.ID = aControl.Id;
                if (aControl.Hint.HasContent())
                {
                    attrs["title"] = aControl.Hint.CleanInvalidXmlChars();
                }
            }
        }

        public override void SetStyleFromControl(AlfaControl aCtrl)
        {
            base.SetStyleFromControl(aCtrl);
            SetColorsFromControl(aCtrl);
            AlfaCssStylesCollection styles = this.Style;
            string fontSize = styles["font-size"];
            // The IndexOf check stops the suffix being added twice, so "12px" becomes "12px
            // !important" while "12px !important" stays as it is.
            if (fontSize.HasContent() && fontSize.IndexOf("!important") < 0)
                styles["font-size"] = fontSize + " !important";
        }

        protected override void SetTextVerticalAlignmentFromControl(IAlfaStyle aCtrl)
        {
            switch (aCtrl.Style.Font.VerAlign)
            {
                // Center and bottom use a flex column to place text vertically; top relies on
                // vertical-align, and any other alignment adds no style.
                case VerAlignment.Center:
                    base.Style["display"] = "flex";
                    base.Style["justify-content"] = "center";
                    base.Style["flex-direction"] = "column";
                    break;
                case VerAlignment.Top:
                    base.Style["vertical-align"] = "top";
                    break;
                case VerAlignment.Bottom:
                    base.Style["display"] = "flex";
                    base.Style["justify-content"] = "flex-end";
                    base.Style["flex-direction"] = "column";
                    break;
            }
        }
    }
}
