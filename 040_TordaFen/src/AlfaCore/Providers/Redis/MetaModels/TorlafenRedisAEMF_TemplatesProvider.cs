/*
 * Keeps AEMF event template arrays in memory in the storage's EventTemplateArray, keyed by string,
 * behind the provider's create, retrieve, update and delete calls. It throws
 * InvalidOperationException for any content kind other than AEMF_Templates, or for a value of
 * another type. Each method returns a completed task without awaiting anything.
 */
using System;
using System.Threading.Tasks;

namespace AlfaCore.Providers.Redis.MetaModels
{
    /// <summary>
    /// Handler for the AEMF_Templates content kind, stored in the storage's EventTemplateArray
    /// dictionary.
    /// </summary>
    public class AlfaRedisAEMF_TemplatesProvider : ProviderMMBase
    {
        private readonly AlfaRedisMMStorage _storage;
        public AlfaRedisAEMF_TemplatesProvider(AlfaRedisMMStorage storage)
        {
            _storage = storage;
        }

        public override Task CreateAsync<T>(AlfaMetaModelInfo.Contents content, T value, string key)
        {
            if (AlfaMetaModelInfo.Contents.AEMF_Templates != content) throw new InvalidOperationException();
            // The check uses the fully qualified Events type; a null value also fails it.
            if (!(value is AlfaCore.Events.AEMF_EventTemplateArray)) throw new InvalidOperationException();
            _storage.EventTemplateArray.Add(key, value as AlfaCore.Events.AEMF_EventTemplateArray);

            return Task.CompletedTask;
        }

        public override Task DeleteAsync(AlfaMetaModelInfo.Contents content, string key)
        {
            if (AlfaMetaModelInfo.Contents.AEMF_Templates != content) throw new InvalidOperationException();
            // A missing key is skipped, so repeating a delete is harmless.
            if (_storage.EventTemplateArray.ContainsKey(key))
            {
                _storage.EventTemplateArray.Remove(key);
            }

            return Task.CompletedTask;
        }

        public override Task<T> RetrieveAsync<T>(AlfaMetaModelInfo.Contents content, string key, string defType)
        {
            if (AlfaMetaModelInfo.Contents.AEMF_Templates != content) throw new InvalidOperationException();
            // Retrieval requires the definition type "EventTemplate", matched exactly, before the
            // key is read.
            if (!defType.Equals("EventTemplate")) throw new InvalidOperationException();
            return Task.FromResult(CastType<T>(_storage.EventTemplateArray[key]));
        }

        public override Task UpdateAsync<T>(AlfaMetaModelInfo.Contents content, T value, string key)
        {
            if (AlfaMetaModelInfo.Contents.AEMF_Templates != content) throw new InvalidOperationException();
            if (!(value is AlfaCore.Events.AEMF_EventTemplateArray)) throw new InvalidOperationException();
            // Indexer assignment adds or overwrites, so an update through the bridge can replace
            // an existing entry.
            _storage.EventTemplateArray[key] = value as AlfaCore.Events.AEMF_EventTemplateArray;

            return Task.CompletedTask;
        }
    }
}
