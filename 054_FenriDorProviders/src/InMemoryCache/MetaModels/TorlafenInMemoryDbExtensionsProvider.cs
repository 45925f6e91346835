/*
 * Serves AlfaDbViewArray objects under the DbExtensions content value, storing them by key in the
 * DbViewArray dictionary of the shared AlfaInMemoryStorage singleton. Create inserts only new
 * keys, Update inserts or overwrites, and Delete removes a key if present. Retrieve reads an
 * existing key after checking that defType is exactly "DbView". Every method throws
 * InvalidOperationException for any other content value.
 */
using AlfaCore;
using System;
using System.Threading.Tasks;

namespace FenriDor.Providers.InMemoryCache.MetaModels
{
    public class AlfaInMemoryDbExtensionsProvider : ProviderMMBase
    {
        private readonly AlfaInMemoryStorage _storage;

        public AlfaInMemoryDbExtensionsProvider()
        {
            _storage = AlfaInMemoryStorage.Instance;
        }

        public override Task CreateAsync<T>(AlfaMetaModelInfo.Contents content, T value, string key)
        {
            if (content != AlfaMetaModelInfo.Contents.DbExtensions)
            {
                throw new InvalidOperationException();
            }
            // Null also fails this test, so no null entry can be created here.
            if (!(value is AlfaDbViewArray))
            {
                throw new InvalidOperationException();
            }
            _storage.DbViewArray.Add(key, value as AlfaDbViewArray);

            return Task.CompletedTask;
        }

        public override Task DeleteAsync(AlfaMetaModelInfo.Contents content, string key)
        {
            if (content != AlfaMetaModelInfo.Contents.DbExtensions)
            {
                throw new InvalidOperationException();
            }
            // Deleting a missing key completes normally, so callers cannot tell from the result
            // whether anything was removed.
            if (_storage.DbViewArray.ContainsKey(key))
            {
                _storage.DbViewArray.Remove(key);
            }

            return Task.CompletedTask;
        }

        public override Task<T> RetrieveAsync<T>(AlfaMetaModelInfo.Contents content, string key, string defType)
        {
            if (content != AlfaMetaModelInfo.Contents.DbExtensions)
            {
                throw new InvalidOperationException();
            }
            if (!defType.Equals("DbView"))
            {
                throw new InvalidOperationException();
            }

            // The stored object goes through the base class's CastType<T>, so T decides the
            // returned type. A missing key throws KeyNotFoundException before that call.
            var desingArray = CastType<T>(_storage.DbViewArray[key]);

            return Task.FromResult(desingArray);
        }

        public override Task UpdateAsync<T>(AlfaMetaModelInfo.Contents content, T value, string key)
        {
            if (content != AlfaMetaModelInfo.Contents.DbExtensions)
            {
                throw new InvalidOperationException();
            }
            if (!(value is AlfaDbViewArray))
            {
                throw new InvalidOperationException();
            }
            _storage.DbViewArray[key] = value as AlfaDbViewArray;

            return Task.CompletedTask;
        }
    }
}
