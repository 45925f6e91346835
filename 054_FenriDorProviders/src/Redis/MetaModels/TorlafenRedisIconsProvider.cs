/*
 * Stores icon arrays under string keys in the IconArray collection of the storage object passed to
 * the constructor. CreateAsync adds through Add and UpdateAsync assigns through the indexer.
 * DeleteAsync removes a key only when it is present, and RetrieveAsync reads by key once defType
 * is accepted. Each method runs synchronously and returns a completed task, so its exceptions come
 * from the call itself.
 */
using QuanoLix;
using AlfaCore;
using System;
using System.Threading.Tasks;

namespace FenriDor.Providers.Redis.MetaModels
{
    /// <summary>
    /// Provider for the icon section. Only Icons requests with TorlafenIconArray values are
    /// accepted.
    /// </summary>
    public class AlfaRedisIconsProvider : ProviderMMBase
    {
        public readonly AlfaRedisMMStorage _storage;

        public AlfaRedisIconsProvider(AlfaRedisMMStorage storage)
        {
            _storage = storage;
        }

        public override Task CreateAsync<T>(AlfaMetaModelInfo.Contents content, T value, string key)
        {
            if (AlfaMetaModelInfo.Contents.Icons != content) throw new InvalidOperationException();

            // A null value fails this type test too, so the cast below never yields null.
            if (value is not AlfaIconArray) throw new InvalidOperationException();

            _storage.IconArray.Add(key, value as AlfaIconArray);
            return Task.CompletedTask;

        }

        public override Task DeleteAsync(AlfaMetaModelInfo.Contents content, string key)
        {
            if (AlfaMetaModelInfo.Contents.Icons != content) throw new InvalidOperationException();

            // A key that is not stored is ignored without error.
            if (_storage.IconArray.ContainsKey(key)) _storage.IconArray.Remove(key);

            return Task.CompletedTask;

        }

        public override Task<T> RetrieveAsync<T>(AlfaMetaModelInfo.Contents content, string key, string defType)
        {
            if (AlfaMetaModelInfo.Contents.Icons != content) throw new InvalidOperationException();

            // The expected defType is the singular "Icon" even though the content kind is Icons,
            // so "Icons" throws, and a null defType throws NullReferenceException.
            if (!defType.Equals("Icon")) throw new InvalidOperationException();

            return Task.FromResult(CastType<T>(_storage.IconArray[key]));
        }

        public override Task UpdateAsync<T>(AlfaMetaModelInfo.Contents content, T value, string key)
        {
            if (AlfaMetaModelInfo.Contents.Icons != content) throw new InvalidOperationException();

            if (value is not AlfaIconArray) throw new InvalidOperationException();

            _storage.IconArray[key] = value as AlfaIconArray;
            return Task.CompletedTask;

        }
    }
}
