/*
 * Stores three kinds of vocabulary data in the shared in-memory storage: vocabularies, vocabulary
 * update history entries and design template originals, each in its own keyed collection. Every
 * method requires the Vocabularies content kind. Create and update route by the runtime type of
 * the value, retrieve routes by a defType string, and delete probes the three collections in
 * order. The defType names must be passed exactly as written, so reading a vocabulary needs
 * "Vocabularie".
 */
using System;
using System.Threading.Tasks;
using AlfaCore;
using static AlfaCore.AlfaMetaModelInfo;

namespace FenriDor.Providers.InMemoryCache.MetaModels
{
    /// <summary>
    /// Provides functionalities for managing vocabularies within the in-memory storage, including
    ///  operations to create, retrieve, update, and delete vocabulary entries.
    /// </summary>
    public class AlfaInMemoryVocabulariesProvider : ProviderMMBase
    {
        /// <summary>
        /// Taken from AlfaInMemoryStorage.Instance, the same property the other in-memory providers
        /// read, so all of them see one storage object.
        /// </summary>
        private readonly AlfaInMemoryStorage _storage;

        /// <summary>
        /// Initializes a new instance of the <see cref="TorlafenInMemoryVocabulariesProvider"/> class.
        /// This constructor sets up the instance by obtaining a reference to the singleton instance of
        /// <see cref="TorlafenInMemoryStorage"/>, which is used to manage vocabularies in memory.
        /// </summary>
        public AlfaInMemoryVocabulariesProvider()
        {
            _storage = AlfaInMemoryStorage.Instance;
        }

        /// <inheritdoc/>
        public override Task CreateAsync<T>(AlfaCore.AlfaMetaModelInfo.Contents content, T value, string key)
        {
            if (AlfaCore.AlfaMetaModelInfo.Contents.Vocabularies != content) { throw new InvalidOperationException(); }

            // The types are tested in order, and the first match wins. A null value or an unlisted
            // type throws InvalidOperationException before anything is added. Creation uses Add,
            // while UpdateAsync assigns through the indexer.
            if (value is AlfaVocabularyArray) { _storage.VocabularyArray.Add(key, (value as AlfaVocabularyArray)!); }
            else if (value is AlfaVocUpdateHistoryInfoArray) { _storage.VocUpdateHistoryInfoArray.Add(key, (value as AlfaVocUpdateHistoryInfoArray)!); }
            else if (value is AlfaDesignTemplateOriginals) { _storage.DesignTemplateOriginals.Add(key, (value as AlfaDesignTemplateOriginals)!); }
            else { throw new InvalidOperationException(); }

            return Task.CompletedTask;
        }

        /// <inheritdoc/>
        public override Task DeleteAsync(AlfaCore.AlfaMetaModelInfo.Contents content, string key)
        {
            if (AlfaCore.AlfaMetaModelInfo.Contents.Vocabularies != content) { throw new InvalidOperationException(); }

            // Removes the key from the first collection that holds it and then stops. A key shared
            // by a vocabulary and a design template original therefore needs two calls to remove
            // both. A key found nowhere is ignored.
            if (_storage.VocabularyArray.ContainsKey(key)) { _storage.VocabularyArray.Remove(key); }
            else if (_storage.VocUpdateHistoryInfoArray.ContainsKey(key)) { _storage.VocUpdateHistoryInfoArray.Remove(key); }
            else if (_storage.DesignTemplateOriginals.ContainsKey(key)) { _storage.DesignTemplateOriginals.Remove(key); }

            return Task.CompletedTask;
        }

        /// <inheritdoc/>
        public override Task<T> RetrieveAsync<T>(AlfaCore.AlfaMetaModelInfo.Contents content, string key, string defType)
        {
            if (AlfaCore.AlfaMetaModelInfo.Contents.Vocabularies != content) { throw new InvalidOperationException(); }

            // The match is exact and case sensitive. "Vocabulary" or "vocabularie" fall to the
            // discard arm and throw InvalidOperationException, and so does a null defType.
            return defType switch
            {
                "Vocabularie" => Task.FromResult(CastType<T>(_storage.VocabularyArray[key])),
                "VocabulariesUpdateHistoryInfo" => Task.FromResult(CastType<T>(_storage.VocUpdateHistoryInfoArray[key])),
                "DesignTemplateOriginal" => Task.FromResult(CastType<T>(_storage.DesignTemplateOriginals[key])),
                _ => throw new InvalidOperationException(),
            };
        }

        /// <inheritdoc/>
        public override Task UpdateAsync<T>(AlfaCore.AlfaMetaModelInfo.Contents content, T value, string key)
        {
            if (AlfaCore.AlfaMetaModelInfo.Contents.Vocabularies != content) { throw new InvalidOperationException(); }

            // Uses the same type order as CreateAsync but writes through the indexer. With
            // dictionary semantics this replaces an existing entry for the key, or adds one when
            // the key is new.
            if (value is AlfaVocabularyArray) { _storage.VocabularyArray[key] = (value as AlfaVocabularyArray)!; }
            else if (value is AlfaVocUpdateHistoryInfoArray) { _storage.VocUpdateHistoryInfoArray[key] = (value as AlfaVocUpdateHistoryInfoArray)!; }
            else if (value is AlfaDesignTemplateOriginals) { _storage.DesignTemplateOriginals[key] = (value as AlfaDesignTemplateOriginals)!; }
            else { throw new InvalidOperationException(); }

            return Task.CompletedTask;
        }
    }
}
