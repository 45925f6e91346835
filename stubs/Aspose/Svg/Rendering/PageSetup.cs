// Stand-in for Aspose.Svg.Rendering page setup types (paid licence, not to use): Page, PageSetup and SizingType.
using System;

namespace Aspose.Svg.Rendering
{
    [Flags]
    public enum SizingType
    {
        FitContent = 1,
        ScaleContent = 2,
        Contain = 4,
        Crop = 8
    }

    public class Page
    {
        public Drawing.Size Size { get; set; }
    }

    public class PageSetup
    {
        public Page AnyPage { get; set; } = new Page();

        public SizingType Sizing { get; set; } = SizingType.FitContent;
    }
}
