using System.Collections.Generic;

namespace Briritor.Extensions.Core.ChatBot.Parameters
{

    /// <summary>
    /// Searches for the provided object(s) by caption. Loads either NlpResult.OdataQueryResult,
    /// System/Residual NlpResult.ObjectSearchQuery, or the PreProcessed.ObjectSearchQuery
    /// </summary>
    public interface IParameter
    {
        /// <summary>
        /// The three calls differ in match strategy: exact caption, fuzzy caption, or a keyword
        /// list.
        /// </summary>
        void Find(string caption);
        void FindFuzzy(string caption);
        void FindByKeywords(List<string> keywords);
    }


}
