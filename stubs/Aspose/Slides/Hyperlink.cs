// Stand-in for Aspose.Slides IHyperlink and Hyperlink (paid licence, not to use): a click action that jumps to another slide; PptxWriter writes it as an a:hlinkClick with the ppaction://hlinksldjump action.
namespace Aspose.Slides
{
    public interface IHyperlink
    {
        ISlide TargetSlide { get; }
    }

    public class Hyperlink : IHyperlink
    {
        public Hyperlink(ISlide targetSlide)
        {
            TargetSlide = targetSlide;
        }

        public ISlide TargetSlide { get; }
    }
}
