using QuanoLix;
using System;

namespace TordaFen
{
    /// <summary>
    /// List item for a publication check box. It shows the translated caption, and an empty item,
    /// with no definition, shows an empty string.
    /// </summary>
    public class TorlafenPublicationCheckBoxItem : IComparable
    {
        private TorlafenPublicationDef def;

        public TorlafenPublicationCheckBoxItem(TorlafenPublicationDef aPublicationDef)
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

        public TorlafenPublicationDef PublicationDefintion => def;

        public bool IsEmpty => def == null;

        public static TorlafenPublicationCheckBoxItem Empty => new TorlafenPublicationCheckBoxItem(null);

        #region IComparable Members

        /// <summary>
        /// Orders items by their displayed caption, using culture-sensitive comparison. The cast
        /// throws for objects that are not check-box items.
        /// </summary>
        public int CompareTo(object anItemObj)
        {
            var anItem = (TorlafenPublicationCheckBoxItem)anItemObj;
            return ToString().CompareTo(anItemObj.ToString());
        }

        #endregion
    }
}
