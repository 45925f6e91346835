/*
 * Keeps reference-data objects in the storage's ReferenceDataObjectArray, keyed by string. Each
 * method first checks that content is ReferenceData and throws InvalidOperationException
 * otherwise. Create and update accept only a ReferenceData.ReferenceDataObjectArray value, and
 * retrieve accepts only the defType "ReferenceDataObject". Every call finishes synchronously and
 * returns a completed task.
 */
using System;
using System.Threading.Tasks;
using static AlfaCore.AlfaMetaModelInfo;

namespace AlfaCore.Providers.Redis.MetaModels
{
	public class AlfaRedisReferenceDataProvider : ProviderMMBase
	{
		private readonly AlfaRedisMMStorage _storage;
		public AlfaRedisReferenceDataProvider(AlfaRedisMMStorage storage)
		{
			_storage = storage;
		}

		public override Task CreateAsync<T>(Contents content, T value, string key)
		{
			if(content!=Contents.ReferenceData) throw new InvalidOperationException();
			if (value is not ReferenceData.ReferenceDataObjectArray) throw new InvalidOperationException();
			// Add is used here, while UpdateAsync assigns through the indexer.
			_storage.ReferenceDataObjectArray.Add(key, value as ReferenceData.ReferenceDataObjectArray);
			return Task.CompletedTask;
		}

		public override Task DeleteAsync(Contents content, string key)
		{
			if (content != Contents.ReferenceData) throw new InvalidOperationException();
			// The ContainsKey guard makes deleting an absent key a silent no-op.
			if (_storage.ReferenceDataObjectArray.ContainsKey(key)) _storage.ReferenceDataObjectArray.Remove(key);
			return Task.CompletedTask;
		}

		public override Task<T> RetrieveAsync<T>(Contents content, string key, string defType)
		{
			if (content != Contents.ReferenceData) throw new InvalidOperationException();
			// The match is exact and case-sensitive. A null defType throws NullReferenceException
			// from Equals.
			if (!defType.Equals("ReferenceDataObject")) throw new InvalidOperationException();
			return Task.FromResult(CastType<T>(_storage.ReferenceDataObjectArray[key]));
		}

		public override Task UpdateAsync<T>(Contents content, T value, string key)
		{
			if (content != Contents.ReferenceData) throw new InvalidOperationException();
			if (value is not ReferenceData.ReferenceDataObjectArray) throw new InvalidOperationException();
			_storage.ReferenceDataObjectArray[key] = value as ReferenceData.ReferenceDataObjectArray;
			return Task.CompletedTask;
		}
	}

}
