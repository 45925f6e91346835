/*
 * Keeps three kinds of vocabulary data in separate storage collections: vocabularies, vocabulary
 * update-history records and design-template originals. Writes choose the collection from the
 * value's runtime type and reads choose it from the defType string. Delete clears the key from the
 * first collection that holds it. Wrong content, an unlisted value type or an unknown defType
 * throws InvalidOperationException, and each method returns a completed task because the work is
 * synchronous.
 */
using System;
using System.Threading.Tasks;
using static AlfaCore.AlfaMetaModelInfo;

namespace AlfaCore.Providers.Redis.MetaModels
{

	public class AlfaRedisVocabulariesProvider : ProviderMMBase
	{
		private readonly AlfaRedisMMStorage _storage;
		public AlfaRedisVocabulariesProvider(AlfaRedisMMStorage storage)
		{
			_storage = storage;
		}

		public override Task CreateAsync<T>(Contents content, T value, string key)
		{
			if(content != Contents.Vocabularies) throw new InvalidOperationException();
			if (value is AlfaVocabularyArray) _storage.VocabularyArray.Add(key, value as AlfaVocabularyArray);
			else if (value is AlfaVocUpdateHistoryInfoArray) _storage.VocUpdateHistoryInfoArray.Add(key, value as AlfaVocUpdateHistoryInfoArray);
			else if (value is AlfaDesignTemplateOriginals) _storage.DesignTemplateOriginals.Add(key, value as AlfaDesignTemplateOriginals);
			else throw new InvalidOperationException();
			return Task.CompletedTask;
		}

		public override Task DeleteAsync(Contents content, string key)
		{
			if (content != Contents.Vocabularies) throw new InvalidOperationException();
			// The collections are probed in a fixed order (vocabularies, then history, then
			// design-template originals), and only the first match is removed. A key found in none
			// of them changes nothing.
			if (_storage.VocabularyArray.ContainsKey(key)) _storage.VocabularyArray.Remove(key);
			else if (_storage.VocUpdateHistoryInfoArray.ContainsKey(key)) _storage.VocUpdateHistoryInfoArray.Remove(key);
			else if (_storage.DesignTemplateOriginals.ContainsKey(key)) _storage.DesignTemplateOriginals.Remove(key);
			return Task.CompletedTask;
		}

		public override Task<T> RetrieveAsync<T>(Contents content, string key, string defType)
		{
			if (content != Contents.Vocabularies) throw new InvalidOperationException();
			T result;
			switch (defType)
			{
				// The defType must be exactly "Vocabularie"; "Vocabulary" or "Vocabularies" falls
				// to the default branch and throws.
				case "Vocabularie":
					result = CastType<T>(_storage.VocabularyArray[key]);
					break;
				case "VocabulariesUpdateHistoryInfo":
					result = CastType<T>(_storage.VocUpdateHistoryInfoArray[key]);
					break;
				// The defType is singular even though the collection and the value type use the
				// plural name.
				case "DesignTemplateOriginal":
					result = CastType<T>(_storage.DesignTemplateOriginals[key]);
					break;
				default:
					throw new InvalidOperationException();
			}
			return Task.FromResult(result);
		}

		public override Task UpdateAsync<T>(Contents content, T value, string key)
		{
			if (content != Contents.Vocabularies) throw new InvalidOperationException();
			if (value is AlfaVocabularyArray) _storage.VocabularyArray[key] = value as AlfaVocabularyArray;
			else if (value is AlfaVocUpdateHistoryInfoArray) _storage.VocUpdateHistoryInfoArray[key] = value as AlfaVocUpdateHistoryInfoArray;
			else if (value is AlfaDesignTemplateOriginals) _storage.DesignTemplateOriginals[key] = value as AlfaDesignTemplateOriginals;
			else throw new InvalidOperationException();
			return Task.CompletedTask;
		}
	}
}
