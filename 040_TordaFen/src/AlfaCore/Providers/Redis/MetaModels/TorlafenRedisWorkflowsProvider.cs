/*
 * Keeps workflow templates in the storage's WorkflowArray, keyed by string. Each method first
 * requires the Workflows content and throws InvalidOperationException otherwise. Create and update
 * accept only an AlfaWorkflowTemplateArray value, and retrieve accepts only the defType
 * "WorkflowTemplate". Every call completes synchronously.
 */
using System;
using System.Threading.Tasks;
using static AlfaCore.AlfaMetaModelInfo;

namespace AlfaCore.Providers.Redis.MetaModels
{
	public class AlfaRedisWorkflowsProvider : ProviderMMBase
	{
		/// <summary>
		/// Unlike the other providers this field is not readonly, although only the constructor
		/// assigns it.
		/// </summary>
		private AlfaRedisMMStorage _storage;
		public AlfaRedisWorkflowsProvider(AlfaRedisMMStorage storage)
		{
			_storage = storage;
		}

		public override Task CreateAsync<T>(Contents content, T value, string key)
		{
			if (content != Contents.Workflows) throw new InvalidOperationException();
			if (value is not AlfaWorkflowTemplateArray) throw new InvalidOperationException();
			// The cast goes through object so that the compiler accepts converting the generic T
			// to the concrete array type. The is-check above guarantees that this cast succeeds.
			_storage.WorkflowArray.Add(key, (AlfaWorkflowTemplateArray)(object)value);
			return Task.CompletedTask;
		}

		public override Task DeleteAsync(Contents content, string key)
		{
			if (content != Contents.Workflows) throw new InvalidOperationException();
			// The ContainsKey guard makes removing an absent key a silent no-op.
			if(_storage.WorkflowArray.ContainsKey(key)) _storage.WorkflowArray.Remove(key);
			return Task.CompletedTask;
		}

		public override Task<T> RetrieveAsync<T>(Contents content, string key, string defType)
		{
			if (content != Contents.Workflows) throw new InvalidOperationException();
			// The match is exact and case-sensitive. A null defType throws NullReferenceException
			// from the Equals call.
			if (!defType.Equals("WorkflowTemplate")) throw new InvalidOperationException();
			return Task.FromResult(CastType<T>(_storage.WorkflowArray[key]));
		}

		public override Task UpdateAsync<T>(Contents content, T value, string key)
		{
			if (content != Contents.Workflows) throw new InvalidOperationException();
			if (value is not AlfaWorkflowTemplateArray) throw new InvalidOperationException();
			_storage.WorkflowArray[key] = (AlfaWorkflowTemplateArray)(object)value;
			return Task.CompletedTask;
		}
	}
}
