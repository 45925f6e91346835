/*
 * Resolves assemblies the runtime cannot find by loading <simple name>.dll from a platform or
 * programs folder beside the application directory. Initialize picks the folder and subscribes the
 * handler, so it must run before such assemblies are needed. From then on the handler answers each
 * name from the cache or from disk.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Loader;
using MibeNor.Model.Configuration;

namespace ZalvaLix.Support
{
    /// <summary>
    /// This class looks for alfaSolution based assemblies in a specific folder, based on the scenario (production/development).
    /// </summary>
    class AlfaRuntimeAssemblyResolver
    {
        private const string DevelopmentAssembliesFolderName = "platform";
        private const string ProductionAssembliesFolderName = "programs";

        private static string _assembliesFolderPath = String.Empty;
        /// <summary>
        /// Caches results, including misses as null, so each name is probed on disk only once;
        /// access is serialized by locking on this dictionary.
        /// </summary>
        private static Dictionary<string, Assembly?> _loadedAssemblies = new();

        internal static void Initialize(BriritorRuntimeOptions rtOptions)
        {
            string folderName =
                rtOptions.IsDevelopmentSolutionAssembliesSearchStrategy
                    ? DevelopmentAssembliesFolderName
                    : ProductionAssembliesFolderName;

            string basePath = AppDomain.CurrentDomain.BaseDirectory;
            // The folder is a sibling of the base directory. With a base of /app/bin/, this gives
            // /app/platform under the development strategy and /app/programs otherwise.
            string assembliesFolderPath = Path.GetFullPath(Path.Combine(basePath, @"..", folderName));

            _assembliesFolderPath = assembliesFolderPath;

            AppDomain.CurrentDomain.AssemblyResolve += OnAssemblyResolve;
        }

        private static Assembly? OnAssemblyResolve(object? sender, ResolveEventArgs args)
        {
            string assemblyName = args.Name.Split(",").First().Trim();
            lock (_loadedAssemblies)
            {
                Assembly? assembly;
                if (_loadedAssemblies.TryGetValue(assemblyName, out assembly))
                {
                    return assembly;
                }

                string assemblyPath = Path.Join(_assembliesFolderPath, $"{assemblyName}.dll");
                if (!File.Exists(assemblyPath))
                {
                    _loadedAssemblies.Add(assemblyName, null);
                    return null;
                }

                // If loading throws, nothing is cached, and a later request tries the file again.
                Assembly? res = AssemblyLoadContext.Default.LoadFromAssemblyPath(assemblyPath);
                _loadedAssemblies.Add(assemblyName, res);
                return res;
            }
        }
    }
}
