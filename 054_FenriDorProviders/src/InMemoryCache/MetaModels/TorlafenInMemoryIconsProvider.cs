/*
 * Keeps AlfaIconArray objects in the IconArray dictionary of the shared AlfaInMemoryStorage
 * singleton, keyed by string, under the Icons content value. Create, delete and retrieve check the
 * content value, then check the value type or the "Icon" defType, and then touch the dictionary.
 * Update differs in letting a null value through, which leaves a key present with no icon array.
 */
using QuanoLix;
using AlfaCore;
using System;
using System.Threading.Tasks;

namespace FenriDor.Providers.InMemoryCache.MetaModels
{
    public class AlfaInMemoryIconsProvider : ProviderMMBase
    {
        public readonly AlfaInMemoryStorage _storage;

        public AlfaInMemoryIconsProvider()
        {
            _storage = AlfaInMemoryStorage.Instance;
        }

        public override Task CreateAsync<T>(AlfaCore.AlfaMetaModelInfo.Contents content, T value, string key)
        {
            if (content != AlfaMetaModelInfo.Contents.Icons)
            {
                throw new InvalidOperationException();
            }
            if (!(value is AlfaIconArray))
            {
                throw new InvalidOperationException();
            }
            // A second create for an existing key throws ArgumentException. A null value is
            // rejected here even though UpdateAsync accepts it.
            _storage.IconArray.Add(key, value as AlfaIconArray);

            return Task.CompletedTask;
        }

        public override Task DeleteAsync(AlfaMetaModelInfo.Contents content, string key)
        {
            if (content != AlfaMetaModelInfo.Contents.Icons)
            {
                throw new InvalidOperationException();
            }
            // Removing an absent key does nothing.
            if (_storage.IconArray.ContainsKey(key))
            {
                _storage.IconArray.Remove(key);
            }

            return Task.CompletedTask;
        }

        public override Task<T> RetrieveAsync<T>(AlfaMetaModelInfo.Contents content, string key, string defType)
        {
            if (content != AlfaMetaModelInfo.Contents.Icons)
            {
                throw new InvalidOperationException();
            }
            // A null defType throws NullReferenceException from Equals before any lookup happens.
            if (!defType.Equals("Icon"))
            {
                throw new InvalidOperationException();
            }

            // After an UpdateAsync with null, this lookup succeeds and passes null to CastType<T>.
            var iconArray = CastType<T>(_storage.IconArray[key]);

            return Task.FromResult(iconArray);
        }

        public override Task UpdateAsync<T>(AlfaMetaModelInfo.Contents content, T value, string key)
        {
            if (content != AlfaMetaModelInfo.Contents.Icons)
            {
                throw new InvalidOperationException();
            }
            // A null value passes this check and is stored as null under the key, so the entry
            // keeps existing. Every non-null value must be a TorlafenIconArray.
            if (value != null && !(value is AlfaIconArray))
            {
                throw new InvalidOperationException();
            }
            _storage.IconArray[key] = value as AlfaIconArray;

            return Task.CompletedTask;
        }
    }
}
