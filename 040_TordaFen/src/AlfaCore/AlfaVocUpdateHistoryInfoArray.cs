using System.Collections.Generic;

namespace AlfaCore
{
    /// <summary>
    /// The rows of the vocabulary update history.
    /// </summary>
    public class AlfaVocUpdateHistoryInfoArray : List<AlfaVocUpdateHistoryInfo>
    {
    }
}
