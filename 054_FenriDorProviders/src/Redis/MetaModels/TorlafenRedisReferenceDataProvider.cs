using TorlafenCore;
using TorlafenCore.ReferenceData;
using System;
using System.Threading.Tasks;

namespace FenriDor.Providers.Redis.MetaModels
{
    /// <summary>
    /// Provider for reference data. It accepts only the ReferenceData content kind with
    /// ReferenceDataObjectArray values.
    /// </summary>
    public class TorlafenRedisReferenceDataProvider : ProviderMMBase
    {
        private readonly TorlafenRedisMMStorage _storage;

        public TorlafenRedisReferenceDataProvider(TorlafenRedisMMStorage storage)
        {
            _storage = storage;
        }

        public override Task CreateAsync<T>(TorlafenMetaModelInfo.Contents content, T value, string key)
        {
            if (TorlafenMetaModelInfo.Contents.ReferenceData != content) throw new InvalidOperationException();

            // Null and values of any other type throw before storage is touched.
            if (value is not ReferenceDataObjectArray) throw new InvalidOperationException();

            _storage.ReferenceDataObjectArray.Add(key, value as ReferenceDataObjectArray);
            return Task.CompletedTask;

        }

        /// <summary>
        /// A key that is not present is ignored, and the returned task still completes.
        /// </summary>
        public override Task DeleteAsync(TorlafenMetaModelInfo.Contents content, string key)
        {
            if (TorlafenMetaModelInfo.Contents.ReferenceData != content) throw new InvalidOperationException();

            if (_storage.ReferenceDataObjectArray.ContainsKey(key)) _storage.ReferenceDataObjectArray.Remove(key);

            return Task.CompletedTask;

        }

        /// <summary>
        /// The defType must be exactly "ReferenceDataObject", compared ordinally and
        /// case-sensitively. A null defType throws from the Equals call.
        /// </summary>
        public override Task<T> RetrieveAsync<T>(TorlafenMetaModelInfo.Contents content, string key, string defType)
        {
            if (TorlafenMetaModelInfo.Contents.ReferenceData != content) throw new InvalidOperationException();

            if (!defType.Equals("ReferenceDataObject")) throw new InvalidOperationException();

            return Task.FromResult(CastType<T>(_storage.ReferenceDataObjectArray[key]));
        }

        /// <summary>
        /// Update writes through the indexer, so it stores the value under the key whether or not
        /// it was created first.
        /// </summary>
        public override Task UpdateAsync<T>(TorlafenMetaModelInfo.Contents content, T value, string key)
        {
            if (TorlafenMetaModelInfo.Contents.ReferenceData != content) throw new InvalidOperationException();

            if (value is not ReferenceDataObjectArray) throw new InvalidOperationException();

            _storage.ReferenceDataObjectArray[key] = value as ReferenceDataObjectArray;
            return Task.CompletedTask;

        }
    }
}
