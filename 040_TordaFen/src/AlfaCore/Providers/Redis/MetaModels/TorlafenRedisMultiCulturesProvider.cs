/*
 * Keeps culture managers, as AlfaMultiCultureManager values, in the single MultiCultureManager
 * store of the given AlfaRedisMMStorage. Unlike the other providers, it accepts two content kinds,
 * MultiCultures and APICultures, and sends both to the same store. The two kinds therefore share
 * one key space: a key written under one kind can be read, replaced or deleted under the other.
 * Reads accept either defType name, and all operations complete synchronously.
 */
using QuanoLix;
using System.Threading.Tasks;

namespace AlfaCore.Providers.Redis.MetaModels
{
    public class AlfaRedisMultiCulturesProvider : ProviderMMBase
    {
        private readonly AlfaRedisMMStorage _storage;

        public AlfaRedisMultiCulturesProvider(AlfaRedisMMStorage storage)
        {
            _storage = storage;
        }

        public override Task CreateAsync<T>(
            AlfaMetaModelInfo.Contents content, T value, string key)
        {
            // Throws only when content is neither kind; either one passes.
            if (AlfaMetaModelInfo.Contents.MultiCultures != content &&
                AlfaMetaModelInfo.Contents.APICultures != content)
            {
                throw new System.InvalidOperationException();
            }

            // A null value fails the is test and is refused along with any other type.
            if (!(value is AlfaMultiCultureManager))
            {
                throw new System.InvalidOperationException();
            }

            _storage.MultiCultureManager.Add(key, 
                value as AlfaMultiCultureManager);

            return Task.CompletedTask;
        }

        public override Task DeleteAsync(
            AlfaMetaModelInfo.Contents content, string key)
        {
            if (AlfaMetaModelInfo.Contents.MultiCultures != content &&
                AlfaMetaModelInfo.Contents.APICultures != content)
            {
                throw new System.InvalidOperationException();
            }

            // A key the store lacks is skipped without error.
            if (_storage.MultiCultureManager.ContainsKey(key))
            {
                _storage.MultiCultureManager.Remove(key);
            }

            return Task.CompletedTask;
        }

        public override Task<T> RetrieveAsync<T>(
            AlfaMetaModelInfo.Contents content,
            string key, string defType)
        {
            if (AlfaMetaModelInfo.Contents.MultiCultures != content &&
                AlfaMetaModelInfo.Contents.APICultures != content)
            {
                throw new System.InvalidOperationException();
            }

            // Either name passes whichever kind was given. For example, content APICultures with
            // defType "MMCulture" still reads MultiCultureManager[key]. The match is
            // case-sensitive, and a null defType throws NullReferenceException.
            if (!defType.Equals("APICulture") && !defType.Equals("MMCulture"))
            {
                throw new System.InvalidOperationException();
            }

            return Task.FromResult(
                CastType<T>(_storage.MultiCultureManager[key]));
        }

        public override Task UpdateAsync<T>(
            AlfaMetaModelInfo.Contents content, T value, string key)
        {
            if (AlfaMetaModelInfo.Contents.MultiCultures != content &&
                AlfaMetaModelInfo.Contents.APICultures != content)
            {
                throw new System.InvalidOperationException();
            }

            if (!(value is AlfaMultiCultureManager))
            {
                throw new System.InvalidOperationException();
            }

            // Writes through the indexer, whereas CreateAsync calls Add.
            _storage.MultiCultureManager[key] = value as AlfaMultiCultureManager;

            return Task.CompletedTask;
        }
    }
}
