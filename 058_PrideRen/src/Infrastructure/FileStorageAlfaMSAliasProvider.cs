/*
 * Loads the configured alias from an XML alias file and caches it, reloading only when the file's
 * last write time moves past the cached one. Each call validates the file path and alias name from
 * options and checks that the file exists before touching the cache. A check outside the semaphore
 * skips locking when nothing changed, and the same check is repeated inside so concurrent callers
 * parse the file once. Each loaded alias is forced to pooled, request-based connections before it
 * is cached.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using QuanoLix;
using QuanoLix.Logging;
using AlfaCore;
using AlfaCore.Exceptions;
using MibeNor.Factories;
using MibeNor.Model.Configuration;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace PrideRen.Infrastructure
{
    internal class FileStorageAlfaMSAliasProvider : IAlfaMSAliasProvider
    {
        private readonly ILogger _logger;
        /// <summary>
        /// Null until the first successful load, then compared with the file's UTC write time to
        /// decide on a reload.
        /// </summary>
        private DateTime? _lastUpdated;
        private readonly SemaphoreSlim _aliasUpdateSemaphore = new SemaphoreSlim(1, 1);
        private readonly BriritorPresentationSessionServiceOptions _presentationSessionServiceOptions;
        /// <summary>
        /// Null until the first successful load, and only replaced together with _lastUpdated.
        /// </summary>
        private AlfaMSAlias? _alias;

        public FileStorageAlfaMSAliasProvider(IOptions<BriritorPresentationSessionServiceOptions> presentationSessionServiceOptions, IBriritorLoggerFactory loggerFactory)
        {
            _presentationSessionServiceOptions = presentationSessionServiceOptions.Value;
            _logger = loggerFactory.CreateLogger<FileStorageAlfaMSAliasProvider>();
        }

        public async Task<AlfaMSAlias> GetAliasAsync()
        {
            // Options are read on every call, so the path and alias name are checked each time,
            // not only at load.
            string? filepath = _presentationSessionServiceOptions.msfile;
            if (string.IsNullOrWhiteSpace(filepath))
            {
                throw new AlfaConfigurationException("Path to Aliases Configuration File was not supplied.");
            }

            if (string.IsNullOrWhiteSpace(_presentationSessionServiceOptions.alias))
            {
                throw new AlfaConfigurationException("Alias name was not supplied.");
            }

            var fileInfo = new FileInfo(filepath);
            if (!fileInfo.Exists)
            {
                throw new AlfaConfigurationException(DatabaseError.AliasFileDoesNotExist);
            }
            // Example: if the cache was loaded from a file written at 10:00 UTC and the file was
            // saved again at 10:05, the check passes and the file is read again; with no earlier
            // load it always passes.
            if (!_lastUpdated.HasValue || _lastUpdated.Value < fileInfo.LastWriteTimeUtc)
            {
                await _aliasUpdateSemaphore.WaitAsync();
                try
                {
                    filepath = _presentationSessionServiceOptions.msfile; //We need to reinitialize variables to make sure no one changed it
                    fileInfo = new FileInfo(filepath);
                    if (!fileInfo.Exists) throw new AlfaConfigurationException(DatabaseError.AliasFileDoesNotExist);
                    if (!_lastUpdated.HasValue || _lastUpdated.Value < fileInfo.LastWriteTimeUtc) //Check that the file changed while awaiting the semaphore
                    {
                        AlfaMSAliasManager mgr = new AlfaMSAliasManager();
                        // The write time is taken before the XML is parsed, so a rewrite during
                        // the parse leaves a newer time on disk and the next call reloads.
                        DateTime lastWriteTimeUtc = fileInfo.LastWriteTimeUtc;
                        mgr.ReadXml(filepath);
                        var aliasName = _presentationSessionServiceOptions.alias;
                        var alias = mgr.Aliases.FindByName(aliasName);
                        // Throwing leaves _alias and _lastUpdated as they were, so the next call
                        // reads the file again.
                        if (alias == null)
                        {
                            throw new AlfaConfigurationException("Alias " + aliasName + " has not been found.");
                        }
                        else
                        {
                            // Every alias handed out is forced to use pooled, request-based
                            // connections, whatever the file says; the flags are set before the
                            // alias is published.
                            alias.UseConnectionPool = true;
                            alias.UseRequestBasedConnection = true;
                            _alias = alias;
                            _lastUpdated = lastWriteTimeUtc;
                        }
                    }
                }
                finally
                {
                    _aliasUpdateSemaphore.Release();
                }
            }
            // All callers receive the same cached alias object until the file changes.
            return _alias;
        }
    }
}
