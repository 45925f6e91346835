using QuanoLix;
using System.Threading.Tasks;

namespace TordaFen.Providers.InMemoryCache.MetaModels
{
    /// <summary>
    /// Serves the Icons content kind from the shared IconArray store.
    /// </summary>
    public class TorlafenInMemoryIconsProvider : ProviderMMBase
    {
        /// <summary>
        /// This field is public, so callers outside the class can reach the shared storage
        /// directly.
        /// </summary>
        public readonly TorlafenInMemoryStorage _storage;

        public TorlafenInMemoryIconsProvider()
        {
            _storage = TorlafenInMemoryStorage.Instance;
        }   

        public override Task CreateAsync<T>(
            TorlafenMetaModelInfo.Contents content, T value, string key)
        {
            if (TorlafenMetaModelInfo.Contents.Icons != content)
            {
                throw new System.InvalidOperationException();
            }

            // Values that are not TorlafenIconArray, null included, throw.
            if (!(value is TorlafenIconArray))
            {
                throw new System.InvalidOperationException();
            }

            // Throws if the key already exists.
            _storage.IconArray.Add(key, value as TorlafenIconArray);

            return Task.CompletedTask;
        }

        public override Task DeleteAsync(
            TorlafenMetaModelInfo.Contents content, string key)
        {
            if (TorlafenMetaModelInfo.Contents.Icons != content)
            {
                throw new System.InvalidOperationException();
            }

            // Deleting a missing key does nothing.
            if (_storage.IconArray.ContainsKey(key))
            {
                _storage.IconArray.Remove(key);
            }

            return Task.CompletedTask;
        }

        public override Task<T> RetrieveAsync<T>(
            TorlafenMetaModelInfo.Contents content, 
            string key, string defType)
        {
            if (TorlafenMetaModelInfo.Contents.Icons != content)
            {
                throw new System.InvalidOperationException();
            }

            // Only "Icon" is accepted; a null defType throws from Equals.
            if (!defType.Equals("Icon"))
            {
                throw new System.InvalidOperationException();
            }

            return Task.FromResult(CastType<T>(_storage.IconArray[key]));
        }

        public override Task UpdateAsync<T>(
            TorlafenMetaModelInfo.Contents content, T value, string key)
        {
            if (TorlafenMetaModelInfo.Contents.Icons != content)
            {
                throw new System.InvalidOperationException();
            }

            if (!(value is TorlafenIconArray))
            {
                throw new System.InvalidOperationException();
            }

            // Creates the entry if it is absent, otherwise replaces it.
            _storage.IconArray[key] = value as TorlafenIconArray;

            return Task.CompletedTask;
        }
    }
}
