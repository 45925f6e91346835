// Stand-in for Aspose.Svg.Rendering.IDevice (paid licence, not to use).
using System;

namespace Aspose.Svg.Rendering
{
    public interface IDevice : IDisposable
    {
        void Render(SVGDocument document);
    }
}
