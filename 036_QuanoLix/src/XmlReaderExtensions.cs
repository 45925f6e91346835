using System.Xml;

namespace QuanoLix
{
    /// <summary>
    /// Extension forms of the attribute readers of <see cref="XmlSerializableUtils"/>: a missing or
    /// blank attribute gives the type's empty value ("" or false) and, in the out forms, false.
    /// </summary>
    public static class XmlReaderExtensions
    {
        /// <summary>
        /// Value of the attribute aName of the current element; "" when it is missing or blank.
        /// </summary>
        public static string GetStringValue(this XmlReader reader, string aName)
        {
            return XmlSerializableUtils.GetStringValue(reader, aName);
        }

        /// <summary>
        /// Reads the attribute aName into val ("" when missing or blank) and tells whether it was
        /// present.
        /// </summary>
        public static bool GetStringValue(this XmlReader reader, string aName, out string val)
        {
            return XmlSerializableUtils.GetStringValue(reader, aName, out val);
        }

        /// <summary>
        /// Boolean value of the attribute aName ("true"/"false"/"1"/"0", any case); false when it
        /// is missing or blank.
        /// </summary>
        public static bool GetBoolValue(this XmlReader reader, string aName)
        {
            return XmlSerializableUtils.GetBoolValue(reader, aName);
        }

        /// <summary>
        /// Reads the boolean attribute aName into val (false when missing or blank) and tells
        /// whether it was present.
        /// </summary>
        public static bool GetBoolValue(this XmlReader reader, string aName, out bool val)
        {
            return XmlSerializableUtils.GetBoolValue(reader, aName, out val);
        }

        /// <summary>
        /// Reads the enum attribute aName into val; false when it is missing or cannot be parsed
        /// (names are matched ignoring case).
        /// </summary>
        public static bool GetEnumValue<TEnum>(this XmlReader reader, string aName, out TEnum val) where TEnum : struct
        {
            return XmlSerializableUtils.GetEnumValue(reader, aName, out val);
        }
    }
}
