using System.Collections.Generic;

namespace AlfaCore
{
    /// <summary>
    /// A list of vocabularies, e.g. all vocabularies of a compilation or of an import.
    /// </summary>
    public class AlfaVocabularyArray : List<AlfaVocabulary>
    {
    }
}
