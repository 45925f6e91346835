/*
 * Stores ADIF scheme arrays in memory under string keys, using the create, delete, retrieve and
 * update operations of ProviderMMBase. Each operation first rejects any content kind other than
 * ADIFSchemes with InvalidOperationException. It then works synchronously on the storage's
 * ADIF_SchemeArray collection and returns a completed task.
 */
using System;
using System.Threading.Tasks;

namespace AlfaCore.Providers.InMemoryCache.MetaModels
{
    public class AlfaInMemoryADIFSchemesProvider : ProviderMMBase
    {
        /// <summary>
        /// Set once from AlfaInMemoryStorage.Instance; every method works on its ADIF_SchemeArray
        /// collection.
        /// </summary>
        private readonly AlfaInMemoryStorage _storage;
        public AlfaInMemoryADIFSchemesProvider()
        {
            _storage = AlfaInMemoryStorage.Instance;
        }

        public override Task CreateAsync<T>(AlfaMetaModelInfo.Contents content, T value, string key)
        {
            if (AlfaMetaModelInfo.Contents.ADIFSchemes != content) throw new InvalidOperationException();
            // The is test is also false for null, so a null value throws here and the as cast
            // below never yields null.
            if (!(value is ADIF_SchemeArray)) throw new InvalidOperationException();
            _storage.ADIF_SchemeArray.Add(key, value as ADIF_SchemeArray);

            return Task.CompletedTask;
        }

        public override Task DeleteAsync(AlfaMetaModelInfo.Contents content, string key)
        {
            if (AlfaMetaModelInfo.Contents.ADIFSchemes != content) throw new InvalidOperationException();
            // The ContainsKey guard makes deleting an absent key a silent no-op.
            if (_storage.ADIF_SchemeArray.ContainsKey(key))
            {
                _storage.ADIF_SchemeArray.Remove(key);
            }

            return Task.CompletedTask;
        }

        public override Task<T> RetrieveAsync<T>(AlfaMetaModelInfo.Contents content, string key, string defType)
        {
            if (AlfaMetaModelInfo.Contents.ADIFSchemes != content) throw new InvalidOperationException();
            // defType must equal "ADIFScheme" exactly (ordinal); a null defType throws
            // NullReferenceException.
            if (!defType.Equals("ADIFScheme")) throw new InvalidOperationException();
            // Unlike DeleteAsync, no ContainsKey check is made, so a missing key is left to the
            // collection's indexer.
            return Task.FromResult(CastType<T>(_storage.ADIF_SchemeArray[key]));
        }

        public override Task UpdateAsync<T>(AlfaMetaModelInfo.Contents content, T value, string key)
        {
            if (AlfaMetaModelInfo.Contents.ADIFSchemes != content) throw new InvalidOperationException();
            if (!(value is ADIF_SchemeArray)) throw new InvalidOperationException();
            _storage.ADIF_SchemeArray[key] = value as ADIF_SchemeArray;

            return Task.CompletedTask;
        }
    }
}
