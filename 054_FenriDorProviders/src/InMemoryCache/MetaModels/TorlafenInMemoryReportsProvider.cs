/*
 * Keeps reports and report folders in two collections of the shared in-memory storage, and every
 * method requires the Reports content kind. Create and update choose the collection from the
 * value's runtime type, and retrieve chooses it from defType "Report" or "ReportFolder". Delete
 * probes ReportArray before ReportFolderArray. Reports and folders therefore live in separate key
 * spaces, so the same key may name one of each.
 */
using System;
using System.Threading.Tasks;
using AlfaCore;
using static AlfaCore.AlfaMetaModelInfo;

namespace FenriDor.Providers.InMemoryCache.MetaModels
{
    /// <summary>
    /// Provides functionalities for managing reports and report folders within an in-memory storage mechanism.
    /// </summary>
    public class AlfaInMemoryReportsProvider : ProviderMMBase
    {
        private readonly AlfaInMemoryStorage _storage;

        /// <summary>
        /// Initializes a new instance of the <see cref="TorlafenInMemoryReportsProvider"/> class.
        /// This constructor sets up the instance by obtaining a reference to the singleton instance of
        /// <see cref="TorlafenInMemoryStorage"/> used to manage reports and report folders.
        /// </summary>
        public AlfaInMemoryReportsProvider()
        {
            _storage = AlfaInMemoryStorage.Instance;
        }

        /// <inheritdoc/>
        public override Task CreateAsync<T>(AlfaCore.AlfaMetaModelInfo.Contents content, T value, string key)
        {
            if (AlfaCore.AlfaMetaModelInfo.Contents.Reports != content) { throw new InvalidOperationException(); }

            // The runtime type decides the target, and a null value or any other type throws
            // without writing. Add is used here, whereas UpdateAsync assigns through the indexer.
            if (value is AlfaReportArray) { _storage.ReportArray.Add(key, (value as AlfaReportArray)!); }
            else if (value is AlfaReportFolderArray) { _storage.ReportFolderArray.Add(key, (value as AlfaReportFolderArray)!); }
            else { throw new InvalidOperationException(); }

            return Task.CompletedTask;
        }

        /// <inheritdoc/>
        public override Task DeleteAsync(AlfaCore.AlfaMetaModelInfo.Contents content, string key)
        {
            if (AlfaCore.AlfaMetaModelInfo.Contents.Reports != content) { throw new InvalidOperationException(); }

            // Only the first match is removed. If "Q1" names both a report and a report folder,
            // the first call deletes the report and a second call deletes the folder. A key found
            // in neither collection is ignored.
            if (_storage.ReportArray.ContainsKey(key)) { _storage.ReportArray.Remove(key); }
            else if (_storage.ReportFolderArray.ContainsKey(key)) { _storage.ReportFolderArray.Remove(key); }

            return Task.CompletedTask;
        }

        /// <inheritdoc/>
        public override Task<T> RetrieveAsync<T>(AlfaCore.AlfaMetaModelInfo.Contents content, string key, string defType)
        {
            if (AlfaCore.AlfaMetaModelInfo.Contents.Reports != content) { throw new InvalidOperationException(); }

            // Any defType other than the two names, including null, reaches the discard arm and
            // throws InvalidOperationException before storage is read.
            return defType switch
            {
                "Report" => Task.FromResult(CastType<T>(_storage.ReportArray[key])),
                "ReportFolder" => Task.FromResult(CastType<T>(_storage.ReportFolderArray[key])),
                _ => throw new InvalidOperationException(),
            };
        }

        /// <inheritdoc/>
        public override Task UpdateAsync<T>(AlfaCore.AlfaMetaModelInfo.Contents content, T value, string key)
        {
            if (AlfaCore.AlfaMetaModelInfo.Contents.Reports != content) { throw new InvalidOperationException(); }

            if (value is AlfaReportArray) { _storage.ReportArray[key] = (value as AlfaReportArray)!; }
            else if (value is AlfaReportFolderArray) { _storage.ReportFolderArray[key] = (value as AlfaReportFolderArray)!; }
            else { throw new InvalidOperationException(); }

            return Task.CompletedTask;
        }
    }
}
