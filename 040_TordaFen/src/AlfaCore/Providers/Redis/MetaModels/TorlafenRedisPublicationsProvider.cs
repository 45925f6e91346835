/*
 * Keeps publication definitions in the storage's PublicationArray, keyed by a caller-supplied
 * string. Every method first rejects Contents other than Publications with
 * InvalidOperationException. Create and update also reject any value that is not an
 * AlfaPublicationDefArray, null included, and retrieve accepts only the defType "Publication". The
 * work is synchronous, and each method returns a completed task.
 */
using System;
using System.Threading.Tasks;
using static AlfaCore.AlfaMetaModelInfo;

namespace AlfaCore.Providers.Redis.MetaModels
{

	public class AlfaRedisPublicationsProvider : ProviderMMBase
	{
		private readonly AlfaRedisMMStorage _storage;
		public AlfaRedisPublicationsProvider(AlfaRedisMMStorage storage)
		{
			_storage = storage;
		}

		public override Task CreateAsync<T>(Contents content, T value, string key)
		{
			if(content!=Contents.Publications) throw new InvalidOperationException();
			if(value is not AlfaPublicationDefArray) throw new InvalidOperationException();
			// The only difference between the two write paths is Add here and the indexer in
			// UpdateAsync.
			_storage.PublicationArray.Add(key, value as AlfaPublicationDefArray);
			return Task.CompletedTask;
		}

		public override Task DeleteAsync(Contents content, string key)
		{
			if (content != Contents.Publications) throw new InvalidOperationException();
			// A key that is not present is skipped silently, so deleting the same key twice does
			// not throw.
			if (_storage.PublicationArray.ContainsKey(key)) _storage.PublicationArray.Remove(key);
			return Task.CompletedTask;
		}

		public override Task<T> RetrieveAsync<T>(Contents content, string key, string defType)
		{
			if (content != Contents.Publications) throw new InvalidOperationException();
			// The match is exact and case-sensitive. A null defType throws NullReferenceException
			// from the Equals call itself before any lookup.
			if (!defType.Equals("Publication")) throw new InvalidOperationException();
			return Task.FromResult(CastType<T>(_storage.PublicationArray[key]));
		}

		public override Task UpdateAsync<T>(Contents content, T value, string key)
		{
			if (content != Contents.Publications) throw new InvalidOperationException();
			if (value is not AlfaPublicationDefArray) throw new InvalidOperationException();
			_storage.PublicationArray[key] = value as AlfaPublicationDefArray;
			return Task.CompletedTask;
		}
	}
}
