/*
 * Wraps an optional AlfaPublicationDef as a list or check-box item whose text is the translated
 * caption, with a null definition standing for an empty choice.
 */
using QuanoLix;
using System;

namespace AlfaCore
{
    public class AlfaPublicationCheckBoxItem : IComparable
    {
        private AlfaPublicationDef def;

        public AlfaPublicationCheckBoxItem(AlfaPublicationDef aPublicationDef)
        {
            def = aPublicationDef;
        }

        override
            public string ToString()
        {
            if (def == null)
            {
                return string.Empty;
            }
            return Tr.TranslateMM(def.Caption);
        }

        public AlfaPublicationDef PublicationDefintion => def;

        public bool IsEmpty => def == null;

        public static AlfaPublicationCheckBoxItem Empty => new AlfaPublicationCheckBoxItem(null);

        #region IComparable Members

        /// <summary>
        /// Items sort by their displayed text, so the order follows the translated captions and not
        /// the publication names.
        /// </summary>
        public int CompareTo(object anItemObj)
        {
            var anItem = (AlfaPublicationCheckBoxItem)anItemObj;
            return ToString().CompareTo(anItemObj.ToString());
        }

        #endregion
    }
}
