/*
 * Exposes IModelSourceFileProvider as a standard IFileProvider. File lookups go to
 * GetBriritorRuntimeFileInfo, directory listings always come back empty, and watching always
 * returns an inert token.
 */
using MibeNor;
using MibeNor.Factories;
using Microsoft.Extensions.FileProviders;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Primitives;

namespace BravoVik.Model
{
    public class AlfaModelStaticFileProvider : IFileProvider
    {
        private readonly ILogger _logger;
        private readonly IModelSourceFileProvider _msFileProvider;


        public AlfaModelStaticFileProvider(IBriritorLoggerFactory loggerFactory, IModelSourceFileProvider msFileProvider)
        {
            _logger = loggerFactory.CreateLogger(typeof(AlfaModelStaticFileProvider).FullName ?? typeof(AlfaModelStaticFileProvider).Name);
            _msFileProvider = msFileProvider;
        }

        /// <summary>
        /// Directory browsing is not offered; every sub-path reports no contents.
        /// </summary>
        public IDirectoryContents GetDirectoryContents(string subpath)
        {
            return NotFoundDirectoryContents.Singleton;
        }

        public IFileInfo GetFileInfo(string subpath)
        {
            // Any result that does not exist is replaced by a fresh NotFoundFileInfo carrying the
            // sub-path exactly as requested.
            var result = _msFileProvider.GetBriritorRuntimeFileInfo(subpath);
            if (result.Exists)
            {
                return result;
            }

            return new NotFoundFileInfo(subpath);
        }

        public IChangeToken Watch(string filter)
        {
            //we don't have token to tell client if content in folder be touched. So don't watch
            return NullChangeToken.Singleton;
        }
    }
}
