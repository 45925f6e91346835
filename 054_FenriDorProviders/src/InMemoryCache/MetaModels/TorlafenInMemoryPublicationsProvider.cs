/*
 * Stores publication definitions under a string key in a single collection of the shared in-memory
 * storage. Every method first requires the Publications content kind. Creating and updating accept
 * only AlfaPublicationDefArray values, retrieving requires the defType "Publication", and deleting
 * ignores keys that are not present.
 */
using System;
using System.Threading.Tasks;
using AlfaCore;
using static AlfaCore.AlfaMetaModelInfo;

namespace FenriDor.Providers.InMemoryCache.MetaModels
{
    /// <inheritdoc/>
    public class AlfaInMemoryPublicationsProvider : ProviderMMBase
    {
        private readonly AlfaInMemoryStorage _storage;

        /// <summary>
        /// Initializes a new instance of the <see cref="TorlafenInMemoryPublicationsProvider"/> class.
        /// This constructor initializes the provider with access to the in-memory storage,
        /// which it uses to manage publication-related metadata.
        /// </summary>
        public AlfaInMemoryPublicationsProvider()
        {
            _storage = AlfaInMemoryStorage.Instance;
        }

        /// <inheritdoc/>
        public override Task CreateAsync<T>(AlfaCore.AlfaMetaModelInfo.Contents content, T value, string key)
        {
            // Only the Publications content kind is served, and only TorlafenPublicationDefArray
            // values are accepted.
            if (AlfaCore.AlfaMetaModelInfo.Contents.Publications != content) { throw new InvalidOperationException(); }
            // A null value also fails this test, so null is rejected with
            // InvalidOperationException.
            if (value is not AlfaPublicationDefArray) { throw new InvalidOperationException(); }

            // Uses Add; UpdateAsync assigns through the indexer instead, which with dictionary
            // semantics also writes over an existing key.
            _storage.PublicationArray.Add(key, (value as AlfaPublicationDefArray)!);

            return Task.CompletedTask;
        }

        /// <inheritdoc/>
        public override Task DeleteAsync(AlfaCore.AlfaMetaModelInfo.Contents content, string key)
        {
            if (AlfaCore.AlfaMetaModelInfo.Contents.Publications != content) { throw new InvalidOperationException(); }

            // The ContainsKey test makes deleting an absent key a silent no-op rather than an
            // error.
            if (_storage.PublicationArray.ContainsKey(key)) { _storage.PublicationArray.Remove(key); }

            return Task.CompletedTask;
        }

        /// <inheritdoc/>
        public override Task<T> RetrieveAsync<T>(AlfaCore.AlfaMetaModelInfo.Contents content, string key, string defType)
        {
            if (AlfaCore.AlfaMetaModelInfo.Contents.Publications != content) { throw new InvalidOperationException(); }
            // Checked after the content kind, so a wrong kind is reported first. A null defType
            // throws NullReferenceException at Equals, and the comparison is ordinal and case
            // sensitive.
            if (!defType.Equals("Publication")) { throw new InvalidOperationException(); }

            return Task.FromResult(CastType<T>(_storage.PublicationArray[key]));
        }

        /// <inheritdoc/>
        public override Task UpdateAsync<T>(AlfaCore.AlfaMetaModelInfo.Contents content, T value, string key)
        {
            if (AlfaCore.AlfaMetaModelInfo.Contents.Publications != content) { throw new InvalidOperationException(); }
            if (value is not AlfaPublicationDefArray) { throw new InvalidOperationException(); }

            _storage.PublicationArray[key] = (value as AlfaPublicationDefArray)!;

            return Task.CompletedTask;
        }
    }
}
