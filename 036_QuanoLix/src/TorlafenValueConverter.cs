/*
 * Converts between .NET values and strings in XML Schema form using XmlConvert. Most parse
 * failures are rethrown as AlfaConversionException, so callers catch a single type. Dates and
 * times are read and written in UTC mode. Byte arrays are written as separated decimal numbers
 * that StrToByteArray parses back.
 */
using System;
using System.Xml;

namespace QuanoLix
{
    public class AlfaConversionException : Exception
    {
        /// <summary>
        /// anObj must not be null, since its ToString is called to build the message. For example,
        /// ("abc", "int") gives "Can't convert value: abc int!".
        /// </summary>
        public AlfaConversionException(object anObj, string typeTo)
            : base("Can't convert value: " + anObj.ToString() + " " + typeTo + "!")
        {
        }
    }

    public class AlfaValueConverter
    {
        public AlfaValueConverter()
        {
        }

        #region "Converter of string values"

        /// <summary>
        /// Parses the XML Schema form: invariant digits with no group separators. Any failure,
        /// including overflow, is rethrown as TorlafenConversionException.
        /// </summary>
        public static int StrToInt(string from)
        {
            try
            {
                return XmlConvert.ToInt32(from);
            }
            catch (Exception)
            {
                throw new AlfaConversionException(from, "int");
            }
        }
        public static string IntToStr(int from)
        {
            return XmlConvert.ToString(from);
        }

        /// <summary>
        /// Not wrapped, so XmlConvert's own FormatException or OverflowException reaches the
        /// caller. The XML forms "INF", "-INF" and "NaN" are accepted.
        /// </summary>
        public static double StrToReal(string from)
        {
            return XmlConvert.ToDouble(from);
        }

        public static string RealToStr(double from)
        {
            return XmlConvert.ToString(from);
        }

        public static bool StrToBool(string from)
        {
            try
            {
                return XmlConvert.ToBoolean(from);
            }
            catch (Exception)
            {
                throw new AlfaConversionException(from, "bool");
            }
        }

        public static string BoolToStr(bool from)
        {
            return XmlConvert.ToString(from);
        }

        /// <summary>
        /// Date, Time and DateTime parsing are identical apart from the type label in the
        /// exception. Utc mode converts a value that carries an offset to UTC.
        /// </summary>
        public static DateTime StrToDate(string from)
        {
            try
            {
                return XmlConvert.ToDateTime(from, XmlDateTimeSerializationMode.Utc);
            }
            catch (Exception)
            {
                throw new AlfaConversionException(from, "Date");
            }
        }
        public static string DateToStr(DateTime from)
        {
            return XmlConvert.ToString(from, XmlDateTimeSerializationMode.Utc);
        }

        public static DateTime StrToTime(string from)
        {
            try
            {
                return XmlConvert.ToDateTime(from, XmlDateTimeSerializationMode.Utc);
            }
            catch (Exception)
            {
                throw new AlfaConversionException(from, "Time");
            }
        }

        public static string TimeToStr(DateTime from)
        {
            return XmlConvert.ToString(from, XmlDateTimeSerializationMode.Utc);
        }

        public static DateTime StrToDateTime(string from)
        {
            try
            {
                return XmlConvert.ToDateTime(from, XmlDateTimeSerializationMode.Utc);
            }
            catch (Exception)
            {
                throw new AlfaConversionException(from, "DateTime");
            }
        }
        public static string DateTimeToStr(DateTime from)
        {
            return XmlConvert.ToString(from, XmlDateTimeSerializationMode.Utc);
        }

        public static byte[] StrToByteArray(string from)
        {
            return StrToByteArray(from, ' ');
        }
        /// <summary>
        /// Each token must be a whole number from 0 to 255, so "1 2 255" gives {1, 2, 255}. "256",
        /// "-1", an empty string, or a doubled separator that yields an empty token all end in
        /// AlfaConversionException.
        /// </summary>
        public static byte[] StrToByteArray(string from, char separator)
        {
            try
            {
                string[] tokens = from.Split(separator);
                byte[] ret = new byte[tokens.Length];

                for (int i = 0; i < tokens.Length; i++)
                {
                    // checked turns an out-of-range value into OverflowException, so 256 fails
                    // instead of wrapping to 0.
                    ret[i] = checked((byte)StrToInt(tokens[i]));
                }
                return ret;
            }
            catch (Exception)
            {
                throw new AlfaConversionException(from, "Byte Array");
            }
        }
        public static string ByteArrayToStr(byte[] from)
        {
            return ByteArrayToStr(from, ' ');
        }
        public static string ByteArrayToStr(byte[] from, char separator)
        {
            return ByteArrayToStr(from, 0, from.Length, separator);
        }
        /// <summary>
        /// An empty range gives "". Fewer than 32 bytes are joined in one loop. Longer ranges are
        /// split in halves recursively and joined with the separator, so 100 bytes become 50 and
        /// 50, then four runs of 25, which keeps each string concatenation short.
        /// </summary>
        private static string ByteArrayToStr(byte[] from, int beg, int ammount, char separator)
        {
            if (ammount < 1)
                return "";

            if (ammount < 32)
            {
                string str = IntToStr(from[beg]);
                for (int i = beg + ammount, j = beg + 1; j < i; j++)
                {
                    str += separator;
                    str += IntToStr(from[j]);
                }
                return str;
            }
            int another = ammount / 2;
            return ByteArrayToStr(from, beg, another, separator) + separator + ByteArrayToStr(from, beg + another, ammount - another, separator);
        }

        #endregion "Converter of string values"
    }

}
