/*
 * Keeps AlfaEnvOptions objects, keyed by string, in the EnvOptions dictionary of the shared
 * AlfaInMemoryStorage singleton, exposed through the ProviderMMBase create, delete, retrieve and
 * update overrides. Each method rejects any content value other than EnvOptions, and retrieval
 * also requires defType to be exactly "EnvOptions". Create inserts new keys only, while Update
 * inserts or replaces.
 */
using AlfaCore;
using System;
using System.Threading.Tasks;

namespace FenriDor.Providers.InMemoryCache.MetaModels
{
    public class AlfaInMemoryEnvOptionsProvider : ProviderMMBase
    {
        private readonly AlfaInMemoryStorage _storage;

        public AlfaInMemoryEnvOptionsProvider()
        {
            _storage = AlfaInMemoryStorage.Instance;
        }

        public override Task CreateAsync<T>(AlfaMetaModelInfo.Contents content, T value, string key)
        {
            if (content != AlfaMetaModelInfo.Contents.EnvOptions)
            {
                throw new InvalidOperationException();
            }
            // The pattern both checks the type and binds option, so Add gets the typed value
            // without a second cast. Null fails the pattern and throws.
            if (!(value is AlfaEnvOptions option))
            {
                throw new InvalidOperationException();
            }
            // A duplicate key makes Add throw ArgumentException.
            _storage.EnvOptions.Add(key, option);

            return Task.CompletedTask;
        }

        public override Task DeleteAsync(AlfaMetaModelInfo.Contents content, string key)
        {
            if (content != AlfaMetaModelInfo.Contents.EnvOptions)
            {
                throw new InvalidOperationException();
            }
            if (_storage.EnvOptions.ContainsKey(key))
            {
                _storage.EnvOptions.Remove(key);
            }

            return Task.CompletedTask;
        }

        public override Task<T> RetrieveAsync<T>(AlfaMetaModelInfo.Contents content, string key, string defType)
        {
            if (content != AlfaMetaModelInfo.Contents.EnvOptions)
            {
                throw new InvalidOperationException();
            }
            if (!defType.Equals("EnvOptions"))
            {
                throw new InvalidOperationException();
            }
            // A key that was never stored throws KeyNotFoundException from the indexer.
            var option = CastType<T>(_storage.EnvOptions[key]);

            return Task.FromResult(option);
        }

        public override Task UpdateAsync<T>(AlfaMetaModelInfo.Contents content, T value, string key)
        {
            if (content != AlfaMetaModelInfo.Contents.EnvOptions)
            {
                throw new InvalidOperationException();
            }
            if (!(value is AlfaEnvOptions))
            {
                throw new InvalidOperationException();
            }
            // The as cast cannot yield null here, because the is check above has already rejected
            // null and wrong types.
            _storage.EnvOptions[key] = value as AlfaEnvOptions;

            return Task.CompletedTask;
        }
    }
}
