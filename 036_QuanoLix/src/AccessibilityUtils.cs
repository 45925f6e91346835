using System;

namespace QuanoLix
{
    /// <summary>
    /// Helpers for AlfaAccessibility values: reading them from XML or database text and comparing
    /// them.
    /// </summary>
    public static class AccessibilityUtils
    {
        /// <summary>
        /// Reads an accessibility from its member name (any case) or its numeric value, as written
        /// by ToString() or by a byte cast. Null or empty text gives the zero value. Text that names
        /// no member throws an ArgumentException, so a reader that does not catch it stops.
        /// </summary>
        public static AlfaAccessibility Parse(string aText)
        {
            if (string.IsNullOrWhiteSpace(aText))
            {
                return default(AlfaAccessibility);
            }
            AlfaAccessibility ret;
            if (Enum.TryParse(aText.Trim(), true, out ret) && Enum.IsDefined(typeof(AlfaAccessibility), ret))
            {
                return ret;
            }
            throw new ArgumentException(string.Format("'{0}' is not a valid accessibility.", aText), nameof(aText));
        }

        /// <summary>
        /// Reads the Accessibility attribute of the root element of an object's XML form. False
        /// when the text is no XML or its root element has no valid Accessibility attribute.
        /// </summary>
        public static bool ReadAccessibilityFromObjectXml(string anXml, out AlfaAccessibility anAccessibility)
        {
            anAccessibility = default(AlfaAccessibility);
            try
            {
                System.Xml.XmlReaderSettings settings = new System.Xml.XmlReaderSettings { XmlResolver = null, DtdProcessing = System.Xml.DtdProcessing.Prohibit };
                using (System.Xml.XmlReader reader = System.Xml.XmlReader.Create(new System.IO.StringReader(anXml), settings))
                {
                    reader.MoveToContent();
                    string text = reader.GetAttribute("Accessibility");
                    if (string.IsNullOrWhiteSpace(text))
                        return false;
                    anAccessibility = Parse(text);
                    return true;
                }
            }
            catch (System.Xml.XmlException)
            {
                return false;
            }
            catch (ArgumentException)
            {
                return false;
            }
        }

        /// <summary>
        /// The wider of the two accessibilities, that is the one with the greater value.
        /// </summary>
        public static AlfaAccessibility Max(AlfaAccessibility a, AlfaAccessibility b)
        {
            return (byte)a >= (byte)b ? a : b;
        }

        /// <summary>
        /// True when the publication definition exists and is public.
        /// </summary>
        public static bool IsPublic(AlfaCore.AlfaPublicationDef aDef)
        {
            return aDef != null && aDef.Accessibility == AlfaAccessibility.Public;
        }
    }
}
