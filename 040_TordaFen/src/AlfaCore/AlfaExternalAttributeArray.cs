using System;
using QuanoLix;

namespace AlfaCore
{
    /// <summary>
    /// Array for AlfaAttributes
    /// </summary>
    public class AlfaExternalAttributeArray : AlfaObjectArray
    {
        /// <summary>
        /// Default indexer
        /// </summary>
        public AlfaExternalAttribute this[int index]
        {
            get
            {
                return (AlfaExternalAttribute)base[index];
            }

            set
            {
                base[index] = value;
            }
        }

        /// <summary>
        /// Finding attribute by the mapped Alfa propetry
        /// </summary>
        public AlfaExternalAttribute FindByAlfaProp(string alfaProp)
        {
            // Case-sensitive match. The first match wins, and the result is null when nothing
            // matches.
            for (int i = 0; i < Count; i++)
            {
                if (this[i].AlfaProperty.Equals(alfaProp))
                {
                    return this[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Finding attribute by external name
        /// </summary>
        public AlfaExternalAttribute FindByExtName(string extName)
        {
            for (int i = 0; i < Count; i++)
            {
                if (this[i].ExternalName.Equals(extName))
                {
                    return this[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Finding attrib and adjoin it into an external array
        /// </summary>
        public void FindByAlfaProp(string alfaProp, AlfaExternalAttributeArray attrs)
        {
            for (int i = 0; i < Count; i++)
            {
                if (this[i].AlfaProperty.Equals(alfaProp))
                {
                    attrs.Add(this[i]);
                }
            }
        }

        /// <summary>
        /// Finding attrib and adjoin it into an external array
        /// </summary>
        public void FindByExtName(string extName, AlfaExternalAttributeArray attrs)
        {
            for (int i = 0; i < Count; i++)
            {
                if (this[i].ExternalName.Equals(extName))
                {
                    attrs.Add(this[i]);
                }
            }
        }

        /// <summary>
        /// Forces an update of empty caption attributes
        /// </summary>
        public void RescanCaptions()
        {
            // Fills only blank captions and leaves existing ones alone. It prefers the mapped
            // property and otherwise uses the external name. For example, name "EMAIL" with no
            // property gets the caption "EMAIL".
            for (int i = 0; i < Count; i++)
            {
                AlfaExternalAttribute a = this[i];
                if (string.IsNullOrWhiteSpace(a.ExternalCaption))
                {
                    if (!string.IsNullOrWhiteSpace(a.AlfaProperty))
                    {
                        a.ExternalCaption = a.AlfaProperty;
                    }
                    else
                    {
                        a.ExternalCaption = a.ExternalName;
                    }
                }
            }
        }
    }
}
