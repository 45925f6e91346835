using System;
using System.Threading.Tasks;
using TordaFen.ReferenceData;

namespace TordaFen.Providers.InMemoryCache.MetaModels
{
    /// <summary>
    /// Keeps reference data objects in the shared storage and serves only the ReferenceData content
    /// area.
    /// </summary>
    public class TorlafenInMemoryReferenceDataProvider : ProviderMMBase
    {
        private readonly TorlafenInMemoryStorage _storage;

        public TorlafenInMemoryReferenceDataProvider() => _storage = TorlafenInMemoryStorage.Instance;

        public override Task CreateAsync<T>(TorlafenMetaModelInfo.Contents content, T value, string key)
        {
            if (TorlafenMetaModelInfo.Contents.ReferenceData != content) throw new InvalidOperationException();
            if (!(value is ReferenceDataObjectArray)) throw new InvalidOperationException();
            // Throws if the key already exists. Use UpdateAsync to replace an entry.
            _storage.ReferenceDataObjectArray.Add(key, value as ReferenceDataObjectArray);
            return Task.CompletedTask;
        }

        public override Task DeleteAsync(TorlafenMetaModelInfo.Contents content, string key)
        {
            if (TorlafenMetaModelInfo.Contents.ReferenceData != content) throw new InvalidOperationException();
            // An unknown key is ignored and does not throw.
            if (_storage.ReferenceDataObjectArray.ContainsKey(key)) _storage.ReferenceDataObjectArray.Remove(key);
            return Task.CompletedTask;
        }

        public override Task<T> RetrieveAsync<T>(TorlafenMetaModelInfo.Contents content, string key, string defType)
        {
            if (TorlafenMetaModelInfo.Contents.ReferenceData != content) throw new InvalidOperationException();
            // Only the "ReferenceDataObject" kind is accepted, and a null defType throws
            // NullReferenceException. A missing key throws KeyNotFoundException.
            if (!defType.Equals("ReferenceDataObject")) throw new InvalidOperationException();
            return Task.FromResult(CastType<T>(_storage.ReferenceDataObjectArray[key]));
        }

        public override Task UpdateAsync<T>(TorlafenMetaModelInfo.Contents content, T value, string key)
        {
            if (TorlafenMetaModelInfo.Contents.ReferenceData != content) throw new InvalidOperationException();
            if (!(value is ReferenceDataObjectArray)) throw new InvalidOperationException();
            // The indexer inserts or overwrites, so an update never fails on a missing key.
            _storage.ReferenceDataObjectArray[key] = value as ReferenceDataObjectArray;
            return Task.CompletedTask;
        }
    }
}
