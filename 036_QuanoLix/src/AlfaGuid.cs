using System;
using System.Text;

namespace QuanoLix
{
    /// <summary>
    /// Creates new unique identifiers as text.
    /// </summary>
    public static class AlfaGuid
    {
        /// <summary>
        /// Returns a new GUID as 32 lower-case hex digits without dashes, the form the repository's
        /// GUID columns hold (INSTGUID and the others are 33 characters wide, the given SQL fills
        /// them with NEWID() less its dashes).
        /// </summary>
        public static string New()
        {
            return Guid.NewGuid().ToString("N");
        }

        /// <summary>
        /// Returns a new unique text of exactly aLength characters made of hex digits only (no
        /// dashes), so it can be part of a table or file name. Lengths over 32 join several GUIDs.
        /// </summary>
        /// <param name="aLength">Number of characters wanted (0 or less gives "")</param>
        public static string New(int aLength)
        {
            if (aLength <= 0) return "";
            StringBuilder buf = new StringBuilder(aLength + 32);
            while (buf.Length < aLength)
            {
                buf.Append(Guid.NewGuid().ToString("N"));
            }
            return buf.ToString(0, aLength);
        }

        /// <summary>
        /// Would give the serial number of a new licence. Issuing licences is not part of this
        /// build: the call is refused.
        /// </summary>
        public static string NewLicenseSerial()
        {
            throw new NotSupportedException("Licence serial numbers cannot be issued here.");
        }
    }
}
