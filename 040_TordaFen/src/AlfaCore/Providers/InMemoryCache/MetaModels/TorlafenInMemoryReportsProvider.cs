/*
 * Stores two kinds of report data in the in-memory storage: report arrays and report folder
 * arrays, each in its own keyed collection. Writes pick the collection from the runtime type of
 * the value, reads pick it from the defType string, and deletes probe the report collection before
 * the folder one. Every call first requires the Reports content category and throws
 * InvalidOperationException otherwise, and all work completes synchronously.
 */
using System;
using System.Threading.Tasks;

namespace AlfaCore.Providers.InMemoryCache.MetaModels
{
    public class AlfaInMemoryReportsProvider : ProviderMMBase
    {
        private readonly AlfaInMemoryStorage _storage;

        public AlfaInMemoryReportsProvider() => _storage = AlfaInMemoryStorage.Instance;

        public override Task CreateAsync<T>(AlfaMetaModelInfo.Contents content, T value, string key)
        {
            if (AlfaMetaModelInfo.Contents.Reports != content) throw new InvalidOperationException();
            // Type tests run in order: AlfaReportArray goes to ReportArray, AlfaReportFolderArray
            // to ReportFolderArray, and anything else, including null, throws.
            if (value is AlfaReportArray) _storage.ReportArray.Add(key, value as AlfaReportArray);
            else if (value is AlfaReportFolderArray) _storage.ReportFolderArray.Add(key, value as AlfaReportFolderArray);
            else throw new InvalidOperationException();
            return Task.CompletedTask;
        }

        public override Task DeleteAsync(AlfaMetaModelInfo.Contents content, string key)
        {
            if (AlfaMetaModelInfo.Contents.Reports != content) throw new InvalidOperationException();
            // If the same key exists in both collections, only the report entry is removed per
            // call; a second delete would then remove the folder entry. An absent key changes
            // nothing.
            if (_storage.ReportArray.ContainsKey(key)) _storage.ReportArray.Remove(key);
            else if (_storage.ReportFolderArray.ContainsKey(key)) _storage.ReportFolderArray.Remove(key);
            return Task.CompletedTask;
        }

        public override Task<T> RetrieveAsync<T>(AlfaMetaModelInfo.Contents content, string key, string defType)
        {
            if (AlfaMetaModelInfo.Contents.Reports != content) throw new InvalidOperationException();

            T obj;

            // defType "Report" reads ReportArray and "ReportFolder" reads ReportFolderArray; any
            // other string, including null, falls to default and throws InvalidOperationException.
            switch (defType)
            {
                case "Report":
                    obj = CastType<T>(_storage.ReportArray[key]);
                    break;
                case "ReportFolder":
                    obj = CastType<T>(_storage.ReportFolderArray[key]);
                    break;
                default:
                    throw new InvalidOperationException();
            }

            return Task.FromResult(obj);
        }

        public override Task UpdateAsync<T>(AlfaMetaModelInfo.Contents content, T value, string key)
        {
            if (AlfaMetaModelInfo.Contents.Reports != content) throw new InvalidOperationException();
            // Same type dispatch as CreateAsync, but assigning through the indexer rather than
            // calling Add.
            if (value is AlfaReportArray) _storage.ReportArray[key] = value as AlfaReportArray;
            else if (value is AlfaReportFolderArray) _storage.ReportFolderArray[key] = value as AlfaReportFolderArray;
            else throw new InvalidOperationException();
            return Task.CompletedTask;
        }
    }
}
