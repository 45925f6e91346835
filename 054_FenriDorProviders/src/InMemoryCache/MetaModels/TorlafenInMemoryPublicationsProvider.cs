using TorlafenCore;
using static TorlafenCore.TorlafenMetaModelInfo;

namespace FenriDor.Providers.InMemoryCache.MetaModels
{
    /// <inheritdoc/>
    public class TorlafenInMemoryPublicationsProvider : ProviderMMBase
    {
        private readonly TorlafenInMemoryStorage _storage;

        /// <summary>
        /// Initializes a new instance of the <see cref="TorlafenInMemoryPublicationsProvider"/> class.
        /// This constructor initializes the provider with access to the in-memory storage,
        /// which it uses to manage publication-related metadata.
        /// </summary>
        public TorlafenInMemoryPublicationsProvider()
        {
            _storage = TorlafenInMemoryStorage.Instance;
        }

        /// <inheritdoc/>
        public override Task CreateAsync<T>(TorlafenCore.TorlafenMetaModelInfo.Contents content, T value, string key)
        {
            // Only the Publications content kind is served, and only TorlafenPublicationDefArray
            // values are accepted.
            if (TorlafenCore.TorlafenMetaModelInfo.Contents.Publications != content) { throw new InvalidOperationException(); }
            if (value is not TorlafenPublicationDefArray) { throw new InvalidOperationException(); }

            // Add is used here, so a duplicate key is not overwritten. Replacing an entry goes
            // through UpdateAsync.
            _storage.PublicationArray.Add(key, (value as TorlafenPublicationDefArray)!);

            return Task.CompletedTask;
        }

        /// <inheritdoc/>
        public override Task DeleteAsync(TorlafenCore.TorlafenMetaModelInfo.Contents content, string key)
        {
            if (TorlafenCore.TorlafenMetaModelInfo.Contents.Publications != content) { throw new InvalidOperationException(); }

            // The key is checked first, so deleting an unknown key does nothing.
            if (_storage.PublicationArray.ContainsKey(key)) { _storage.PublicationArray.Remove(key); }

            return Task.CompletedTask;
        }

        /// <inheritdoc/>
        public override Task<T> RetrieveAsync<T>(TorlafenCore.TorlafenMetaModelInfo.Contents content, string key, string defType)
        {
            if (TorlafenCore.TorlafenMetaModelInfo.Contents.Publications != content) { throw new InvalidOperationException(); }
            // "Publication" is the only defType accepted, compared case-sensitively.
            if (!defType.Equals("Publication")) { throw new InvalidOperationException(); }

            return Task.FromResult(CastType<T>(_storage.PublicationArray[key]));
        }

        /// <inheritdoc/>
        public override Task UpdateAsync<T>(TorlafenCore.TorlafenMetaModelInfo.Contents content, T value, string key)
        {
            if (TorlafenCore.TorlafenMetaModelInfo.Contents.Publications != content) { throw new InvalidOperationException(); }
            if (value is not TorlafenPublicationDefArray) { throw new InvalidOperationException(); }

            // The indexer writes the entry whether or not the key already exists.
            _storage.PublicationArray[key] = (value as TorlafenPublicationDefArray)!;

            return Task.CompletedTask;
        }
    }
}
