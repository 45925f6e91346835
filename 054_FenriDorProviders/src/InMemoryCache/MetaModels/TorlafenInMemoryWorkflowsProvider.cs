/*
 * Stores workflow templates in one keyed collection of the shared in-memory storage. Every method
 * requires the Workflows content kind. Create adds and update assigns only
 * AlfaWorkflowTemplateArray values, retrieve requires defType "WorkflowTemplate", and delete
 * ignores unknown keys.
 */
using System;
using System.Threading.Tasks;
using AlfaCore;
using static AlfaCore.AlfaMetaModelInfo;

namespace FenriDor.Providers.InMemoryCache.MetaModels
{
    /// <summary>
    /// TorlafenInMemoryWorkflowsProvider instances represent a mechanism for retrieving the "TorlafenInMemoryWorkflowsProvider" in the cached in memory.
    /// </summary>
    public class AlfaInMemoryWorkflowsProvider : ProviderMMBase
    {
        /// <summary>
        /// Assigned only in the constructor, from the same Instance property the other in-memory
        /// providers read, so all of them share one storage object.
        /// </summary>
        private AlfaInMemoryStorage _storage;

        /// <summary>
        /// TorlafenInMemoryWorkflowsProvider instances represent a mechanism for retrieving the "TorlafenInMemoryWorkflowsProvider" in the cached in memory.
        /// </summary>
        public AlfaInMemoryWorkflowsProvider()
        {
            _storage = AlfaInMemoryStorage.Instance;
        }

        /// <inheritdoc/>
        public override Task CreateAsync<T>(AlfaCore.AlfaMetaModelInfo.Contents content, T value, string key)
        {
            // Only the Workflows content kind is served, and only TorlafenWorkflowTemplateArray
            // values are accepted.
            if (AlfaCore.AlfaMetaModelInfo.Contents.Workflows != content) { throw new InvalidOperationException(); }
            // A null value also fails this test and throws.
            if (value is not AlfaWorkflowTemplateArray) { throw new InvalidOperationException(); }

            // Creation uses Add; UpdateAsync's indexer assignment is the path that, with
            // dictionary semantics, replaces an entry already held under the key.
            _storage.WorkflowArray.Add(key, (value as AlfaWorkflowTemplateArray)!);

            return Task.CompletedTask;
        }

        /// <inheritdoc/>
        public override Task DeleteAsync(AlfaCore.AlfaMetaModelInfo.Contents content, string key)
        {
            if (AlfaCore.AlfaMetaModelInfo.Contents.Workflows != content) { throw new InvalidOperationException(); }

            // Deleting a key that is not present does nothing and raises no error.
            if (_storage.WorkflowArray.ContainsKey(key)) { _storage.WorkflowArray.Remove(key); }

            return Task.CompletedTask;
        }

        /// <inheritdoc/>
        public override Task<T> RetrieveAsync<T>(AlfaCore.AlfaMetaModelInfo.Contents content, string key, string defType)
        {
            if (AlfaCore.AlfaMetaModelInfo.Contents.Workflows != content) { throw new InvalidOperationException(); }
            // Checked after the content kind. The match is ordinal and case sensitive, and a null
            // defType throws NullReferenceException at the Equals call.
            if (!defType.Equals("WorkflowTemplate")) { throw new InvalidOperationException(); }

            return Task.FromResult(CastType<T>(_storage.WorkflowArray[key]));
        }

        /// <inheritdoc/>
        public override Task UpdateAsync<T>(AlfaCore.AlfaMetaModelInfo.Contents content, T value, string key)
        {
            if (AlfaCore.AlfaMetaModelInfo.Contents.Workflows != content) { throw new InvalidOperationException(); }
            if (value is not AlfaWorkflowTemplateArray) { throw new InvalidOperationException(); }

            _storage.WorkflowArray[key] = (value as AlfaWorkflowTemplateArray)!;

            return Task.CompletedTask;
        }
    }
}
