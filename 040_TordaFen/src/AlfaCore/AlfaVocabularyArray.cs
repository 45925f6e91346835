using System.Collections.Generic;

namespace AlfaCore
{
    /// <summary>
    /// A list of vocabularies, e.g. all vocabularies of a compilation or of an import.
    /// </summary>
    public class AlfaVocabularyArray : List<AlfaVocabulary>
    {
        /// <summary>
        /// The first vocabulary of the given source (ITPlan, METAMODEL, GUIDEPAGES ...); null when
        /// the list holds none.
        /// </summary>
        public AlfaVocabulary FindBySource(string aSource)
        {
            return Find(voc => voc != null && voc.Source == aSource);
        }

        /// <summary>Adds the vocabulary unless the list holds it already; true when added.</summary>
        public bool Adjoin(AlfaVocabulary aVoc)
        {
            if (Contains(aVoc))
                return false;
            Add(aVoc);
            return true;
        }
    }
}
