/*
 * Keeps AEMF_EventTemplateArray objects in the EventTemplateArray dictionary of the shared
 * AlfaInMemoryStorage singleton, keyed by string, and serves them through the ProviderMMBase
 * create, delete, retrieve and update overrides. Each method accepts only the AEMF_Templates
 * content value and throws InvalidOperationException for any other. All the work is synchronous
 * and each method returns an already completed task, so an exception surfaces when the method is
 * called rather than when the task is awaited.
 */
using AlfaCore;
using AlfaCore.Events;
using System;
using System.Threading.Tasks;

namespace FenriDor.Providers.InMemoryCache.MetaModels
{
    public class AlfaInMemoryAEMF_TemplatesProvider : ProviderMMBase
    {
        private readonly AlfaInMemoryStorage _storage;

        public AlfaInMemoryAEMF_TemplatesProvider()
        {
            _storage = AlfaInMemoryStorage.Instance;
        }

        public override Task CreateAsync<T>(AlfaMetaModelInfo.Contents content, T value, string key)
        {
            if (content != AlfaMetaModelInfo.Contents.AEMF_Templates)
            {
                throw new InvalidOperationException();
            }
            if (!(value is AEMF_EventTemplateArray))
            {
                throw new InvalidOperationException();
            }
            // A wrong value type and a null value both fail the is check above, and a duplicate
            // key makes Add throw ArgumentException.
            _storage.EventTemplateArray.Add(key, value as AEMF_EventTemplateArray);

            return Task.CompletedTask;
        }

        public override Task DeleteAsync(AlfaMetaModelInfo.Contents content, string key)
        {
            if (content != AlfaMetaModelInfo.Contents.AEMF_Templates)
            {
                throw new InvalidOperationException();
            }
            if (_storage.EventTemplateArray.ContainsKey(key))
            {
                _storage.EventTemplateArray.Remove(key);
            }

            return Task.CompletedTask;
        }

        public override Task<T> RetrieveAsync<T>(AlfaMetaModelInfo.Contents content, string key, string defType)
        {
            if (content != AlfaMetaModelInfo.Contents.AEMF_Templates)
            {
                throw new InvalidOperationException();
            }
            // A null defType makes Equals throw NullReferenceException. The comparison is ordinal
            // and case-sensitive, so "eventTemplate" is rejected.
            if (!defType.Equals("EventTemplate"))
            {
                throw new InvalidOperationException();
            }

            // Indexing an unknown key throws KeyNotFoundException; a missing entry never comes
            // back as a null result.
            var desingArray = CastType<T>(_storage.EventTemplateArray[key]);

            return Task.FromResult(desingArray);
        }

        public override Task UpdateAsync<T>(AlfaMetaModelInfo.Contents content, T value, string key)
        {
            if (content != AlfaMetaModelInfo.Contents.AEMF_Templates)
            {
                throw new InvalidOperationException();
            }
            if (!(value is AEMF_EventTemplateArray))
            {
                throw new InvalidOperationException();
            }
            _storage.EventTemplateArray[key] = value as AEMF_EventTemplateArray;

            return Task.CompletedTask;
        }
    }
}
