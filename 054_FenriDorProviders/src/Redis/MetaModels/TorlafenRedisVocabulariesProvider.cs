/*
 * Keeps Vocabularies meta-model data in three keyed collections on an AlfaRedisMMStorage handed in
 * by the caller. Create and update pick the collection from the runtime type of the value, delete
 * from whichever collection holds the key, and retrieve from the defType string. Every method
 * first rejects any content other than Vocabularies with InvalidOperationException. All work is
 * done before an already completed task is returned.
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
    public class AlfaRedisVocabulariesProvider : ProviderMMBase
    {
        /// <summary>
        /// Given by the caller and never replaced, so the collections may be shared with other
        /// providers built on the same storage object.
        /// </summary>
        private readonly AlfaRedisMMStorage _storage;

        public AlfaRedisVocabulariesProvider(AlfaRedisMMStorage storage)
        {
            _storage = storage;
        }

        public override Task CreateAsync<T>(Contents content, T value, string key)
        {
            if(content != Contents.Vocabularies)
            {
                throw new InvalidOperationException();
            }

            // The type tests run in order and a null value matches none of them, so null falls
            // through to the final InvalidOperationException.
            if(value is AlfaVocabularyArray)
            {
                // Add is used here while UpdateAsync assigns through the indexer, so what happens
                // for an already existing key on create is left to the collection.
                _storage.VocabularyArray.Add(key, value as AlfaVocabularyArray);
            }
            else if (value is AlfaVocUpdateHistoryInfoArray)
            {
                _storage.VocUpdateHistoryInfoArray.Add(key, value as AlfaVocUpdateHistoryInfoArray);
            }
            else if (value is AlfaDesignTemplateOriginals)
            {
                _storage.DesignTemplateOriginals.Add(key, value as AlfaDesignTemplateOriginals);
            }
            else
            {
                throw new InvalidOperationException();
            }

            return Task.CompletedTask;
        }

        public override Task DeleteAsync(Contents content, string key)
        {
            if (content != Contents.Vocabularies)
            {
                throw new InvalidOperationException();
            }
            
            // Only the first collection holding key is changed; if the same key exists in two
            // collections, the other entry stays until a further call. A key found in none of them
            // is ignored.
            if (_storage.VocabularyArray.ContainsKey(key))
            {
                _storage.VocabularyArray.Remove(key);
            }
            else if (_storage.VocUpdateHistoryInfoArray.ContainsKey(key))
            {
                _storage.VocUpdateHistoryInfoArray.Remove(key);
            }
            else if (_storage.DesignTemplateOriginals.ContainsKey(key))
            {
                _storage.DesignTemplateOriginals.Remove(key);
            }

            return Task.CompletedTask;
        }

        public override Task<T> RetrieveAsync<T>(Contents content, string key, string defType)
        {
            if (content != Contents.Vocabularies)
            {
                throw new InvalidOperationException();
            }

            // 태그에 따라서 물리적으로 구분해서 가져옴
            T vocabulary;
            // defType, not T, selects the collection: a value created as
            // AlfaVocUpdateHistoryInfoArray under key "k" is read back only with defType
            // "VocabulariesUpdateHistoryInfo", and any other defType string throws before a
            // lookup.
            switch (defType)
            {
                case "Vocabularie":
                    // The lookup goes through the indexer, so a missing key is handled by the
                    // collection; CastType then turns the stored array into the T the caller asked
                    // for.
                    vocabulary = CastType<T>(_storage.VocabularyArray[key]);
                    break;

                case "VocabulariesUpdateHistoryInfo":
                    vocabulary = CastType<T>(_storage.VocUpdateHistoryInfoArray[key]);
                    break;

                case "DesignTemplateOriginal":
                    vocabulary = CastType<T>(_storage.DesignTemplateOriginals[key]);
                    break;

                default:
                    throw new InvalidOperationException();
            }

            return Task.FromResult(vocabulary);
        }

        public override Task UpdateAsync<T>(Contents content, T value, string key)
        {
            if (content != Contents.Vocabularies)
            {
                throw new InvalidOperationException();
            }

            // Assigns through the indexer rather than Add, so replacing an entry that already
            // exists is the expected path; null again matches no type test and throws.
            if (value is AlfaVocabularyArray)
            {
                _storage.VocabularyArray[key] = value as AlfaVocabularyArray;
            }
            else if (value is AlfaVocUpdateHistoryInfoArray)
            {
                _storage.VocUpdateHistoryInfoArray[key] = value as AlfaVocUpdateHistoryInfoArray;
            }
            else if(value is AlfaDesignTemplateOriginals)
            {
                _storage.DesignTemplateOriginals[key] = value as AlfaDesignTemplateOriginals;
            }
            else
            {
                throw new InvalidOperationException();
            }

            return Task.CompletedTask;
        }
    }
}
