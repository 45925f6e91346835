// Stand-in for Aspose.Slides ISlideSize (paid licence, not to use): the slide size in points.
using System.Drawing;

namespace Aspose.Slides
{
    public interface ISlideSize
    {
        SizeF Size { get; }

        void SetSize(float width, float height);
    }

    public class SlideSize : ISlideSize
    {
        /// <summary>16:9 widescreen, 960 x 540 points.</summary>
        public SizeF Size { get; private set; } = new SizeF(960, 540);

        public void SetSize(float width, float height) => Size = new SizeF(width, height);
    }
}
