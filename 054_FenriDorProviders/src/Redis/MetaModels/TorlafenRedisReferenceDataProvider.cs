/*
 * Stores reference data object arrays under string keys in the ReferenceDataObjectArray collection
 * of the storage object given to the constructor, and accepts only the ReferenceData content kind.
 * Create adds with Add, update assigns through the indexer, and delete removes a key only when it
 * is present. Retrieve reads by key once defType matches. All four methods return completed tasks
 * and throw synchronously when a check fails.
 */
using AlfaCore;
using AlfaCore.ReferenceData;
using System;
using System.Threading.Tasks;

namespace FenriDor.Providers.Redis.MetaModels
{
    public class AlfaRedisReferenceDataProvider : ProviderMMBase
    {
        private readonly AlfaRedisMMStorage _storage;

        public AlfaRedisReferenceDataProvider(AlfaRedisMMStorage storage)
        {
            _storage = storage;
        }

        public override Task CreateAsync<T>(AlfaMetaModelInfo.Contents content, T value, string key)
        {
            if (AlfaMetaModelInfo.Contents.ReferenceData != content) throw new InvalidOperationException();

            // A null value fails this type test too, so the cast below never yields null.
            if (value is not ReferenceDataObjectArray) throw new InvalidOperationException();

            _storage.ReferenceDataObjectArray.Add(key, value as ReferenceDataObjectArray);
            return Task.CompletedTask;

        }

        public override Task DeleteAsync(AlfaMetaModelInfo.Contents content, string key)
        {
            if (AlfaMetaModelInfo.Contents.ReferenceData != content) throw new InvalidOperationException();

            // Deleting an absent key does nothing and raises no error.
            if (_storage.ReferenceDataObjectArray.ContainsKey(key)) _storage.ReferenceDataObjectArray.Remove(key);

            return Task.CompletedTask;

        }

        public override Task<T> RetrieveAsync<T>(AlfaMetaModelInfo.Contents content, string key, string defType)
        {
            if (AlfaMetaModelInfo.Contents.ReferenceData != content) throw new InvalidOperationException();

            // defType must be exactly "ReferenceDataObject", while the content kind is named
            // ReferenceData. A null defType throws NullReferenceException from Equals.
            if (!defType.Equals("ReferenceDataObject")) throw new InvalidOperationException();

            return Task.FromResult(CastType<T>(_storage.ReferenceDataObjectArray[key]));
        }

        public override Task UpdateAsync<T>(AlfaMetaModelInfo.Contents content, T value, string key)
        {
            if (AlfaMetaModelInfo.Contents.ReferenceData != content) throw new InvalidOperationException();

            if (value is not ReferenceDataObjectArray) throw new InvalidOperationException();

            _storage.ReferenceDataObjectArray[key] = value as ReferenceDataObjectArray;
            return Task.CompletedTask;

        }
    }
}
