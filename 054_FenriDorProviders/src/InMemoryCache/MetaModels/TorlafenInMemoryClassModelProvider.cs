/*
 * Holds the three class-model kinds (AlfaClassArray, AlfaEnumArray and AlfaPropertyGroupArray) in
 * three separate dictionaries of the shared AlfaInMemoryStorage singleton, all under the
 * ClassModel content value. Writes pick the dictionary from the runtime type of the value, and
 * reads pick it from the defType string "Class", "Enumeration" or "PropertyGroup". Deletes probe
 * the dictionaries by key alone. Because the dictionaries are independent, one key can exist in
 * several of them at once, which affects what a delete removes.
 */
using AlfaCore;
using System;
using System.Threading.Tasks;

namespace FenriDor.Providers.InMemoryCache.MetaModels
{
    public class AlfaInMemoryClassModelProvider : ProviderMMBase
    {
        private readonly AlfaInMemoryStorage _storage;

        public AlfaInMemoryClassModelProvider()
        {
            _storage = AlfaInMemoryStorage.Instance;
        }

        public override Task CreateAsync<T>(AlfaMetaModelInfo.Contents content, T value, string key)
        {
            if (content != AlfaMetaModelInfo.Contents.ClassModel)
            {
                throw new InvalidOperationException();
            }
            // The type tests run in this order and the first match wins. A null value or any other
            // type falls through to InvalidOperationException.
            if (value is AlfaClassArray)
            {
                _storage.ClassArray.Add(key, value as AlfaClassArray);
            }
            else if (value is AlfaEnumArray)
            {
                _storage.EnumArray.Add(key, value as AlfaEnumArray);
            }
            else if (value is AlfaPropertyGroupArray)
            {
                _storage.PropertyGroupArray.Add(key, value as AlfaPropertyGroupArray);
            }
            else
            {
                throw new InvalidOperationException();
            }

            return Task.CompletedTask;
        }

        public override Task DeleteAsync(AlfaMetaModelInfo.Contents content, string key)
        {
            if (content != AlfaMetaModelInfo.Contents.ClassModel)
            {
                throw new InvalidOperationException();
            }
            // Only the first dictionary that holds the key is cleared. If "Order" exists in both
            // ClassArray and EnumArray, one delete removes the class entry and a second delete
            // removes the enumeration.
            if (_storage.ClassArray.ContainsKey(key))
            {
                _storage.ClassArray.Remove(key);
            }
            else if (_storage.EnumArray.ContainsKey(key))
            {
                _storage.EnumArray.Remove(key);
            }
            else if (_storage.PropertyGroupArray.ContainsKey(key))
            {
                _storage.PropertyGroupArray.Remove(key);
            }

            return Task.CompletedTask;
        }

        public override Task<T> RetrieveAsync<T>(AlfaMetaModelInfo.Contents content, string key, string defType)
        {
            if (content != AlfaMetaModelInfo.Contents.ClassModel)
            {
                throw new InvalidOperationException();
            }

            T cm;
            // The switch on defType is exact and case-sensitive, so null or any unlisted string
            // reaches the default branch.
            switch (defType)
            {
                case "Class": cm = CastType<T>(_storage.ClassArray[key]); break;
                case "Enumeration": cm = CastType<T>(_storage.EnumArray[key]); break;
                case "PropertyGroup": cm = CastType<T>(_storage.PropertyGroupArray[key]); break;
                default:
                    // An unknown defType raises NotImplementedException here, not
                    // InvalidOperationException, so callers that catch only
                    // InvalidOperationException will not catch it.
                    throw new NotImplementedException();
            }

            return Task.FromResult(cm);
        }

        public override Task UpdateAsync<T>(AlfaMetaModelInfo.Contents content, T value, string key)
        {
            if (content != AlfaMetaModelInfo.Contents.ClassModel)
            {
                throw new InvalidOperationException();
            }
            if (value is AlfaClassArray)
            {
                // Indexer assignment adds or replaces, so UpdateAsync also works for a key that
                // was never created.
                _storage.ClassArray[key] = value as AlfaClassArray;
            }
            else if (value is AlfaEnumArray)
            {
                _storage.EnumArray[key] = value as AlfaEnumArray;
            }
            else if (value is AlfaPropertyGroupArray)
            {
                _storage.PropertyGroupArray[key] = value as AlfaPropertyGroupArray;
            }
            else
            {
                throw new InvalidOperationException();
            }

            return Task.CompletedTask;
        }
    }
}
