using System;

namespace AlfaCore
{
    public partial class AlfaExternalSource
    {
        /// <summary>
        /// When set, searches on this source do not wrap the terms in the model's auto wildcard.
        /// </summary>
        public bool IgnoreAutoWildCard { get; set; }
    }

    public partial class AlfaExternalSourceArray
    {
        public AlfaExternalSource FindByCaption(string aCaption)
        {
            for (int i = 0; i < Count; i++)
            {
                if (this[i].Caption == aCaption)
                {
                    return this[i];
                }
            }

            return null;
        }
    }
}
