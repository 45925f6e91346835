/*
 * Stores culture manager objects under string keys in the MultiCultureManager collection of the
 * storage object passed to the constructor. Two content kinds, MultiCultures and APICultures, are
 * accepted, and both read and write that one collection. A key created under one kind can
 * therefore be retrieved, replaced or deleted under the other. The methods finish synchronously
 * and return completed tasks.
 */
using AlfaCore;
using System;
using System.Threading.Tasks;

namespace FenriDor.Providers.Redis.MetaModels
{
    public class AlfaRedisMultiCulturesProvider : ProviderMMBase
    {
        private readonly AlfaRedisMMStorage _storage;

        public AlfaRedisMultiCulturesProvider(AlfaRedisMMStorage storage)
        {
            _storage = storage;
        }

        public override Task CreateAsync<T>(AlfaMetaModelInfo.Contents content, T value, string key)
        {
            // Only requests whose kind is neither MultiCultures nor APICultures are rejected. A
            // null value then fails the type test below.
            if (AlfaMetaModelInfo.Contents.MultiCultures != content && AlfaMetaModelInfo.Contents.APICultures != content) throw new InvalidOperationException();

            if (value is not AlfaMultiCultureManager) throw new InvalidOperationException();

            _storage.MultiCultureManager.Add(key, value as AlfaMultiCultureManager);
            return Task.CompletedTask;

        }

        public override Task DeleteAsync(AlfaMetaModelInfo.Contents content, string key)
        {
            if (AlfaMetaModelInfo.Contents.MultiCultures != content && AlfaMetaModelInfo.Contents.APICultures != content) throw new InvalidOperationException();


            // An absent key is ignored without error, whichever of the two content kinds was
            // given.
            if (_storage.MultiCultureManager.ContainsKey(key)) _storage.MultiCultureManager.Remove(key);

            return Task.CompletedTask;

        }

        public override Task<T> RetrieveAsync<T>(AlfaMetaModelInfo.Contents content, string key, string defType)
        {
            if (AlfaMetaModelInfo.Contents.MultiCultures != content && AlfaMetaModelInfo.Contents.APICultures != content) throw new InvalidOperationException();

            // defType is not matched against content, so content APICultures with defType
            // "MMCulture" passes both checks and reads the same entry as any other accepted pair.
            // A null defType throws NullReferenceException from Equals.
            if (!defType.Equals("APICulture") && !defType.Equals("MMCulture")) throw new InvalidOperationException();

            return Task.FromResult(CastType<T>(_storage.MultiCultureManager[key]));
        }

        public override Task UpdateAsync<T>(AlfaMetaModelInfo.Contents content, T value, string key)
        {
            if (AlfaMetaModelInfo.Contents.MultiCultures != content && AlfaMetaModelInfo.Contents.APICultures != content) throw new InvalidOperationException();

            if (value is not AlfaMultiCultureManager) throw new InvalidOperationException();

            // Assignment through the indexer is used here, where CreateAsync uses Add.
            _storage.MultiCultureManager[key] = value as AlfaMultiCultureManager;
            return Task.CompletedTask;
        }
    }
}
