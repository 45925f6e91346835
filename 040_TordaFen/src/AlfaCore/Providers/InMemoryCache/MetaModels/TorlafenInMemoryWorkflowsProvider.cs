/*
 * Keeps workflow template arrays in the in-memory storage under string keys, behind the
 * ProviderMMBase create, delete, retrieve and update calls. Each call first insists on the
 * Workflows content category and throws InvalidOperationException for any other; writes further
 * require an AlfaWorkflowTemplateArray. Everything runs synchronously and returns completed tasks,
 * so errors are thrown directly to the caller.
 */
using System;
using System.Threading.Tasks;

namespace AlfaCore.Providers.InMemoryCache.MetaModels
{
    public class AlfaInMemoryWorkflowsProvider : ProviderMMBase
    {
        private AlfaInMemoryStorage _storage;

        public AlfaInMemoryWorkflowsProvider() => _storage = AlfaInMemoryStorage.Instance;

        public override Task CreateAsync<T>(AlfaMetaModelInfo.Contents content, T value, string key)
        {
            if (AlfaMetaModelInfo.Contents.Workflows != content) throw new InvalidOperationException();
            // A null value fails this is test as well, so the Add below only ever receives a
            // non-null array.
            if (!(value is AlfaWorkflowTemplateArray)) throw new InvalidOperationException();

            _storage.WorkflowArray.Add(key, value as AlfaWorkflowTemplateArray);

            return Task.CompletedTask;
        }

        public override Task DeleteAsync(AlfaMetaModelInfo.Contents content, string key)
        {
            if (AlfaMetaModelInfo.Contents.Workflows != content) throw new InvalidOperationException();
            // Deleting a key that is not stored does nothing.
            if (_storage.WorkflowArray.ContainsKey(key)) _storage.WorkflowArray.Remove(key);
            return Task.CompletedTask;
        }

        public override Task<T> RetrieveAsync<T>(AlfaMetaModelInfo.Contents content, string key, string defType)
        {
            if (AlfaMetaModelInfo.Contents.Workflows != content) throw new InvalidOperationException();
            // Only "WorkflowTemplate" passes; a null defType throws NullReferenceException from
            // Equals instead of InvalidOperationException.
            if (!defType.Equals("WorkflowTemplate")) throw new InvalidOperationException();
            return Task.FromResult(CastType<T>(_storage.WorkflowArray[key]));
        }

        public override Task UpdateAsync<T>(AlfaMetaModelInfo.Contents content, T value, string key)
        {
            if (AlfaMetaModelInfo.Contents.Workflows != content) throw new InvalidOperationException();
            if (!(value is AlfaWorkflowTemplateArray)) throw new InvalidOperationException();
            _storage.WorkflowArray[key] = value as AlfaWorkflowTemplateArray;
            return Task.CompletedTask;
        }
    }
}
