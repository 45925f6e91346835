using System;
using System.Threading.Tasks;
using AlfaCore;
namespace FenriDor.Providers.InMemoryCache.MetaModels
{

    /// <summary>
    /// Provides functionalities for managing multiple cultures in the application's in-memory storage.
    /// </summary>
    public class AlfaInMemoryMultiCulturesProvider : ProviderMMBase
    {
        /// <summary>
        /// Holds the shared storage instance, so every provider reads and writes the same
        /// collections.
        /// </summary>
        private readonly AlfaInMemoryStorage _storage;

        /// <summary>
        /// Initializes a new instance of the <see cref="TorlafenInMemoryMultiCulturesProvider"/> class.
        /// This constructor sets up the instance by obtaining a reference to the singleton instance of
        /// <see cref="TorlafenInMemoryStorage"/> used to store multiple cultures managers.
        /// </summary>
        public AlfaInMemoryMultiCulturesProvider()
        {
            _storage = AlfaInMemoryStorage.Instance;
        }

        /// <inheritdoc/>
        public override Task CreateAsync<T>(AlfaCore.AlfaMetaModelInfo.Contents content, T value, string key)
        {
            // Both the plain and the API multi-culture content kinds share one collection, so
            // either one is accepted here.
            if (AlfaCore.AlfaMetaModelInfo.Contents.MultiCultures != content
                && AlfaCore.AlfaMetaModelInfo.Contents.APICultures != content)
            {
                throw new InvalidOperationException();
            }
            // Only a TorlafenMultiCultureManager may be stored. Any other value type is rejected
            // before the storage is touched.
            if (value is not AlfaMultiCultureManager) { throw new InvalidOperationException(); }

            // Add is used rather than the indexer, so creating an existing key does not silently
            // replace its entry. Use UpdateAsync to replace one.
            _storage.MultiCultureManager.Add(key, (value as AlfaMultiCultureManager)!);

            return Task.CompletedTask;
        }

        /// <summary>
        /// This method asynchronously deletes a multi-culture manager from the torlafen storage based on the provided content and key.
        /// If no multi-culture manager exists for the provided key, nothing is removed.
        /// If the content is not applicable for this operation, an exception is thrown.
        /// </summary>
        /// <param name="content">
        /// The content information that specifies the type of content to be deleted.
        /// This parameter is expected to be one of the specific content types defined within
        /// <see cref="TorlafenCore.TorlafenMetaModelInfo.Contents"/>.
        /// </param>
        /// <param name="key">The unique identifier for the multi-culture manager to be deleted.</param>
        /// <returns>A completed task signifying whether the delete operation was performed without errors.</returns>
        /// <exception cref="InvalidOperationException">
        /// Thrown if the content type is not supported for this operation.
        /// </exception>
        public override Task DeleteAsync(AlfaCore.AlfaMetaModelInfo.Contents content, string key)
        {
            if (AlfaCore.AlfaMetaModelInfo.Contents.MultiCultures != content
                && AlfaCore.AlfaMetaModelInfo.Contents.APICultures != content)
            {
                throw new InvalidOperationException();
            }
            // The key is checked first, so deleting a key that is absent does nothing and does not
            // throw.
            if (_storage.MultiCultureManager.ContainsKey(key)) { _storage.MultiCultureManager.Remove(key); }

            return Task.CompletedTask;
        }

        /// <inheritdoc/>
        public override Task<T> RetrieveAsync<T>(AlfaCore.AlfaMetaModelInfo.Contents content, string key, string defType)
        {
            if (AlfaCore.AlfaMetaModelInfo.Contents.MultiCultures != content
                && AlfaCore.AlfaMetaModelInfo.Contents.APICultures != content)
            {
                throw new InvalidOperationException();
            }
            // defType must be exactly "APICulture" or "MMCulture", compared case-sensitively. Both
            // names read from the same collection.
            if (!defType.Equals("APICulture") && !defType.Equals("MMCulture")) { throw new InvalidOperationException(); }

            // The key is read with the indexer, so a missing key is not turned into a default
            // value here.
            return Task.FromResult(CastType<T>(_storage.MultiCultureManager[key]));
        }

        /// <inheritdoc/>
        public override Task UpdateAsync<T>(AlfaCore.AlfaMetaModelInfo.Contents content, T value, string key)
        {
            if (AlfaCore.AlfaMetaModelInfo.Contents.MultiCultures != content
                && AlfaCore.AlfaMetaModelInfo.Contents.APICultures != content)
            {
                throw new InvalidOperationException();
            }
            if (value is not AlfaMultiCultureManager) { throw new InvalidOperationException(); }

            // The indexer both inserts and overwrites, so this update also creates an entry whose
            // key did not exist.
            _storage.MultiCultureManager[key] = (value as AlfaMultiCultureManager)!;

            return Task.CompletedTask;
        }
    }
}
