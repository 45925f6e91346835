// Stand-in for Syncfusion DocIO's WDropDownItem (not served by NuGet): one item of a drop-down form field.
namespace Syncfusion.DocIO.DLS
{
    public class WDropDownItem
    {
        public string Text { get; set; }
    }
}
