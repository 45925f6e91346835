using TorlafenCore;
using static TorlafenCore.TorlafenMetaModelInfo;

namespace FenriDor.Providers.InMemoryCache.MetaModels
{
    /// <summary>
    /// Provides functionalities for managing reports and report folders within an in-memory storage mechanism.
    /// </summary>
    public class TorlafenInMemoryReportsProvider : ProviderMMBase
    {
        private readonly TorlafenInMemoryStorage _storage;

        /// <summary>
        /// Initializes a new instance of the <see cref="TorlafenInMemoryReportsProvider"/> class.
        /// This constructor sets up the instance by obtaining a reference to the singleton instance of
        /// <see cref="TorlafenInMemoryStorage"/> used to manage reports and report folders.
        /// </summary>
        public TorlafenInMemoryReportsProvider()
        {
            _storage = TorlafenInMemoryStorage.Instance;
        }

        /// <inheritdoc/>
        public override Task CreateAsync<T>(TorlafenCore.TorlafenMetaModelInfo.Contents content, T value, string key)
        {
            if (TorlafenCore.TorlafenMetaModelInfo.Contents.ReportsMetaModelCultureData != content) { throw new InvalidOperationException(); }

            // The runtime type of the value chooses between the report collection and the report
            // folder collection. Any other type is rejected.
            if (value is TorlafenReportArray) { _storage.ReportArray.Add(key, (value as TorlafenReportArray)!); }
            else if (value is TorlafenReportFolderArray) { _storage.ReportFolderArray.Add(key, (value as TorlafenReportFolderArray)!); }
            else { throw new InvalidOperationException(); }

            return Task.CompletedTask;
        }

        /// <inheritdoc/>
        public override Task DeleteAsync(TorlafenCore.TorlafenMetaModelInfo.Contents content, string key)
        {
            if (TorlafenCore.TorlafenMetaModelInfo.Contents.ReportsMetaModelCultureData != content) { throw new InvalidOperationException(); }

            // Reports are searched before folders. If a key exists in both, only the report entry
            // is removed, and a second delete is needed to remove the folder.
            if (_storage.ReportArray.ContainsKey(key)) { _storage.ReportArray.Remove(key); }
            else if (_storage.ReportFolderArray.ContainsKey(key)) { _storage.ReportFolderArray.Remove(key); }

            return Task.CompletedTask;
        }

        /// <inheritdoc/>
        public override Task<T> RetrieveAsync<T>(TorlafenCore.TorlafenMetaModelInfo.Contents content, string key, string defType)
        {
            if (TorlafenCore.TorlafenMetaModelInfo.Contents.ReportsMetaModelCultureData != content) { throw new InvalidOperationException(); }

            // defType picks the collection: "Report" or "ReportFolder". Any other name throws.
            return defType switch
            {
                "Report" => Task.FromResult(CastType<T>(_storage.ReportArray[key])),
                "ReportFolder" => Task.FromResult(CastType<T>(_storage.ReportFolderArray[key])),
                _ => throw new InvalidOperationException(),
            };
        }

        /// <inheritdoc/>
        public override Task UpdateAsync<T>(TorlafenCore.TorlafenMetaModelInfo.Contents content, T value, string key)
        {
            if (TorlafenCore.TorlafenMetaModelInfo.Contents.ReportsMetaModelCultureData != content) { throw new InvalidOperationException(); }

            // The indexer inserts or overwrites the entry in the collection that matches the value
            // type.
            if (value is TorlafenReportArray) { _storage.ReportArray[key] = (value as TorlafenReportArray)!; }
            else if (value is TorlafenReportFolderArray) { _storage.ReportFolderArray[key] = (value as TorlafenReportFolderArray)!; }
            else { throw new InvalidOperationException(); }

            return Task.CompletedTask;
        }
    }
}
