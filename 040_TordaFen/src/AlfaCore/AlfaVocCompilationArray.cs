using System;
using System.Collections.Generic;

namespace AlfaCore
{
    /// <summary>
    /// Compilations of several cultures, e.g. the translations of every culture in the database.
    /// </summary>
    public class AlfaVocCompilationArray : List<AlfaVocCompilation>
    {
        /// <summary>The compilation of a culture, or null.</summary>
        public AlfaVocCompilation GetCompilation(int aCulture)
        {
            return Find(c => c != null && c.Culture == aCulture);
        }

        /// <summary>The vocabulary of a culture and source, or null.</summary>
        public AlfaVocabulary GetVocabulary(int aCulture, string aSource)
        {
            AlfaVocCompilation comp = GetCompilation(aCulture);
            return comp == null ? null : comp.GetVocabulary(aSource);
        }

        /// <summary>All vocabularies of all compilations.</summary>
        public AlfaVocabularyArray GetAllVocabularies()
        {
            AlfaVocabularyArray ret = new AlfaVocabularyArray();
            foreach (AlfaVocCompilation comp in this)
            {
                if (comp != null)
                    comp.GetAllVocabularies(ret);
            }
            return ret;
        }
    
        /// <summary>
        /// Adds an empty vocabulary of the culture and source, in the culture's compilation (which
        /// is added when missing), and returns it.
        /// </summary>
        public AlfaVocabulary AddVocabulary(int aCulture, string aSource)
        {
            AlfaVocCompilation comp = GetCompilation(aCulture);
            if (comp == null)
            {
                comp = new AlfaVocCompilation(aCulture);
                Add(comp);
            }
            AlfaVocabulary voc = new AlfaVocabulary(aCulture, aSource);
            comp.AddVocabulary(voc);
            return voc;
        }
    }
}
