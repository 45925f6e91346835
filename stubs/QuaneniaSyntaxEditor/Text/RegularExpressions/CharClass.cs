// Stand-in for the Quanenia framework's CharClass (not served by NuGet): a set of characters built from
// single characters and other classes.
using System.Collections.Generic;

namespace QuaneniaSoftware.Text.RegularExpressions
{
    public class CharClass
    {
        /// <summary>Word characters: letters, digits, connector punctuation ('_') and combining marks.</summary>
        public static readonly CharClass Word = new CharClass(true);

        private readonly bool isWord;
        private readonly HashSet<char> characters = new HashSet<char>();
        private readonly List<CharClass> classes = new List<CharClass>();

        public CharClass()
        {
        }

        private CharClass(bool isWord)
        {
            this.isWord = isWord;
        }

        public void Add(char ch)
        {
            this.characters.Add(ch);
        }

        public void AddRange(CharClass charClass)
        {
            if (charClass != null && charClass != this)
            {
                this.classes.Add(charClass);
            }
        }

        public bool Contains(char ch)
        {
            if (this.isWord && (char.IsLetterOrDigit(ch) || ch == '_' || char.GetUnicodeCategory(ch) == System.Globalization.UnicodeCategory.ConnectorPunctuation
                || char.GetUnicodeCategory(ch) == System.Globalization.UnicodeCategory.NonSpacingMark))
            {
                return true;
            }
            if (this.characters.Contains(ch))
            {
                return true;
            }
            foreach (CharClass charClass in this.classes)
            {
                if (charClass.Contains(ch))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
