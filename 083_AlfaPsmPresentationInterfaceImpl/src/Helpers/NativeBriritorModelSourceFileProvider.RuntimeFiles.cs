/*
 * Serves files from one directory under the system temp folder through file-provider methods, so a
 * request such as "/briritorWebTemp/models/a.psm" maps to a physical file. GetFileInfo checks the
 * first segment of the virtual path against that directory's name and rejects ".." segments. It
 * then passes the rest to GetBriritorRuntimeFileInfo, which builds the physical path and wraps an
 * existing file in a PhysicalFileInfo. Directory listing and change watching are not supported and
 * always return empty results.
 */
using System;
using System.IO;
using System.Linq;
using MibeNor.ResourceProviders;
using Microsoft.Extensions.FileProviders;
using Microsoft.Extensions.FileProviders.Physical;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Primitives;

#nullable enable

namespace AlfaPsmPresentationInterfaceImpl.Helpers
{
    /// <summary>
    /// File provider gives access to runtime directory intended for psm model files
    /// </summary>
    class NativeBriritorModelSourceFileProvider : IBriritorModelSourceFileProvider
    {

        private readonly ILogger _logger;
        private readonly string _runtimeRoot;

        public NativeBriritorModelSourceFileProvider(ILogger<NativeBriritorModelSourceFileProvider> logger)
        {
            _logger = logger;

            // Every instance in the process gets this same path, and CreateDirectory does nothing
            // when the directory already exists, so constructing a second provider does no harm.
            _runtimeRoot = Path.Combine(Path.GetTempPath(), "briritorWebTemp");

            Directory.CreateDirectory(_runtimeRoot);
        }


        public IFileInfo GetFileInfo(string subpath)
        {
            if (string.IsNullOrEmpty(subpath))
            {
                return new NotFoundFileInfo(subpath);
            }

            // remove first slash if needed
            if (subpath.StartsWith('/'))
            {
                subpath = subpath.Substring(1);
            }

            // the first part names the root, the remaining parts
            // form the path below the runtime directory
            var pathParts = subpath.Split('/');
            // A path needs the root segment plus at least one more, so "briritorWebTemp" alone
            // yields one part and is rejected. "briritorWebTemp/" yields two parts with an empty
            // second one, and GetBriritorRuntimeFileInfo rejects it later.
            if (pathParts.Length < 2)
            {
                // malformed path
                return new NotFoundFileInfo(subpath);
            }

            // check that root directory is correct
            if (!string.Equals(Path.GetFileName(_runtimeRoot), pathParts[0], StringComparison.OrdinalIgnoreCase))
            {
                if (_logger.IsEnabled(LogLevel.Trace))
                {
                    _logger.LogTrace("Requested file is not under runtime root " + subpath);
                }

                return new NotFoundFileInfo(subpath);
            }

            // Only whole ".." segments left by the split on '/' are matched here.
            if (pathParts.Any(p => "..".Equals(p)))
            {
                // no traversing possible
                if (_logger.IsEnabled(LogLevel.Trace))
                {
                    _logger.LogTrace("Requested file contains traversal subpath " + subpath);
                }

                return new NotFoundFileInfo(subpath);
            }

            // Example: "briritorWebTemp/models/m.psm" becomes "models/m.psm". The root name
            // comparison above ignores case, but the remaining segments keep their case.
            var runtimeSubPath = String.Join("/", pathParts.Skip(1));

            var fi = GetBriritorRuntimeFileInfo(runtimeSubPath);
            if (fi.Exists)
            {
                if (_logger.IsEnabled(LogLevel.Trace))
                {
                    _logger.LogTrace("Requested file {0} was found", subpath);
                }
                
                return fi;
            }

            if (_logger.IsEnabled(LogLevel.Trace))
            {
                _logger.LogTrace("Requested file was not found " + subpath);
            }
            
            return new NotFoundFileInfo(subpath);
        }

        public IDirectoryContents GetDirectoryContents(string subpath)
        {
            return NotFoundDirectoryContents.Singleton;
        }

        public IChangeToken Watch(string filter)
        {
            return NullChangeToken.Singleton;
        }

        private IFileInfo GetBriritorRuntimeFileInfo(string aRuntimeSubPath)
        {
            if (string.IsNullOrEmpty(aRuntimeSubPath))
            {
                return new NotFoundFileInfo(aRuntimeSubPath);
            }

            // Empty entries are dropped, so "models//m.psm" and "models/m.psm" resolve to the same
            // file, and Path.Join inserts the platform's directory separator.
            var runtimeSubPath = aRuntimeSubPath.Split('/', StringSplitOptions.RemoveEmptyEntries);

            var fi = new FileInfo(Path.Join(_runtimeRoot, Path.Join(runtimeSubPath)));

            return fi.Exists ? new PhysicalFileInfo(fi) : new NotFoundFileInfo(aRuntimeSubPath);
        }
    }
}
