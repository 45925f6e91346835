/*
 * Holds reference data object arrays in the in-memory storage taken from
 * AlfaInMemoryStorage.Instance, mapping each string key to one ReferenceDataObjectArray. All four
 * overrides guard on the ReferenceData content category first and throw InvalidOperationException
 * for any other; writes also require a ReferenceDataObjectArray value. Nothing here awaits, so
 * results and exceptions are produced immediately, and the tasks returned are already complete.
 */
using System;
using System.Threading.Tasks;
using AlfaCore.ReferenceData;

namespace AlfaCore.Providers.InMemoryCache.MetaModels
{
    public class AlfaInMemoryReferenceDataProvider : ProviderMMBase
    {
        private readonly AlfaInMemoryStorage _storage;

        /// <summary>
        /// The storage reference is read once at construction and kept for the provider's lifetime.
        /// </summary>
        public AlfaInMemoryReferenceDataProvider() => _storage = AlfaInMemoryStorage.Instance;

        public override Task CreateAsync<T>(AlfaMetaModelInfo.Contents content, T value, string key)
        {
            if (AlfaMetaModelInfo.Contents.ReferenceData != content) throw new InvalidOperationException();
            // A null value or any other type is rejected before touching storage, so a failed
            // create leaves storage unchanged.
            if (!(value is ReferenceDataObjectArray)) throw new InvalidOperationException();
            _storage.ReferenceDataObjectArray.Add(key, value as ReferenceDataObjectArray);
            return Task.CompletedTask;
        }

        public override Task DeleteAsync(AlfaMetaModelInfo.Contents content, string key)
        {
            if (AlfaMetaModelInfo.Contents.ReferenceData != content) throw new InvalidOperationException();
            // A missing key is ignored instead of reported.
            if (_storage.ReferenceDataObjectArray.ContainsKey(key)) _storage.ReferenceDataObjectArray.Remove(key);
            return Task.CompletedTask;
        }

        public override Task<T> RetrieveAsync<T>(AlfaMetaModelInfo.Contents content, string key, string defType)
        {
            if (AlfaMetaModelInfo.Contents.ReferenceData != content) throw new InvalidOperationException();
            // defType must equal "ReferenceDataObject" exactly; a null defType throws
            // NullReferenceException from the Equals call.
            if (!defType.Equals("ReferenceDataObject")) throw new InvalidOperationException();
            return Task.FromResult(CastType<T>(_storage.ReferenceDataObjectArray[key]));
        }

        public override Task UpdateAsync<T>(AlfaMetaModelInfo.Contents content, T value, string key)
        {
            if (AlfaMetaModelInfo.Contents.ReferenceData != content) throw new InvalidOperationException();
            if (!(value is ReferenceDataObjectArray)) throw new InvalidOperationException();
            _storage.ReferenceDataObjectArray[key] = value as ReferenceDataObjectArray;
            return Task.CompletedTask;
        }
    }
}
