/*
 * Stores report arrays and report folder arrays in two separate keyed collections of the storage
 * object given to the constructor, and accepts only the Reports content kind. Create and update
 * pick the collection from the runtime type of the value, and retrieve picks it from defType.
 * Delete has no type to go on, so it tries ReportArray first and ReportFolderArray second. All
 * methods complete synchronously, so failed checks throw from the call itself.
 */
using AlfaCore;
using System;
using System.Threading.Tasks;

namespace FenriDor.Providers.Redis.MetaModels
{
    public class AlfaRedisReportsProvider : ProviderMMBase
    {
        private readonly AlfaRedisMMStorage _storage;

        public AlfaRedisReportsProvider(AlfaRedisMMStorage storage)
        {
            _storage = storage;
        }

        public override Task CreateAsync<T>(AlfaMetaModelInfo.Contents content, T value, string key)
        {
            if (AlfaMetaModelInfo.Contents.Reports != content) throw new InvalidOperationException();

            // A value of neither type, including null, reaches the final throw. Each collection is
            // keyed on its own, so the same key may be created in both.
            if (value is AlfaReportArray) _storage.ReportArray.Add(key, value as AlfaReportArray);
            else if (value is AlfaReportFolderArray) _storage.ReportFolderArray.Add(key, value as AlfaReportFolderArray);
            else throw new InvalidOperationException();

            return Task.CompletedTask;

        }

        public override Task DeleteAsync(AlfaMetaModelInfo.Contents content, string key)
        {
            if (AlfaMetaModelInfo.Contents.Reports != content) throw new InvalidOperationException();


            // If a key exists in both collections, a call removes only the ReportArray entry, and
            // a second call is needed to remove the folder entry. An absent key is ignored.
            if (_storage.ReportArray.ContainsKey(key)) _storage.ReportArray.Remove(key);
            else if (_storage.ReportFolderArray.ContainsKey(key)) _storage.ReportFolderArray.Remove(key);

            return Task.CompletedTask;

        }

        public override Task<T> RetrieveAsync<T>(AlfaMetaModelInfo.Contents content, string key, string defType)
        {
            if (AlfaMetaModelInfo.Contents.Reports != content) throw new InvalidOperationException();

            T result;
            // defType "Report" reads ReportArray and "ReportFolder" reads ReportFolderArray. Any
            // other value, null included, reaches the default branch and throws
            // InvalidOperationException.
            switch (defType)
            {
                case "Report":
                    result = CastType<T>(_storage.ReportArray[key]);
                    break;
                case "ReportFolder":
                    result = CastType<T>(_storage.ReportFolderArray[key]);
                    break;
                default:
                    throw new InvalidOperationException();
            }

            return Task.FromResult(result);
        }

        public override Task UpdateAsync<T>(AlfaMetaModelInfo.Contents content, T value, string key)
        {
            if (AlfaMetaModelInfo.Contents.Reports != content) throw new InvalidOperationException();

            // Uses the same type dispatch as CreateAsync but assigns through the indexer.
            if (value is AlfaReportArray) _storage.ReportArray[key] = value as AlfaReportArray;
            else if (value is AlfaReportFolderArray) _storage.ReportFolderArray[key] = value as AlfaReportFolderArray;
            else throw new InvalidOperationException();
            return Task.CompletedTask;

        }
    }
}
