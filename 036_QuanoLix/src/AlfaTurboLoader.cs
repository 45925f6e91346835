using System;
using System.Text;
using QuanoLix.Cryptography;

namespace QuanoLix
{
    /// <summary>
    /// Helpers for loading bulk test data: random numbers, filler text and random strings.
    /// </summary>
    public static class AlfaTurboLoader
    {
        private static readonly string[] LoremWords =
        {
            "lorem", "ipsum", "dolor", "sit", "amet", "consectetur", "adipiscing", "elit", "sed", "do",
            "eiusmod", "tempor", "incididunt", "ut", "labore", "et", "dolore", "magna", "aliqua", "enim",
            "ad", "minim", "veniam", "quis", "nostrud", "exercitation", "ullamco", "laboris", "nisi",
            "aliquip", "ex", "ea", "commodo", "consequat", "duis", "aute", "irure", "in", "reprehenderit",
            "voluptate", "velit", "esse", "cillum", "fugiat", "nulla", "pariatur", "excepteur", "sint",
            "occaecat", "cupidatat", "non", "proident", "sunt", "culpa", "qui", "officia", "deserunt",
            "mollit", "anim", "id", "est", "laborum"
        };

        /// <summary>
        /// The random number generator shared by the loader.
        /// </summary>
        public static readonly Random rand = new Random();

        /// <summary>
        /// Generates filler text of "lorem ipsum" words.
        /// </summary>
        /// <param name="minWords">least number of words in a sentence</param>
        /// <param name="maxWords">greatest number of words in a sentence</param>
        /// <param name="minSentences">least number of sentences in a paragraph</param>
        /// <param name="maxSentences">greatest number of sentences in a paragraph</param>
        /// <param name="numParagraphs">number of paragraphs</param>
        /// <param name="bPlainText">true: paragraphs are separated by a line break;
        /// false: each paragraph is enclosed in an HTML &lt;p&gt; element</param>
        /// <returns>the generated text</returns>
        public static string LoremIpsum(int minWords, int maxWords, int minSentences, int maxSentences, int numParagraphs, bool bPlainText)
        {
            StringBuilder result = new StringBuilder();
            lock (rand)
            {
                for (int p = 0; p < numParagraphs; p++)
                {
                    if (bPlainText && p > 0)
                    {
                        result.Append(Environment.NewLine);
                    }
                    if (!bPlainText)
                    {
                        result.Append("<p>");
                    }
                    int numSentences = rand.Next(Math.Max(minSentences, 0), Math.Max(minSentences, maxSentences) + 1);
                    for (int s = 0; s < numSentences; s++)
                    {
                        if (s > 0)
                        {
                            result.Append(' ');
                        }
                        int numWords = rand.Next(Math.Max(minWords, 1), Math.Max(minWords, maxWords) + 1);
                        for (int w = 0; w < numWords; w++)
                        {
                            string word = LoremWords[rand.Next(LoremWords.Length)];
                            if (w == 0)
                            {
                                result.Append(char.ToUpperInvariant(word[0])).Append(word, 1, word.Length - 1);
                            }
                            else
                            {
                                result.Append(' ').Append(word);
                            }
                        }
                        result.Append('.');
                    }
                    if (!bPlainText)
                    {
                        result.Append("</p>");
                    }
                }
            }
            return result.ToString();
        }

        /// <summary>
        /// Generates a random string of the given length.
        /// </summary>
        /// <param name="length">number of characters</param>
        /// <param name="numberOfNonAlphanumericCharacters">least number of non-alphanumeric characters</param>
        /// <returns>the generated string</returns>
        public static string GeneratePassword(int length, int numberOfNonAlphanumericCharacters)
        {
            return RandomPasswordGenerator.GeneratePassword(length, numberOfNonAlphanumericCharacters);
        }
    }
}
