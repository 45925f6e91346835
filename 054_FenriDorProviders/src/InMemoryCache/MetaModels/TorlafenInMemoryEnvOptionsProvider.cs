using TorlafenCore;
using System;
using System.Threading.Tasks;

namespace FenriDor.Providers.InMemoryCache.MetaModels
{
    /// <summary>
    /// Stores environment options directly in EnvOptions. Entries here are single option objects,
    /// not arrays. Only the EnvOptions category is accepted.
    /// </summary>
    public class TorlafenInMemoryEnvOptionsProvider : ProviderMMBase
    {
        private readonly TorlafenInMemoryStorage _storage;

        public TorlafenInMemoryEnvOptionsProvider()
        {
            _storage = TorlafenInMemoryStorage.Instance;
        }

        public override Task CreateAsync<T>(TorlafenMetaModelInfo.Contents content, T value, string key)
        {
            if (content != TorlafenMetaModelInfo.Contents.EnvOptions)
            {
                throw new InvalidOperationException();
            }
            // The pattern match rejects null and other types, and binds the typed value used
            // below.
            if (!(value is TorlafenEnvOptions option))
            {
                throw new InvalidOperationException();
            }
            // Add throws ArgumentException if the key already exists.
            _storage.EnvOptions.Add(key, option);

            return Task.CompletedTask;
        }

        public override Task DeleteAsync(TorlafenMetaModelInfo.Contents content, string key)
        {
            if (content != TorlafenMetaModelInfo.Contents.EnvOptions)
            {
                throw new InvalidOperationException();
            }
            // An absent key is ignored.
            if (_storage.EnvOptions.ContainsKey(key))
            {
                _storage.EnvOptions.Remove(key);
            }

            return Task.CompletedTask;
        }

        public override Task<T> RetrieveAsync<T>(TorlafenMetaModelInfo.Contents content, string key, string defType)
        {
            if (content != TorlafenMetaModelInfo.Contents.EnvOptions)
            {
                throw new InvalidOperationException();
            }
            // defType must be exactly "EnvOptions". A null defType throws NullReferenceException.
            if (!defType.Equals("EnvOptions"))
            {
                throw new InvalidOperationException();
            }
            // A missing key throws KeyNotFoundException.
            var option = CastType<T>(_storage.EnvOptions[key]);

            return Task.FromResult(option);
        }

        public override Task UpdateAsync<T>(TorlafenMetaModelInfo.Contents content, T value, string key)
        {
            if (content != TorlafenMetaModelInfo.Contents.EnvOptions)
            {
                throw new InvalidOperationException();
            }
            if (!(value is TorlafenEnvOptions))
            {
                throw new InvalidOperationException();
            }
            // This overwrites an existing entry or adds a new one.
            _storage.EnvOptions[key] = value as TorlafenEnvOptions;

            return Task.CompletedTask;
        }
    }
}
