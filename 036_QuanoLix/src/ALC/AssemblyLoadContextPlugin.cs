/*
 * A collectible load context that hands back the default context's already-loaded copy of any
 * assembly it is asked to resolve, so types shared with the host keep one identity.
 */
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.Loader;

namespace QuanoLix.ALC
{
    public class AssemblyLoadContextPlugin : AssemblyLoadContext
    {
        private AssemblyDependencyResolver _assmeblyResolver;

        /// <summary>
        /// isCollectible lets Unload later release this context and everything loaded into it.
        /// </summary>
        public AssemblyLoadContextPlugin(string pluginPath) : base(isCollectible: true)
        {
            _assmeblyResolver = new AssemblyDependencyResolver(pluginPath);
        }

        protected override System.Reflection.Assembly Load(AssemblyName name)
        {
            // Matches by full name; returning null makes the runtime fall back to the default
            // context's own resolution.
            System.Reflection.Assembly? loadedassembly = Default.Assemblies.FirstOrDefault(x => x.FullName == name.FullName);
            return loadedassembly;
        }
    }
}
