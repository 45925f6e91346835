/*
 * Keeps icon sets, as AlfaIconArray values, in the IconArray store of the given
 * AlfaRedisMMStorage, for the Icons content kind only. The four operations share one pattern. They
 * check the content kind, then check the value type for writes or the defType name "Icon" for
 * reads, and throw InvalidOperationException on a mismatch. Create goes through the store's Add
 * and update through its indexer, and deleting an absent key does nothing.
 */
using QuanoLix;
using System.Threading.Tasks;

namespace AlfaCore.Providers.Redis.MetaModels
{
    /// <summary>
    /// Serves the Icons content kind from the storage's IconArray store.
    /// </summary>
    public class AlfaRedisIconsProvider : ProviderMMBase
    {
        /// <summary>
        /// This field is public, so callers outside the class can reach the storage
        /// directly.
        /// </summary>
        public readonly AlfaRedisMMStorage _storage;

        /// <summary>
        /// Keeps the storage given here; the field is readonly, so nothing can assign it after
        /// construction.
        /// </summary>
        public AlfaRedisIconsProvider(AlfaRedisMMStorage storage)
        {
            _storage = storage;
        }   

        public override Task CreateAsync<T>(
            AlfaMetaModelInfo.Contents content, T value, string key)
        {
            // The kind check runs first, so a wrong kind throws before the value is looked at.
            if (AlfaMetaModelInfo.Contents.Icons != content)
            {
                throw new System.InvalidOperationException();
            }

            // Values that are not TorlafenIconArray, null included, throw.
            if (!(value is AlfaIconArray))
            {
                throw new System.InvalidOperationException();
            }

            _storage.IconArray.Add(key, value as AlfaIconArray);

            return Task.CompletedTask;
        }

        public override Task DeleteAsync(
            AlfaMetaModelInfo.Contents content, string key)
        {
            if (AlfaMetaModelInfo.Contents.Icons != content)
            {
                throw new System.InvalidOperationException();
            }

            // A missing key is ignored, so repeated deletes are allowed.
            if (_storage.IconArray.ContainsKey(key))
            {
                _storage.IconArray.Remove(key);
            }

            return Task.CompletedTask;
        }

        public override Task<T> RetrieveAsync<T>(
            AlfaMetaModelInfo.Contents content, 
            string key, string defType)
        {
            if (AlfaMetaModelInfo.Contents.Icons != content)
            {
                throw new System.InvalidOperationException();
            }

            // Exact, case-sensitive match, so "icon" or "Icons" is refused. A null defType throws
            // NullReferenceException.
            if (!defType.Equals("Icon"))
            {
                throw new System.InvalidOperationException();
            }

            // The entry is passed through CastType to T and returned as a completed task.
            return Task.FromResult(CastType<T>(_storage.IconArray[key]));
        }

        public override Task UpdateAsync<T>(
            AlfaMetaModelInfo.Contents content, T value, string key)
        {
            if (AlfaMetaModelInfo.Contents.Icons != content)
            {
                throw new System.InvalidOperationException();
            }

            // Applies the same type rule as CreateAsync, so null is refused here too.
            if (!(value is AlfaIconArray))
            {
                throw new System.InvalidOperationException();
            }

            _storage.IconArray[key] = value as AlfaIconArray;

            return Task.CompletedTask;
        }
    }
}
