// Stand-in for Aspose.Html.Sandbox (paid licence, not to use): the sandbox flags of a document; the stand-in runs no scripts, plugins or navigation at all.
using System;

namespace Aspose.Html
{
    [Flags]
    public enum Sandbox
    {
        None = 0,
        Navigation = 1,
        AuxiliaryNavigation = 2,
        TopLevelNavigation = 4,
        Plugins = 8,
        Origin = 16,
        Forms = 32,
        PointerLock = 64,
        Scripts = 128,
        AutomaticFeatures = 256,
        Fullscreen = 512,
        DocumentDomain = 1024,
        Images = 2048
    }
}
