/*
 * Keeps environment-option entries, as AlfaEnvOptions values, in the EnvOptions store of the given
 * AlfaRedisMMStorage, for the EnvOptions content kind only. Writes check the value type, reads
 * require defType "EnvOptions", and deletes ignore keys the store lacks. Everything runs
 * synchronously and returns completed tasks.
 */
using QuanoLix;
using System.Threading.Tasks;

namespace AlfaCore.Providers.Redis.MetaModels
{
    /// <summary>
    /// Serves the EnvOptions content kind; each key holds a single TorlafenEnvOptions object.
    /// </summary>
    public class AlfaRedisEnvOptionsProvider : ProviderMMBase
    {
        /// <summary>
        /// The storage handed to the constructor; readonly, so it is never replaced.
        /// </summary>
        private readonly AlfaRedisMMStorage _storage;

        public AlfaRedisEnvOptionsProvider(AlfaRedisMMStorage storage)
        {
            _storage = storage;
        }
        
        public override Task CreateAsync<T>(
            AlfaMetaModelInfo.Contents content, T value, string key)
        {
            // The kind is checked before the value, so a wrong kind is reported even when the
            // value is valid.
            if (AlfaMetaModelInfo.Contents.EnvOptions != content)
            {
                throw new System.InvalidOperationException();
            }

            // Values that are not TorlafenEnvOptions, null included, throw.
            if (!(value is AlfaEnvOptions))
            {
                throw new System.InvalidOperationException();
            }

            // Creation uses Add and UpdateAsync uses the indexer, so creating and updating take
            // different paths into the store.
            _storage.EnvOptions.Add(key, value as AlfaEnvOptions); 

            return Task.CompletedTask;
        }

        public override Task DeleteAsync(
            AlfaMetaModelInfo.Contents content, string key)
        {
            if (AlfaMetaModelInfo.Contents.EnvOptions != content)
            {
                throw new System.InvalidOperationException();
            }

            // An absent key is passed over without error.
            if (_storage.EnvOptions.ContainsKey(key))
            {
                _storage.EnvOptions.Remove(key);
            }

            return Task.CompletedTask;
        }

        public override Task<T> RetrieveAsync<T>(
            AlfaMetaModelInfo.Contents content,
            string key, string defType)
        {
            if (AlfaMetaModelInfo.Contents.EnvOptions != content)
            {
                throw new System.InvalidOperationException();
            }

            // Case-sensitive, exact match. A null defType throws NullReferenceException rather
            // than InvalidOperationException.
            if (!defType.Equals("EnvOptions"))
            {
                throw new System.InvalidOperationException();
            }

            // The stored entry goes through CastType to T and is wrapped in a completed task.
            return Task.FromResult(CastType<T>(_storage.EnvOptions[key]));
        }

        public override Task UpdateAsync<T>(
            AlfaMetaModelInfo.Contents content, T value, string key)
        {
            if (AlfaMetaModelInfo.Contents.EnvOptions != content)
            {
                throw new System.InvalidOperationException();
            }

            if (!(value is AlfaEnvOptions))
            {
                throw new System.InvalidOperationException();
            }

            // Writes through the indexer instead of Add; the value type was checked just above.
            _storage.EnvOptions[key] = value as AlfaEnvOptions;

            return Task.CompletedTask;
        }
    }
}
