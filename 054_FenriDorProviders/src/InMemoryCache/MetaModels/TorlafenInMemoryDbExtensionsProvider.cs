using TorlafenCore;
using System;
using System.Threading.Tasks;

namespace FenriDor.Providers.InMemoryCache.MetaModels
{
    /// <summary>
    /// The DbExtension category maps only to database views in DbViewArray. Every method rejects
    /// other categories.
    /// </summary>
    public class TorlafenInMemoryDbExtensionsProvider : ProviderMMBase
    {
        private readonly TorlafenInMemoryStorage _storage;

        public TorlafenInMemoryDbExtensionsProvider()
        {
            _storage = TorlafenInMemoryStorage.Instance;
        }

        public override Task CreateAsync<T>(TorlafenMetaModelInfo.Contents content, T value, string key)
        {
            if (content != TorlafenMetaModelInfo.Contents.DbExtension)
            {
                throw new InvalidOperationException();
            }
            if (!(value is TorlafenDbViewArray))
            {
                throw new InvalidOperationException();
            }
            // Add throws ArgumentException on a duplicate key.
            _storage.DbViewArray.Add(key, value as TorlafenDbViewArray);

            return Task.CompletedTask;
        }

        public override Task DeleteAsync(TorlafenMetaModelInfo.Contents content, string key)
        {
            if (content != TorlafenMetaModelInfo.Contents.DbExtension)
            {
                throw new InvalidOperationException();
            }
            // Removing an absent key is silently ignored.
            if (_storage.DbViewArray.ContainsKey(key))
            {
                _storage.DbViewArray.Remove(key);
            }

            return Task.CompletedTask;
        }

        public override Task<T> RetrieveAsync<T>(TorlafenMetaModelInfo.Contents content, string key, string defType)
        {
            if (content != TorlafenMetaModelInfo.Contents.DbExtension)
            {
                throw new InvalidOperationException();
            }
            // The accepted defType is "DbView", which differs from the category name DbExtension.
            // A null defType throws NullReferenceException.
            if (!defType.Equals("DbView"))
            {
                throw new InvalidOperationException();
            }

            // A missing key throws KeyNotFoundException.
            var desingArray = CastType<T>(_storage.DbViewArray[key]);

            return Task.FromResult(desingArray);
        }

        public override Task UpdateAsync<T>(TorlafenMetaModelInfo.Contents content, T value, string key)
        {
            if (content != TorlafenMetaModelInfo.Contents.DbExtension)
            {
                throw new InvalidOperationException();
            }
            if (!(value is TorlafenDbViewArray))
            {
                throw new InvalidOperationException();
            }
            // The indexer set upserts the entry.
            _storage.DbViewArray[key] = value as TorlafenDbViewArray;

            return Task.CompletedTask;
        }
    }
}
