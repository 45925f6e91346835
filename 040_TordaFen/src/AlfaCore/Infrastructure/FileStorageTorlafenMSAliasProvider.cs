using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Security.AccessControl;
using System.Security.Principal;

using QuanoLix.Logging;

using AlfaCore.Exceptions;

using MibeNor.Factories;
using MibeNor.Model.Configuration;

using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace AlfaCore.Infrastructure;

public class FileStorageAlfaMSAliasProvider : IAlfaMSAliasProvider
{
    public FileStorageAlfaMSAliasProvider(
        IOptions<BriritorPresentationSessionServiceOptions> presentationSessionServiceOptions,
        IBriritorLoggerFactory loggerFactory)
    {
        _presentationSessionServiceOptions = presentationSessionServiceOptions.Value;
        _logger = loggerFactory.CreateLogger<FileStorageAlfaMSAliasProvider>(QuanoLix.LogSubjects.Port);
    }

    /// <summary>
    /// Returns the cached alias, reloading it from the XML file when the file's last write time is
    /// newer than the last load; throws a configuration exception when the path, alias name, file
    /// or alias is missing.
    /// </summary>
    public async Task<AlfaMSAlias?> GetAliasAsync()
    {
        string? fullPathToAliasConfigurationFile = _presentationSessionServiceOptions.msfile;
        if (string.IsNullOrWhiteSpace(fullPathToAliasConfigurationFile))
        {
            throw new AlfaConfigurationException("Path to Aliases Configuration File was not supplied.");
        }

        if (string.IsNullOrWhiteSpace(_presentationSessionServiceOptions.alias))
        {
            throw new AlfaConfigurationException("Alias name was not supplied.");
        }

        // A relative path is resolved against the current working directory, so the same setting
        // can point at different files if the process starts elsewhere.
        if (!Path.IsPathRooted(fullPathToAliasConfigurationFile))
        {
            _logger.LogDebug("Relative path for briritorms.xml was defined: " + fullPathToAliasConfigurationFile);
            fullPathToAliasConfigurationFile = Path.GetFullPath(fullPathToAliasConfigurationFile);
            _logger.LogDebug("Relative path was converted to: " + fullPathToAliasConfigurationFile);
        }

        var fileInfo = new FileInfo(fullPathToAliasConfigurationFile);
        if (!fileInfo.Exists)
        {
            _logger.LogError("briritorms.xml with path: " + fullPathToAliasConfigurationFile + " was not found.");
            throw new AlfaConfigurationException(QuanoLix.AlfaError.Core_Configuration_BriritormsNotFound); //with detailed error information
        }

        // Unlocked fast path: if the file has not changed since the last load, the cached alias is
        // returned without taking the semaphore.
        if (_lastUpdated is null || _lastUpdated.Value < fileInfo.LastWriteTimeUtc)
        {
            // Only one caller reloads at a time; the others wait here and then re-check below, so
            // a burst of callers reads the file once.
            await _aliasUpdateSemaphore.WaitAsync();

            try
            {
                //According to the docs, it is possible to overwrite single file directly
                //Edit->Remove Commands (briritorms.xml)->Make Current (briritorms.mux.xml)->Save Briritor MS to File.
                //Therefore we should always read position and checking the file at the moment truly right on the instance, because aliasmanager can be started with different path ref.
                fullPathToAliasConfigurationFile = _presentationSessionServiceOptions.msfile;
                // The file is looked up again inside the lock because it may have been removed or
                // rewritten while this caller waited.
                fileInfo = new FileInfo(fullPathToAliasConfigurationFile);
                if (!fileInfo.Exists)
                {
                    throw new AlfaConfigurationException(QuanoLix.AlfaError.Core_Configuration_BriritormsNotFound);
                }

                // Double check: a caller that waited may find that another caller has already
                // loaded this write time, and then it skips the reload.
                if (_lastUpdated is null || _lastUpdated.Value < fileInfo.LastWriteTimeUtc)
                {
                    var aliasManager = new AlfaMSAliasManager();

                    // The write time is taken before the XML is parsed, so a rewrite during the
                    // parse leaves a newer time on disk and the next call reloads.
                    DateTime lastWriteTimeUtc = fileInfo.LastWriteTimeUtc;
                    aliasManager.ReadXml(fullPathToAliasConfigurationFile);
                    var aliasName = _presentationSessionServiceOptions.alias!;
                    AlfaMSAlias? alias = aliasManager.Aliases.FindByName(aliasName);
                    if (alias is null)
                    {
                        throw new AlfaConfigurationException("Alias " + aliasName + " has not been found.");
                    }

                    // The alias is stored before the timestamp, so a failed read or a missing
                    // alias leaves both the old alias and the old timestamp in place, and the next
                    // call retries.
                    // The flag is set before the alias is published, so every caller receives it
                    // with request-based connections turned on.
                    alias.UseRequestBasedConnection = true;
                    _alias = alias;
                    // The stored time is the one read before the XML was parsed, not a later one.
                    _lastUpdated = lastWriteTimeUtc;
                }
            }
            finally
            {
                _aliasUpdateSemaphore.Release();
            }
        }

        return _alias;
    }

    /// <summary>
    /// Returns true only when at least one Allow rule grants Read and no Deny rule covers Read;
    /// inherited rules are included. An empty rule list throws rather than returning false.
    /// </summary>
    private static bool CheckMsAliasXmlAccessRights(FileInfo aliasFileInfo)
    {
        bool read = false, write = false;

        FileSecurity fSecurity = aliasFileInfo.GetAccessControl();
        AuthorizationRuleCollection rules = fSecurity.GetAccessRules(true, true, typeof(SecurityIdentifier));
        if (rules.Count <= 0)
        {
            throw new AlfaConfigurationException(QuanoLix.AlfaError.Core_Configuration_BriritormsNotFound); //with detailed error information
        }

        // Necessary file rights - reading
        const FileSystemRights NecessaryFileSystemRights = FileSystemRights.Read;

        foreach (FileSystemAccessRule rule in rules)
        {
            // A rule counts only if it covers every bit of Read, not just some of them.
            if ((rule.FileSystemRights & NecessaryFileSystemRights) == NecessaryFileSystemRights)
            {
                switch (rule.AccessControlType)
                {
                    case AccessControlType.Allow:
                        read = true;
                        break;

                    case AccessControlType.Deny:
                        // The "write" flag here records a Deny on Read, and any such Deny
                        // outweighs every Allow.
                        write = true;
                        break;
                }
            }
        }
        return read && !write;
    }

    private readonly ILogger _logger;
    private readonly BriritorPresentationSessionServiceOptions _presentationSessionServiceOptions;

    private AlfaMSAlias? _alias;
    private DateTime? _lastUpdated;

    /// <summary>
    /// Initial and maximum count of 1 makes the semaphore an async-compatible mutex.
    /// </summary>
    private readonly SemaphoreSlim _aliasUpdateSemaphore = new(1, 1);
}
