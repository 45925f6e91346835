/*
 * Serves vocabulary-related data from the in-memory storage across three keyed collections:
 * vocabulary arrays, vocabulary update history arrays and design template originals. Create and
 * update route a value to its collection by runtime type, retrieve routes by an exact defType
 * string, and delete searches the collections in a fixed order. Every method rejects any content
 * category other than Vocabularies with InvalidOperationException before touching storage. No
 * method awaits anything; each returns a completed task, so failures throw at the call.
 */
using System;
using System.Threading.Tasks;

namespace AlfaCore.Providers.InMemoryCache.MetaModels
{
    public class AlfaInMemoryVocabulariesProvider : ProviderMMBase
    {
        private readonly AlfaInMemoryStorage _storage;

        public AlfaInMemoryVocabulariesProvider() => _storage = AlfaInMemoryStorage.Instance;

        public override Task CreateAsync<T>(AlfaMetaModelInfo.Contents content, T value, string key)
        {
            if (AlfaMetaModelInfo.Contents.Vocabularies != content) throw new InvalidOperationException();
            // Checks run top to bottom and stop at the first matching type; a null value matches
            // none of them and throws.
            if (value is AlfaVocabularyArray) _storage.VocabularyArray.Add(key, value as AlfaVocabularyArray);
            else if (value is AlfaVocUpdateHistoryInfoArray) _storage.VocUpdateHistoryInfoArray.Add(key, value as AlfaVocUpdateHistoryInfoArray);
            else if (value is AlfaDesignTemplateOriginals) _storage.DesignTemplateOriginals.Add(key, value as AlfaDesignTemplateOriginals);
            else throw new InvalidOperationException();

            return Task.CompletedTask;
        }

        public override Task DeleteAsync(AlfaMetaModelInfo.Contents content, string key)
        {
            if (AlfaMetaModelInfo.Contents.Vocabularies != content) throw new InvalidOperationException();
            // Only the first collection holding the key loses its entry, in the order vocabulary,
            // update history, design template; for example, a key present in both
            // VocUpdateHistoryInfoArray and DesignTemplateOriginals is removed from the history
            // collection only. A key found nowhere is ignored.
            if (_storage.VocabularyArray.ContainsKey(key)) _storage.VocabularyArray.Remove(key);
            else if (_storage.VocUpdateHistoryInfoArray.ContainsKey(key)) _storage.VocUpdateHistoryInfoArray.Remove(key);
            else if (_storage.DesignTemplateOriginals.ContainsKey(key)) _storage.DesignTemplateOriginals.Remove(key);

            return Task.CompletedTask;
        }

        public override Task<T> RetrieveAsync<T>(AlfaMetaModelInfo.Contents content, string key, string defType)
        {
            if (AlfaMetaModelInfo.Contents.Vocabularies != content) throw new InvalidOperationException();

            T obj;

            // The accepted literals are "Vocabularie", "VocabulariesUpdateHistoryInfo" and
            // "DesignTemplateOriginal", compared exactly and case-sensitively; any other value,
            // including null, reaches default and throws InvalidOperationException.
            switch (defType)
            {
                case "Vocabularie":
                    obj = CastType<T>(_storage.VocabularyArray[key]);
                    break;
                case "VocabulariesUpdateHistoryInfo":
                    obj = CastType<T>(_storage.VocUpdateHistoryInfoArray[key]);
                    break;
                case "DesignTemplateOriginal":
                    obj = CastType<T>(_storage.DesignTemplateOriginals[key]);
                    break;
                default:
                    throw new InvalidOperationException();
            }

            return Task.FromResult(obj);
        }

        public override Task UpdateAsync<T>(AlfaMetaModelInfo.Contents content, T value, string key)
        {
            if (AlfaMetaModelInfo.Contents.Vocabularies != content) throw new InvalidOperationException();
            // Uses the same type order as CreateAsync but assigns through the indexer instead of
            // Add.
            if (value is AlfaVocabularyArray) _storage.VocabularyArray[key] = value as AlfaVocabularyArray;
            else if (value is AlfaVocUpdateHistoryInfoArray) _storage.VocUpdateHistoryInfoArray[key] = value as AlfaVocUpdateHistoryInfoArray;
            else if (value is AlfaDesignTemplateOriginals) _storage.DesignTemplateOriginals[key] = value as AlfaDesignTemplateOriginals;
            else throw new InvalidOperationException();

            return Task.CompletedTask;
        }
    }
}
