/*
 * Stores and reads database-view entries, as AlfaDbViewArray values, in the DbViewArray store of
 * the given AlfaRedisMMStorage, for the DbExtensions content kind. Each operation checks the
 * content kind first. It then checks the value type for writes or the defType name "DbView" for
 * reads, and throws InvalidOperationException when either does not match. All work is synchronous
 * and returns completed tasks.
 */
using QuanoLix;
using System.Threading.Tasks;

namespace AlfaCore.Providers.Redis.MetaModels
{
    /// <summary>
    /// Serves the DbExtensions content kind; only database views, held as TorlafenDbViewArray, are
    /// stored.
    /// </summary>
    public class AlfaRedisDbExtensionsProvider : ProviderMMBase
    {
        private readonly AlfaRedisMMStorage _storage;

        public AlfaRedisDbExtensionsProvider(AlfaRedisMMStorage storage)
        {
            _storage = storage;
        }   

        public override Task CreateAsync<T>
            (AlfaMetaModelInfo.Contents content, T value, string key)
        {
            // The kind check comes before the value check, so a wrong kind throws even for a valid
            // AlfaDbViewArray.
            if (AlfaMetaModelInfo.Contents.DbExtensions != content)
            {
                throw new System.InvalidOperationException();
            }

            // A null value fails this test as well and is refused.
            if (!(value is AlfaDbViewArray))
            {
                throw new System.InvalidOperationException();
            }

            _storage.DbViewArray.Add(key, value as AlfaDbViewArray);

            return Task.CompletedTask;
        }

        public override Task DeleteAsync(
            AlfaMetaModelInfo.Contents content, string key)
        {
            if (AlfaMetaModelInfo.Contents.DbExtensions != content)
            {
                throw new System.InvalidOperationException();
            }

            // An absent key is skipped without error.
            if (_storage.DbViewArray.ContainsKey(key))
            {
                _storage.DbViewArray.Remove(key);
            }

            return Task.CompletedTask;
        }

        public override Task<T> RetrieveAsync<T>(
            AlfaMetaModelInfo.Contents content,
            string key, string defType)
        {
            if (AlfaMetaModelInfo.Contents.DbExtensions != content)
            {
                throw new System.InvalidOperationException();
            }

            // Only the exact text "DbView" passes. A null defType throws NullReferenceException
            // from the call itself.
            if (!defType.Equals("DbView"))
            {
                throw new System.InvalidOperationException();
            }

            return Task.FromResult(
                CastType<T>(_storage.DbViewArray[key]));
        }

        public override Task UpdateAsync<T>
            (AlfaMetaModelInfo.Contents content, T value, string key)
        {
            if (AlfaMetaModelInfo.Contents.DbExtensions != content)
            {
                throw new System.InvalidOperationException();
            }

            if (!(value is AlfaDbViewArray))
            {
                throw new System.InvalidOperationException();
            }

            // Update writes through the indexer, whereas create goes through Add.
            _storage.DbViewArray[key] = value as AlfaDbViewArray;

            return Task.CompletedTask;
        }
    }
}
