/*
 * Keeps DataWorkbenchDefArray objects in the DataWorkbenchArray dictionary of the shared
 * AlfaInMemoryStorage singleton and implements the ProviderMMBase operations over it. Each call
 * checks that the content value is DataWorkbenches before touching the dictionary. Create and
 * update then type-check the value, retrieve checks that defType is "DataWorkbench", and delete
 * checks nothing further.
 */
using AlfaCore;
using AlfaCore.DataWorkbench;
using System;
using System.Threading.Tasks;

namespace FenriDor.Providers.InMemoryCache.MetaModels
{
    public class AlfaInMemoryDataWorkbenchesProvider : ProviderMMBase
    {
        private readonly AlfaInMemoryStorage _storage;

        public AlfaInMemoryDataWorkbenchesProvider()
        {
            // Taking the singleton here means this provider shares storage with the other
            // in-memory providers, and each of them touches only the dictionaries for its own
            // content.
            _storage = AlfaInMemoryStorage.Instance;
        }

        public override Task CreateAsync<T>(AlfaMetaModelInfo.Contents content, T value, string key)
        {
            if (content != AlfaMetaModelInfo.Contents.DataWorkbenches)
            {
                throw new InvalidOperationException();
            }
            if (!(value is DataWorkbenchDefArray))
            {
                throw new InvalidOperationException();
            }
            // A repeated key makes Add throw ArgumentException and leaves the earlier entry in
            // place.
            _storage.DataWorkbenchArray.Add(key, value as DataWorkbenchDefArray);

            return Task.CompletedTask;
        }

        public override Task DeleteAsync(AlfaMetaModelInfo.Contents content, string key)
        {
            if (content != AlfaMetaModelInfo.Contents.DataWorkbenches)
            {
                throw new InvalidOperationException();
            }
            if (_storage.DataWorkbenchArray.ContainsKey(key))
            {
                _storage.DataWorkbenchArray.Remove(key);
            }

            return Task.CompletedTask;
        }

        public override Task<T> RetrieveAsync<T>(AlfaMetaModelInfo.Contents content, string key, string defType)
        {
            if (content != AlfaMetaModelInfo.Contents.DataWorkbenches)
            {
                throw new InvalidOperationException();
            }
            if (!defType.Equals("DataWorkbench"))
            {
                throw new InvalidOperationException();
            }

            // Retrieval needs an earlier create or update for the key; otherwise the indexer
            // throws KeyNotFoundException.
            var desingArray = CastType<T>(_storage.DataWorkbenchArray[key]);

            return Task.FromResult(desingArray);
        }

        public override Task UpdateAsync<T>(AlfaMetaModelInfo.Contents content, T value, string key)
        {
            if (content != AlfaMetaModelInfo.Contents.DataWorkbenches)
            {
                throw new InvalidOperationException();
            }
            if (!(value is DataWorkbenchDefArray))
            {
                throw new InvalidOperationException();
            }
            // Unlike Add in CreateAsync, this adds the key when it is missing and overwrites it
            // otherwise.
            _storage.DataWorkbenchArray[key] = value as DataWorkbenchDefArray;

            return Task.CompletedTask;
        }
    }
}
