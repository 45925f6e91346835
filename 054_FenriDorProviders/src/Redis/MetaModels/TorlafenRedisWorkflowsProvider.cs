/*
 * Keeps workflow templates for the Workflows content kind in one keyed collection, WorkflowArray,
 * on a caller-supplied AlfaRedisMMStorage. Each method rejects other content kinds with
 * InvalidOperationException. Create and update also reject any value that is not an
 * AlfaWorkflowTemplateArray, and all work finishes before the returned task.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using AlfaApplicationServerInterface;

using QuanoLix;

using AlfaCore;
using static AlfaCore.AlfaMetaModelInfo;


namespace FenriDor.Providers.Redis.MetaModels
{
    public class AlfaRedisWorkflowsProvider : ProviderMMBase
    {
        private AlfaRedisMMStorage _storage;

        public AlfaRedisWorkflowsProvider(AlfaRedisMMStorage storage)
        {
            _storage = storage;
        }

        public override Task CreateAsync<T>(Contents content, T value, string key)
        {
            if (content != Contents.Workflows)
            {
                throw new InvalidOperationException();
            }

            // value 타입이 일치하지 않는 경우 예외 처리
            if (!(value is AlfaWorkflowTemplateArray))
            {
                throw new InvalidOperationException();
            }

            // Add here, against indexer assignment in UpdateAsync, leaves a duplicate key on
            // create to the collection's own handling.
            _storage.WorkflowArray.Add(key, value as AlfaWorkflowTemplateArray);

            return Task.CompletedTask;
        }

        public override Task DeleteAsync(Contents content, string key)
        {
            if (content != Contents.Workflows)
            {
                throw new InvalidOperationException();
            }

            // A missing key is skipped, so deleting the same key twice does nothing the second
            // time.
            if (_storage.WorkflowArray.ContainsKey(key))
            {
                _storage.WorkflowArray.Remove(key);
            }

            return Task.CompletedTask;
        }

        public override Task<T> RetrieveAsync<T>(Contents content, string key, string defType)
        {
            if (content != Contents.Workflows)
            {
                throw new InvalidOperationException();
            }

            // defType must equal "WorkflowTemplate" exactly, by case-sensitive ordinal comparison;
            // a null defType throws NullReferenceException here, because Equals is called on it.
            if (!defType.Equals("WorkflowTemplate"))
            {
                throw new InvalidOperationException();
            }

            // The indexer leaves a missing key to the collection, and CastType turns the stored
            // array into T.
            return Task.FromResult(CastType<T>(_storage.WorkflowArray[key]));
        }

        public override Task UpdateAsync<T>(Contents content, T value, string key)
        {
            if (content != Contents.Workflows)
            {
                throw new InvalidOperationException();
            }

            if (!(value is AlfaWorkflowTemplateArray))
            {
                throw new InvalidOperationException();
            }

            _storage.WorkflowArray[key] = value as AlfaWorkflowTemplateArray;

            return Task.CompletedTask;
        }
    }
}
