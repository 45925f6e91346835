// Stand-in for Aspose.Slides.Export.SaveFormat (paid licence, not to use): the stand-in writes pptx only.
namespace Aspose.Slides.Export
{
    public enum SaveFormat
    {
        Ppt = 0,
        Pdf = 1,
        Pptx = 3
    }
}
