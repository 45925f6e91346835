/*
 * Stores publication definition arrays under string keys in the PublicationArray collection of the
 * storage object passed to the constructor. Create adds with Add and update assigns through the
 * indexer. Delete removes a key only when it is present, and retrieve reads by key after checking
 * defType. Each method finishes synchronously and returns a completed task, so a rejected request
 * throws from the call itself rather than through the task.
 */
using AlfaCore;
using System;
using System.Threading.Tasks;

namespace FenriDor.Providers.Redis.MetaModels
{
    /// <summary>
    /// Provider for publications. It accepts only the Publication content kind with
    /// TorlafenPublicationDefArray values.
    /// </summary>
    public class AlfaRedisPublicationsProvider : ProviderMMBase
    {
        private readonly AlfaRedisMMStorage _storage;

        public AlfaRedisPublicationsProvider(AlfaRedisMMStorage storage)
        {
            _storage = storage;
        }

        public override Task CreateAsync<T>(AlfaMetaModelInfo.Contents content, T value, string key)
        {
            if (AlfaMetaModelInfo.Contents.Publications != content) throw new InvalidOperationException();

            // A null value fails this type test as well, so the cast below never yields null.
            if (value is not AlfaPublicationDefArray) throw new InvalidOperationException();

            _storage.PublicationArray.Add(key, value as AlfaPublicationDefArray);
            return Task.CompletedTask;

        }

        public override Task DeleteAsync(AlfaMetaModelInfo.Contents content, string key)
        {
            if (AlfaMetaModelInfo.Contents.Publications != content) throw new InvalidOperationException();


            // A key that is not stored is ignored without error.
            if (_storage.PublicationArray.ContainsKey(key)) _storage.PublicationArray.Remove(key);

            return Task.CompletedTask;

        }

        public override Task<T> RetrieveAsync<T>(AlfaMetaModelInfo.Contents content, string key, string defType)
        {
            if (AlfaMetaModelInfo.Contents.Publications != content) throw new InvalidOperationException();

            // The accepted defType is the singular "Publication", compared case-sensitively, so
            // "Publications" or "publication" throws. A null defType throws NullReferenceException
            // from Equals.
            if (!defType.Equals("Publication")) throw new InvalidOperationException();

            return Task.FromResult(CastType<T>(_storage.PublicationArray[key]));
        }

        public override Task UpdateAsync<T>(AlfaMetaModelInfo.Contents content, T value, string key)
        {
            if (AlfaMetaModelInfo.Contents.Publications != content) throw new InvalidOperationException();

            if (value is not AlfaPublicationDefArray) throw new InvalidOperationException();

            // The indexer is used here, where CreateAsync goes through Add.
            _storage.PublicationArray[key] = value as AlfaPublicationDefArray;
            return Task.CompletedTask;
        }
    }
}
