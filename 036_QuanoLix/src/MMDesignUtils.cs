using System;

namespace QuanoLix
{
    /// <summary>
    /// Checks used when meta-model objects are designed.
    /// </summary>
    public static class MMDesignUtils
    {
        /// <summary>
        /// Characters a meta-model name may not contain: path, wildcard, quote, bracket and colon
        /// characters (the set AlfaDiagramSource.CheckName rejects), since names are used in
        /// paths, XML attributes and "group:item" strings.
        /// </summary>
        private static readonly char[] wrongChars = { '\\', '/', '*', '?', '\"', '<', '>', '|', '(', ')', '\'', ':' };

        /// <summary>
        /// Throws an ArgumentException when the name is not valid for a meta-model object: empty
        /// (unless bAllowEmpty), longer than aMaxLength characters, or containing one of the
        /// characters above. Every caller passes false for bAllowEmpty: the meaning of that flag
        /// is a choice of this file.
        /// </summary>
        /// <param name="aName">Name to check.</param>
        /// <param name="bAllowEmpty">Whether an empty name is accepted.</param>
        /// <param name="aMaxLength">Largest number of characters (the size of the name column).</param>
        public static void CheckName(string aName, bool bAllowEmpty = false, int aMaxLength = 128)
        {
            if (string.IsNullOrWhiteSpace(aName))
            {
                if (bAllowEmpty)
                {
                    return;
                }
                throw new ArgumentException("The name must not be empty.");
            }
            if (aName.Length > aMaxLength)
            {
                throw new ArgumentException(string.Format("The name '{0}' is longer than {1} characters.", aName, aMaxLength));
            }
            if (aName.IndexOfAny(wrongChars) > -1)
            {
                AlfaStrArray chars = new AlfaStrArray();
                for (int ndx = 0; ndx < wrongChars.Length; ndx++)
                {
                    chars.Add(wrongChars[ndx].ToString());
                }
                throw new ArgumentException(string.Format("The name '{0}' must not contain one of the characters {1}.", aName, chars.ToCommaString()));
            }
        }

        /// <summary>
        /// As CheckName, where the wrong characters are checked only when bCheckChars is set and a
        /// length below 1 (int.MinValue: the names of interface controls) sets no length limit.
        /// </summary>
        public static void CheckName(string aName, bool bAllowEmpty, bool bCheckChars, int aMaxLength)
        {
            if (string.IsNullOrWhiteSpace(aName))
            {
                if (bAllowEmpty)
                    return;
                throw new ArgumentException("The name must not be empty.");
            }
            if (aMaxLength > 0 && aName.Length > aMaxLength)
                throw new ArgumentException(string.Format("The name '{0}' is longer than {1} characters.", aName, aMaxLength));
            if (bCheckChars)
                CheckName(aName, bAllowEmpty, int.MaxValue);
        }

        /// <summary>
        /// True when no object of the list other than aSelf (the object being renamed) has the
        /// name aName.
        /// </summary>
        public static bool CheckNameUniqueness(string aName, IDefAttributes aSelf, System.Collections.IEnumerable aList)
        {
            foreach (object item in aList)
            {
                IDefAttributes def = item as IDefAttributes;
                if (def != null && !ReferenceEquals(def, aSelf) && def.Name == aName)
                    return false;
            }
            return true;
        }
    }
}
