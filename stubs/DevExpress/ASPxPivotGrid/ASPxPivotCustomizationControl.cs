// Stand-in for DevExpress.Web.ASPxPivotGrid.ASPxPivotCustomizationControl (not served by NuGet): the
// field list of a pivot grid; it keeps its settings and renders an empty div.
using System.Web.UI;
using System.Web.UI.WebControls;
using DevExpress.XtraPivotGrid.Customization;

namespace DevExpress.Web.ASPxPivotGrid
{
    public class ASPxPivotCustomizationControl : WebControl
    {
        public ASPxPivotCustomizationControl() : base(HtmlTextWriterTag.Div)
        {
        }

        public string ClientInstanceName { get; set; }

        public string ASPxPivotGridID { get; set; }

        public CustomizationFormLayout Layout { get; set; }

        public CustomizationFormAllowedLayouts AllowedLayouts { get; set; }

        public bool AllowFilter { get; set; }

        public bool AllowSort { get; set; }
    }
}
