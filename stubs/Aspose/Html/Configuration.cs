// Stand-in for Aspose.Html.Configuration (paid licence, not to use): carries the sandbox flags.
using System;

namespace Aspose.Html
{
    public class Configuration : IDisposable
    {
        public Sandbox Security { get; set; }

        public void Dispose()
        {
        }
    }
}
