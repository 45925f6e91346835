/*
 * Stores and reads data-workbench definitions, as DataWorkbenchDefArray values, in the
 * DataWorkbenchArray store of the AlfaRedisMMStorage given to the constructor. Each operation
 * first checks that the content kind is DataWorkbenches. Writes then check the value type, and
 * reads check that defType is "DataWorkbench"; any mismatch throws InvalidOperationException.
 */
using AlfaCore.DataWorkbench;
using QuanoLix;
using System.Threading.Tasks;

namespace AlfaCore.Providers.Redis.MetaModels
{
    /// <summary>
    /// Serves the DataWorkbenches content kind from the storage's DataWorkbenchArray store, for
    /// DataWorkbenchDefArray values only.
    /// </summary>
    public class AlfaRedisDataWorkbenchesProvider : ProviderMMBase
    {
        private readonly AlfaRedisMMStorage _storage;

        public AlfaRedisDataWorkbenchesProvider(AlfaRedisMMStorage storage)
        {
            _storage = storage;
        }

        public override Task CreateAsync<T>(
            AlfaMetaModelInfo.Contents content, T value, string key)
        {
            // The kind is checked before the value, so a wrong kind throws even when the value is
            // valid.
            if (AlfaMetaModelInfo.Contents.DataWorkbenches != content)
            {
                throw new System.InvalidOperationException();
            }

            // A null value also fails the is test, so null is refused the same as a wrong type.
            if (!(value is DataWorkbenchDefArray))
            {
                throw new System.InvalidOperationException();
            }

            _storage.DataWorkbenchArray.Add(key, 
                value as DataWorkbenchDefArray); 

            return Task.CompletedTask;
        }

        public override Task DeleteAsync(
            AlfaMetaModelInfo.Contents content, string key)
        {
            if (AlfaMetaModelInfo.Contents.DataWorkbenches != content)
            {
                throw new System.InvalidOperationException();
            }

            // Deleting a key the store does not hold does nothing, so a second delete of the same
            // key finishes without effect.
            if (_storage.DataWorkbenchArray.ContainsKey(key))
            {
                _storage.DataWorkbenchArray.Remove(key);
            }

            return Task.CompletedTask;
        }

        public override Task<T> RetrieveAsync<T>(
            AlfaMetaModelInfo.Contents content,
            string key, string defType)
        {
            if (AlfaMetaModelInfo.Contents.DataWorkbenches != content)
            {
                throw new System.InvalidOperationException();
            }

            // Equals is called on defType itself, so a null defType throws NullReferenceException.
            // The match is ordinal and case-sensitive, so "dataworkbench" is refused.
            if (!defType.Equals("DataWorkbench"))
            {
                throw new System.InvalidOperationException();
            }

            // The entry is passed through CastType to T; the read runs synchronously and is handed
            // back as a completed task.
            return Task.FromResult(
                CastType<T>(_storage.DataWorkbenchArray[key]));
        }

        public override Task UpdateAsync<T>(AlfaMetaModelInfo.Contents content, 
            T value, string key)
        {
            if (AlfaMetaModelInfo.Contents.DataWorkbenches != content)
            {
                throw new System.InvalidOperationException();
            }

            if (!(value is DataWorkbenchDefArray))
            {
                throw new System.InvalidOperationException();
            }

            // Unlike CreateAsync, which calls Add, this writes through the indexer.
            _storage.DataWorkbenchArray[key] = value as DataWorkbenchDefArray;

            return Task.CompletedTask;
        }
    }
}
