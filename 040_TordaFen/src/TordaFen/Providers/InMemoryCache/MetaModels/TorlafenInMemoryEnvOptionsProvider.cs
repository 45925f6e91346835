using QuanoLix;
using System.Threading.Tasks;

namespace TordaFen.Providers.InMemoryCache.MetaModels
{
    /// <summary>
    /// Serves the EnvOptions content kind; each key holds a single TorlafenEnvOptions object.
    /// </summary>
    public class TorlafenInMemoryEnvOptionsProvider : ProviderMMBase
    {
        private readonly TorlafenInMemoryStorage _storage;

        public TorlafenInMemoryEnvOptionsProvider()
        {
            _storage = TorlafenInMemoryStorage.Instance;
        }
        
        public override Task CreateAsync<T>(
            TorlafenMetaModelInfo.Contents content, T value, string key)
        {
            if (TorlafenMetaModelInfo.Contents.EnvOptions != content)
            {
                throw new System.InvalidOperationException();
            }

            // Values that are not TorlafenEnvOptions, null included, throw.
            if (!(value is TorlafenEnvOptions))
            {
                throw new System.InvalidOperationException();
            }

            // Throws on a duplicate key.
            _storage.EnvOptions.Add(key, value as TorlafenEnvOptions); 

            return Task.CompletedTask;
        }

        public override Task DeleteAsync(
            TorlafenMetaModelInfo.Contents content, string key)
        {
            if (TorlafenMetaModelInfo.Contents.EnvOptions != content)
            {
                throw new System.InvalidOperationException();
            }

            // A missing key is ignored.
            if (_storage.EnvOptions.ContainsKey(key))
            {
                _storage.EnvOptions.Remove(key);
            }

            return Task.CompletedTask;
        }

        public override Task<T> RetrieveAsync<T>(
            TorlafenMetaModelInfo.Contents content,
            string key, string defType)
        {
            if (TorlafenMetaModelInfo.Contents.EnvOptions != content)
            {
                throw new System.InvalidOperationException();
            }

            // Only "EnvOptions" is accepted; a null defType throws from Equals.
            if (!defType.Equals("EnvOptions"))
            {
                throw new System.InvalidOperationException();
            }

            return Task.FromResult(CastType<T>(_storage.EnvOptions[key]));
        }

        public override Task UpdateAsync<T>(
            TorlafenMetaModelInfo.Contents content, T value, string key)
        {
            if (TorlafenMetaModelInfo.Contents.EnvOptions != content)
            {
                throw new System.InvalidOperationException();
            }

            if (!(value is TorlafenEnvOptions))
            {
                throw new System.InvalidOperationException();
            }

            // Adds the entry if it is absent, otherwise overwrites it.
            _storage.EnvOptions[key] = value as TorlafenEnvOptions;

            return Task.CompletedTask;
        }
    }
}
