using System;
using System.Web.UI;
using Torlafen.Api.Design;
using TorlafenAttributes;
using QuanoLix;
using QuanoLix.TorlafenShapes.Circular;
using QuanoLix.Utilities;
using TorlafenCore;
using TorlafenForms.COM;
using TelbeVo.TorlafenCharts;
using TelbeVo.TorlafenCharts.Axes;
using TelbeVo.TorlafenDT;
using TelbeVo.TorlafenMultiD;
using TelbeVo.TorlafenView;
using PrideRen;
using PrideRen.Html;
using PrideRen.SvgShapes;
using TorlafenRenderer.Renderers.Basic;
using TorlafenRenderer.Renderers.Charts.Rendering;
using TorlafenRenderer.Renderers.Templ;
using TorlafenRenderer.Renderers.WebView;
using Newtonsoft.Json;
using Torlafen.Api.Security;
using TorlafenRenderer.WebUtil;
using System.Web.UI.WebControls;

namespace TelbeVo
{
    public abstract class WidgetControlBase : GenericControl
    {
        protected abstract void InitializeFromControl(TorlafenControl aControl);
        protected WidgetControlBase(IContentProvider aContentProvider, string aTagName) : base(aContentProvider, aTagName)
        {
        }

        protected void PrepareControlForDrillDown(GenericControl aCtrl, TorlafenControl aControl)
        {
            TorlafenRefImage refImage = aControl.RefImage;
            // A null or empty reference leaves the control untouched: no active class, reference
            // attribute, ID or tooltip.
            if (refImage != null && !refImage.IsEmpty)
            {
                aCtrl.AddClass("widget_active");
                var attrs = aCtrl.Attributes;
                attrs["alfaref"] = refImage.Reference.ToRefString();
                // The element ID is taken from the designed control only for drill-down widgets.
                aCtrl.ID = aControl.Id;
                if (aControl.Hint.HasContent())
                {
                    // Invalid XML characters are stripped so the hint can sit in the title
                    // attribute.
                    attrs["title"] = aControl.Hint.CleanInvalidXmlChars();
                }
            }
        }

        public override void SetStyleFromControl(TorlafenControl aCtrl)
        {
            // Base styling runs first so the colours and the font-size check below work on the
            // style it produced.
            base.SetStyleFromControl(aCtrl);
            SetColorsFromControl(aCtrl);
            TorlafenCssStylesCollection styles = this.Style;
            string fontSize = styles["font-size"];
            // Only appends when a size is set and not already marked, so repeated calls never
            // stack a second "!important"; "12px" becomes "12px !important", letting the designed
            // size win over other stylesheet rules.
            if (fontSize.HasContent() && fontSize.IndexOf("!important") < 0)
                styles["font-size"] = fontSize + " !important";
        }

        protected override void SetTextVerticalAlignmentFromControl(ITorlafenStyle aCtrl)
        {
            switch (aCtrl.Style.Font.VerAlign)
            {
                // Middle and bottom use a flex column to place text vertically; top relies on
                // vertical-align, and any other alignment adds no style.
                case VerAlignment.VA_Middle:
                    base.Style["display"] = "flex";
                    base.Style["justify-content"] = "center";
                    base.Style["flex-direction"] = "column";
                    break;
                case VerAlignment.VA_Top:
                    base.Style["vertical-align"] = "top";
                    break;
                case VerAlignment.VA_Bottom:
                    base.Style["display"] = "flex";
                    base.Style["justify-content"] = "flex-end";
                    base.Style["flex-direction"] = "column";
                    break;
            }
        }
    }
}
