/*
 * Keeps report definitions and report folders in two separate collections of the storage, both
 * keyed by string. Create and update choose the collection by the value's runtime type, and
 * retrieve chooses it by the defType "Report" or "ReportFolder". Delete removes the key from
 * whichever collection holds it first. Wrong content, an unlisted value type, null, or an unknown
 * defType all throw InvalidOperationException.
 */
using System;
using System.Threading.Tasks;
using static AlfaCore.AlfaMetaModelInfo;

namespace AlfaCore.Providers.Redis.MetaModels
{
	public class AlfaRedisReportsProvider : ProviderMMBase
	{
		private readonly AlfaRedisMMStorage _storage;
		public AlfaRedisReportsProvider(AlfaRedisMMStorage storage)
		{
			_storage = storage;
		}

		public override Task CreateAsync<T>(Contents content, T value, string key)
		{
			if(content!=Contents.Reports) throw new InvalidOperationException();
			if (value is AlfaReportArray) _storage.ReportArray.Add(key, value as AlfaReportArray);
			else if(value is AlfaReportFolderArray) _storage.ReportFolderArray.Add(key, value as AlfaReportFolderArray);
			else throw new InvalidOperationException();
			return Task.CompletedTask;
		}

		public override Task DeleteAsync(Contents content, string key)
		{
			if (content != Contents.Reports) throw new InvalidOperationException();
			// ReportArray is probed before ReportFolderArray and the chain stops at the first hit.
			// A key present in both loses only its ReportArray entry, and an absent key is
			// ignored.
			if (_storage.ReportArray.ContainsKey(key)) _storage.ReportArray.Remove(key);
			else if (_storage.ReportFolderArray.ContainsKey(key)) _storage.ReportFolderArray.Remove(key);
			return Task.CompletedTask;
		}

		public override Task<T> RetrieveAsync<T>(Contents content, string key, string defType)
		{
			if (content != Contents.Reports) throw new InvalidOperationException();
			T result;
			// A null or unmatched defType, such as "report" in lower case, falls to the default
			// branch and throws.
			switch (defType)
			{
				case "Report":
					result = CastType<T>(_storage.ReportArray[key]);
					break;
				case "ReportFolder":
					result = CastType<T>(_storage.ReportFolderArray[key]);
					break;
				default:
					throw new InvalidOperationException();
			}
			return Task.FromResult(result);
		}

		public override Task UpdateAsync<T>(Contents content, T value, string key)
		{
			if (content != Contents.Reports) throw new InvalidOperationException();
			// The dispatch mirrors CreateAsync but writes through the indexer instead of Add.
			if (value is AlfaReportArray) _storage.ReportArray[key] = value as AlfaReportArray;
			else if (value is AlfaReportFolderArray) _storage.ReportFolderArray[key] = value as AlfaReportFolderArray;
			else throw new InvalidOperationException();
			return Task.CompletedTask;
		}
	}
}
