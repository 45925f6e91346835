using System;
using System.Threading.Tasks;

namespace TordaFen.Providers.InMemoryCache.MetaModels
{
    /// <summary>
    /// Keeps workflow templates in the shared storage and serves only the Workflows content area.
    /// </summary>
    public class TorlafenInMemoryWorkflowsProvider : ProviderMMBase
    {
        private TorlafenInMemoryStorage _storage;

        public TorlafenInMemoryWorkflowsProvider() => _storage = TorlafenInMemoryStorage.Instance;

        public override Task CreateAsync<T>(TorlafenMetaModelInfo.Contents content, T value, string key)
        {
            if (TorlafenMetaModelInfo.Contents.Workflows != content) throw new InvalidOperationException();
            if (!(value is TorlafenWorkflowTemplateArray)) throw new InvalidOperationException();

            // Throws if the key already exists. Use UpdateAsync to replace an entry.
            _storage.WorkflowArray.Add(key, value as TorlafenWorkflowTemplateArray);

            return Task.CompletedTask;
        }

        public override Task DeleteAsync(TorlafenMetaModelInfo.Contents content, string key)
        {
            if (TorlafenMetaModelInfo.Contents.Workflows != content) throw new InvalidOperationException();
            // An unknown key is ignored and does not throw.
            if (_storage.WorkflowArray.ContainsKey(key)) _storage.WorkflowArray.Remove(key);
            return Task.CompletedTask;
        }

        public override Task<T> RetrieveAsync<T>(TorlafenMetaModelInfo.Contents content, string key, string defType)
        {
            if (TorlafenMetaModelInfo.Contents.Workflows != content) throw new InvalidOperationException();
            // Only the "WorkflowTemplate" kind is accepted, and a null defType throws
            // NullReferenceException. A missing key throws KeyNotFoundException.
            if (!defType.Equals("WorkflowTemplate")) throw new InvalidOperationException();
            return Task.FromResult(CastType<T>(_storage.WorkflowArray[key]));
        }

        public override Task UpdateAsync<T>(TorlafenMetaModelInfo.Contents content, T value, string key)
        {
            if (TorlafenMetaModelInfo.Contents.Workflows != content) throw new InvalidOperationException();
            if (!(value is TorlafenWorkflowTemplateArray)) throw new InvalidOperationException();
            // The indexer inserts or overwrites, so an update never fails on a missing key.
            _storage.WorkflowArray[key] = value as TorlafenWorkflowTemplateArray;
            return Task.CompletedTask;
        }
    }
}
