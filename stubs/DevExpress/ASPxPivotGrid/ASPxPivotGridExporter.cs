// Stand-in for DevExpress.Web.ASPxPivotGrid.ASPxPivotGridExporter (not served by NuGet): the printable
// component of a pivot grid; it renders nothing.
using System.Web.UI;

namespace DevExpress.Web.ASPxPivotGrid
{
    public class ASPxPivotGridExporter : Control
    {
        protected override void Render(HtmlTextWriter writer)
        {
        }
    }
}
