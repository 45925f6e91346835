/*
 * Stores ADIF_SchemeArray objects by string key in the ADIF_SchemeArray dictionary of the
 * AlfaInMemoryStorage singleton, and implements the ProviderMMBase create, delete, retrieve and
 * update operations over that dictionary. Each method first rejects any content value other than
 * ADIFSchemes with InvalidOperationException, so this provider serves one content kind only.
 * Entries live only in memory, inside the singleton. Create must come before Retrieve for a key,
 * while Update also inserts keys that were never created.
 */
using AlfaCore;
using System;
using System.Threading.Tasks;

namespace FenriDor.Providers.InMemoryCache.MetaModels
{
    public class AlfaInMemoryADIFSchemesProvider : ProviderMMBase
    {
        private readonly AlfaInMemoryStorage _storage;

        public AlfaInMemoryADIFSchemesProvider()
        {
            // Every instance takes the same singleton, so entries written here are visible to any
            // other provider or instance that uses AlfaInMemoryStorage.
            _storage = AlfaInMemoryStorage.Instance;
        }

        public override Task CreateAsync<T>(AlfaMetaModelInfo.Contents content, T value, string key)
        {
            if (content != AlfaMetaModelInfo.Contents.ADIFSchemes)
            {
                throw new InvalidOperationException();
            }
            if (!(value is ADIF_SchemeArray))
            {
                throw new InvalidOperationException();
            }
            // Dictionary.Add throws ArgumentException when the key is already present, so a second
            // create for "k" fails, whereas UpdateAsync replaces the entry.
            _storage.ADIF_SchemeArray.Add(key, value as ADIF_SchemeArray);

            return Task.CompletedTask;
        }

        public override Task DeleteAsync(AlfaMetaModelInfo.Contents content, string key)
        {
            if (content != AlfaMetaModelInfo.Contents.ADIFSchemes)
            {
                throw new InvalidOperationException();
            }
            // Because of the ContainsKey check, deleting an absent key does nothing and still
            // returns a completed task.
            if (_storage.ADIF_SchemeArray.ContainsKey(key))
            {
                _storage.ADIF_SchemeArray.Remove(key);
            }

            return Task.CompletedTask;
        }

        public override Task<T> RetrieveAsync<T>(AlfaMetaModelInfo.Contents content, string key, string defType)
        {
            if (content != AlfaMetaModelInfo.Contents.ADIFSchemes)
            {
                throw new InvalidOperationException();
            }
            if (!defType.Equals("ADIFScheme"))
            {
                throw new InvalidOperationException();
            }

            var desingArray = CastType<T>(_storage.ADIF_SchemeArray[key]);

            return Task.FromResult(desingArray);
        }

        public override Task UpdateAsync<T>(AlfaMetaModelInfo.Contents content, T value, string key)
        {
            if (content != AlfaMetaModelInfo.Contents.ADIFSchemes)
            {
                throw new InvalidOperationException();
            }
            if (!(value is ADIF_SchemeArray))
            {
                throw new InvalidOperationException();
            }
            _storage.ADIF_SchemeArray[key] = value as ADIF_SchemeArray;

            return Task.CompletedTask;
        }
    }
}
