using System;
using System.Globalization;

namespace AlfaCore
{
    /// <summary>
    /// How many standard and customer translations one source has in one culture.
    /// </summary>
    public class AlfaVocInfo
    {
        public AlfaVocInfo(int aCulture, string aSource)
        {
            Culture = aCulture;
            Source = aSource;
        }

        /// <summary>LCID of the target culture.</summary>
        public int Culture { get; private set; }
        public string Source { get; private set; }
        public int StandardTranslationCount { get; set; }
        public int CustomTranslationCount { get; set; }

        public override string ToString()
        {
            return Source + " (" + Culture.ToString(CultureInfo.InvariantCulture) + ")";
        }
    }
}
