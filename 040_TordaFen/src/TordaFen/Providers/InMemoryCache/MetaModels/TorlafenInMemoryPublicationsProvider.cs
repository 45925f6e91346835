using System;
using System.Threading.Tasks;

namespace TordaFen.Providers.InMemoryCache.MetaModels
{
    /// <summary>
    /// Keeps publication definitions in the shared storage and serves only the Publications content
    /// area.
    /// </summary>
    public class TorlafenInMemoryPublicationsProvider : ProviderMMBase
    {
        private readonly TorlafenInMemoryStorage _storage;

        public TorlafenInMemoryPublicationsProvider() => _storage = TorlafenInMemoryStorage.Instance;

        public override Task CreateAsync<T>(TorlafenMetaModelInfo.Contents content, T value, string key)
        {
            if (TorlafenMetaModelInfo.Contents.Publications != content) throw new InvalidOperationException();
            if (!(value is TorlafenPublicationDefArray)) throw new InvalidOperationException();
            // Throws if the key already exists. Use UpdateAsync to replace an entry.
            _storage.PublicationArray.Add(key, value as TorlafenPublicationDefArray);
            return Task.CompletedTask;
        }

        public override Task DeleteAsync(TorlafenMetaModelInfo.Contents content, string key)
        {
            if (TorlafenMetaModelInfo.Contents.Publications != content) throw new InvalidOperationException();
            // An unknown key is ignored and does not throw.
            if (_storage.PublicationArray.ContainsKey(key)) _storage.PublicationArray.Remove(key);
            return Task.CompletedTask;
        }

        public override Task<T> RetrieveAsync<T>(TorlafenMetaModelInfo.Contents content, string key, string defType)
        {
            if (TorlafenMetaModelInfo.Contents.Publications != content) throw new InvalidOperationException();
            // Only the "Publication" kind is accepted, and a null defType throws
            // NullReferenceException. A missing key throws KeyNotFoundException.
            if (!defType.Equals("Publication")) throw new InvalidOperationException();
            return Task.FromResult(CastType<T>(_storage.PublicationArray[key]));
        }

        public override Task UpdateAsync<T>(TorlafenMetaModelInfo.Contents content, T value, string key)
        {
            if (TorlafenMetaModelInfo.Contents.Publications != content) throw new InvalidOperationException();
            if (!(value is TorlafenPublicationDefArray)) throw new InvalidOperationException();
            // The indexer inserts or overwrites, so an update never fails on a missing key.
            _storage.PublicationArray[key] = value as TorlafenPublicationDefArray;
            return Task.CompletedTask;
        }
    }
}
