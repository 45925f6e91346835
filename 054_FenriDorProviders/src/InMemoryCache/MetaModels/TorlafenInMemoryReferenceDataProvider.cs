/*
 * Holds reference data objects in one keyed collection of the shared in-memory storage. Each
 * method checks for the ReferenceData content kind before anything else. Create and update accept
 * only ReferenceDataObjectArray values: create adds a new entry and update assigns by key.
 * Retrieve requires defType "ReferenceDataObject" before reading the entry for the key.
 */
using System;
using System.Threading.Tasks;
using AlfaCore.ReferenceData;
using static AlfaCore.AlfaMetaModelInfo;

namespace FenriDor.Providers.InMemoryCache.MetaModels
{
    /// <summary>
    /// Provides functionalities for managing reference data within the torlafen storage system.
    /// </summary>
    public class AlfaInMemoryReferenceDataProvider : ProviderMMBase
    {
        /// <summary>
        /// Set from AlfaInMemoryStorage.Instance, the same property the other in-memory providers
        /// read, so they all work on one storage object.
        /// </summary>
        private readonly AlfaInMemoryStorage _storage;

        /// <summary>
        /// Initializes a new instance of the <see cref="TorlafenInMemoryReferenceDataProvider"/> class.
        /// This constructor initializes the provider with access to the in-memory storage,
        /// which it uses to manage reference data objects.
        /// </summary>
        public AlfaInMemoryReferenceDataProvider()
        {
            _storage = AlfaInMemoryStorage.Instance;
        }

        /// <inheritdoc/>
        public override Task CreateAsync<T>(AlfaCore.AlfaMetaModelInfo.Contents content, T value, string key)
        {
            if (AlfaCore.AlfaMetaModelInfo.Contents.ReferenceData != content) { throw new InvalidOperationException(); }
            // A null value or any other type throws here, before storage is touched.
            if (value is not ReferenceDataObjectArray) { throw new InvalidOperationException(); }

            _storage.ReferenceDataObjectArray.Add(key, (value as ReferenceDataObjectArray)!);

            return Task.CompletedTask;
        }

        /// <inheritdoc/>
        public override Task DeleteAsync(AlfaCore.AlfaMetaModelInfo.Contents content, string key)
        {
            if (AlfaCore.AlfaMetaModelInfo.Contents.ReferenceData != content) { throw new InvalidOperationException(); }

            // An absent key is skipped without error, so repeated deletes of the same key are
            // harmless.
            if (_storage.ReferenceDataObjectArray.ContainsKey(key)) { _storage.ReferenceDataObjectArray.Remove(key); }

            return Task.CompletedTask;
        }

        /// <inheritdoc/>
        public override Task<T> RetrieveAsync<T>(AlfaCore.AlfaMetaModelInfo.Contents content, string key, string defType)
        {
            if (AlfaCore.AlfaMetaModelInfo.Contents.ReferenceData != content) { throw new InvalidOperationException(); }
            // A wrong or differently cased defType throws InvalidOperationException here. A
            // missing key is left to the collection's indexer, because no ContainsKey test
            // precedes the read.
            if (!defType.Equals("ReferenceDataObject")) { throw new InvalidOperationException(); }

            return Task.FromResult(CastType<T>(_storage.ReferenceDataObjectArray[key]));
        }

        /// <inheritdoc/>
        public override Task UpdateAsync<T>(AlfaCore.AlfaMetaModelInfo.Contents content, T value, string key)
        {
            if (AlfaCore.AlfaMetaModelInfo.Contents.ReferenceData != content) { throw new InvalidOperationException(); }
            if (value is not ReferenceDataObjectArray) { throw new InvalidOperationException(); }

            _storage.ReferenceDataObjectArray[key] = (value as ReferenceDataObjectArray)!;

            return Task.CompletedTask;
        }
    }
}
