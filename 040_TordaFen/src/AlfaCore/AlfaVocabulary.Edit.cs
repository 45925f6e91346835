using System;

using QuanoLix;

namespace AlfaCore
{
    public partial class AlfaVocabulary
    {
        /// <summary>
        /// Sets the standard translation of one original, as the translation editor's grid edits
        /// it. See <see cref="UpdateCustomTranslation"/> for the parameters and the result.
        /// </summary>
        public (bool updated, bool metaModelTranslationWithOriginalChange) UpdateStandardTranslation(string anOriginal, string aTranslation, AlfaAccessibility anAccess, bool bCreateIfMissing, bool bAutomated, bool bOnlyUntranslated, int anOrigCulture)
        {
            return UpdateTranslation(anOriginal, aTranslation, false, anAccess, bCreateIfMissing, bAutomated, bOnlyUntranslated, anOrigCulture);
        }

        /// <summary>
        /// Sets the customer translation of one original. <paramref name="bCreateIfMissing"/> adds
        /// the entry (with the original's accessibility and culture) when the vocabulary lacks it;
        /// <paramref name="bAutomated"/> marks the text as an automated translation;
        /// <paramref name="bOnlyUntranslated"/> leaves an entry that already has a text alone. An
        /// entry left with neither translation is removed (a vocabulary without entries is then
        /// deleted by the editor). The second result is true for a changed METAMODEL text in the
        /// original's own culture: it stands for the meta-model object's text, so the editor reads
        /// the translations again.
        /// </summary>
        public (bool updated, bool metaModelTranslationWithOriginalChange) UpdateCustomTranslation(string anOriginal, string aTranslation, AlfaAccessibility anAccess, bool bCreateIfMissing, bool bAutomated, bool bOnlyUntranslated, int anOrigCulture)
        {
            return UpdateTranslation(anOriginal, aTranslation, true, anAccess, bCreateIfMissing, bAutomated, bOnlyUntranslated, anOrigCulture);
        }

        /// <summary>
        /// A vocabulary of the same culture and source with the public entries only (the texts
        /// a customer may translate).
        /// </summary>
        public AlfaVocabulary GetPublicVocabulary()
        {
            return CopyEntries(e => e.Accessibility == AlfaAccessibility.Public);
        }

        private (bool, bool) UpdateTranslation(string anOriginal, string aTranslation, bool bCustom, AlfaAccessibility anAccess, bool bCreateIfMissing, bool bAutomated, bool bOnlyUntranslated, int anOrigCulture)
        {
            if (string.IsNullOrEmpty(anOriginal))
                return (false, false);
            string text = aTranslation ?? string.Empty;
            AlfaVocEntry entry = entries.Find(anOriginal);
            if (entry == null)
            {
                if (!bCreateIfMissing || text.Length == 0)
                    return (false, false);
                entry = new AlfaVocEntry(anOriginal);
                entry.Accessibility = anAccess;
                entry.OrigCulture = anOrigCulture;
                entry.CreateDate = DateTime.Now;
                entries.Add(entry);
            }
            else
            {
                string current = bCustom ? entry.CustomerTranslation : entry.Translation;
                if (current == text || (bOnlyUntranslated && current.Length > 0))
                    return (false, false);
            }

            if (bCustom)
                entry.custom = text;
            else
                entry.trans = text;
            entry.auto = bAutomated && text.Length > 0;
            if (string.IsNullOrEmpty(entry.trans) && string.IsNullOrEmpty(entry.custom))
                entries.Remove(anOriginal);

            bool bMetaModelOriginal = string.Equals(Source, AlfaVocCompilation.METAMODEL_SOURCE, StringComparison.OrdinalIgnoreCase) && anOrigCulture == Culture;
            return (true, bMetaModelOriginal);
        }
    }

    public partial class AlfaVocEntryCollection
    {
        /// <summary>Adds the originals of the entries written in the given culture to <paramref name="aList"/>.</summary>
        public void GetAllOriginals(AlfaStrArray aList, int anOrigCulture)
        {
            foreach (AlfaVocEntry entry in Values)
            {
                if (entry.OrigCulture == anOrigCulture)
                    aList.Add(entry.Original);
            }
        }
    }

    public partial class AlfaVocCompilation
    {
        /// <summary>Removes the vocabulary of the given vocabulary's source.</summary>
        public void DeleteVocabulary(AlfaVocabulary aVoc)
        {
            if (aVoc != null)
                vocs.Remove(aVoc.Source ?? string.Empty);
        }

        /// <summary>
        /// A compilation of the same culture with the public entries of each vocabulary
        /// (see AlfaVocabulary.GetPublicVocabulary).
        /// </summary>
        public AlfaVocCompilation GetPublicCompilation()
        {
            AlfaVocCompilation comp = new AlfaVocCompilation(Culture);
            foreach (AlfaVocabulary voc in vocs.Values)
                comp.AddVocabulary(voc.GetPublicVocabulary());
            return comp;
        }

        /// <summary>Removes all vocabularies.</summary>
        public void Clear()
        {
            vocs.Clear();
        }
    }
}
