#if !NETCOREAPP
using System.IO;
using System.Reflection;

namespace System.Runtime.Loader;

/// <summary>
/// Declared locally because .NET Framework 4.8 has no <c>AssemblyLoadContext</c>, whose default
/// context the design manager's script compiler loads its compiled assembly into; newer frameworks
/// ship it. On .NET Framework the one context there is loads the image.
/// </summary>
internal class AssemblyLoadContext
{
    public static AssemblyLoadContext Default { get; } = new AssemblyLoadContext();

    public Assembly LoadFromStream(Stream assembly)
    {
        using (MemoryStream image = new MemoryStream())
        {
            assembly.CopyTo(image);
            return Assembly.Load(image.ToArray());
        }
    }
}
#endif
