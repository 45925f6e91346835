using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using AlfaCore;
using QuanoLix;
using Briritor.Extensions.Core.ChatBot.Common.Models;
using Briritor.Extensions.Helpers;

namespace Briritor.Extensions.Core.ChatBot.Common
{
    /// <summary>
    /// Helpers shared by the chat bot: text sanitizing for matching and training, keywords, and
    /// the captions and names of classes and stereotypes of the meta-model.
    /// </summary>
    public static class Utilities
    {
        private static readonly Regex MultipleSpaces = new Regex(@"\s+", RegexOptions.Compiled);

        /// <summary>
        /// Lower-cased text with every character that is not a letter or a digit turned into a
        /// space and the spaces collapsed, so that two captions compare on their words only.
        /// </summary>
        public static string SanitizeForCosineSimilarity(string text)
        {
            if (string.IsNullOrEmpty(text))
                return string.Empty;
            return SanitizeNonAlfaNumChars(text).ToLowerInvariant();
        }

        /// <summary>
        /// Every character that is not a letter, a digit or a white space becomes a space; runs of
        /// spaces become one, and the result is trimmed. The case is kept.
        /// </summary>
        public static string SanitizeNonAlfaNumChars(string text)
        {
            if (string.IsNullOrEmpty(text))
                return string.Empty;
            var sb = new StringBuilder(text.Length);
            foreach (char c in text)
                sb.Append(char.IsLetterOrDigit(c) || char.IsWhiteSpace(c) ? c : ' ');
            return MultipleSpaces.Replace(sb.ToString(), " ").Trim();
        }

        /// <summary>
        /// A training phrase as the NLP engine and the processed samples store it: lower-cased,
        /// with only letters, digits, apostrophes and single spaces left. The result holds no
        /// regular-expression metacharacters, so it can be used inside a pattern.
        /// </summary>
        public static string SanitizeTrainingPhrase(string phrase)
        {
            if (string.IsNullOrEmpty(phrase))
                return string.Empty;
            var sb = new StringBuilder(phrase.Length);
            foreach (char c in phrase)
                sb.Append(char.IsLetterOrDigit(c) || char.IsWhiteSpace(c) || c == '\'' ? c : ' ');
            return MultipleSpaces.Replace(sb.ToString(), " ").Trim().ToLowerInvariant();
        }

        /// <summary>
        /// The user's message with line breaks and runs of white space collapsed to one space and
        /// trimmed; null gives an empty text.
        /// </summary>
        public static string SanitizeQueryText(string text)
        {
            if (string.IsNullOrEmpty(text))
                return string.Empty;
            return MultipleSpaces.Replace(text, " ").Trim();
        }

        /// <summary>
        /// The distinct words of the text (letters and digits only, lower-cased), in their order
        /// of appearance.
        /// </summary>
        public static List<string> ExtractKeywords(string text)
        {
            return SanitizeForCosineSimilarity(text)
                .Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)
                .Distinct()
                .ToList();
        }

        /// <summary>
        /// The translated caption of the class, or of its stereotype when a stereotype name is
        /// given; the name stands in for an empty caption. Empty when the class is not found.
        /// </summary>
        public static string GetClassOrStereotypeCaption(AlfaModelSource ms, string className, string stereotypeName)
        {
            return GetClassOrStereotypeCaption(ms?.FindClassByName(className), stereotypeName);
        }

        /// <summary>
        /// The translated caption of alfaClass, or of its stereotype stereotypeName when given and
        /// found; the name stands in for an empty caption.
        /// </summary>
        public static string GetClassOrStereotypeCaption(AlfaClass alfaClass, string stereotypeName)
        {
            if (alfaClass == null)
                return string.Empty;
            AlfaStereotype stereotype = FindStereotype(alfaClass, stereotypeName);
            if (stereotype != null)
                return Tr.TranslateMM(string.IsNullOrEmpty(stereotype.Caption) ? stereotype.Name : stereotype.Caption);
            return Tr.TranslateMM(string.IsNullOrEmpty(alfaClass.Caption) ? alfaClass.Name : alfaClass.Caption);
        }

        /// <summary>
        /// The translated plural caption of the class or of its stereotype; the singular caption
        /// stands in where no plural is set.
        /// </summary>
        public static string GetClassOrStereotypeCaptionPlural(AlfaModelSource ms, string className, string stereotypeName)
        {
            AlfaClass alfaClass = ms?.FindClassByName(className);
            if (alfaClass == null)
                return string.Empty;
            AlfaStereotype stereotype = FindStereotype(alfaClass, stereotypeName);
            string plural = stereotype != null ? stereotype.CaptionPlural : alfaClass.CaptionPlural;
            if (string.IsNullOrEmpty(plural))
                return GetClassOrStereotypeCaption(alfaClass, stereotypeName);
            return Tr.TranslateMM(plural);
        }

        /// <summary>
        /// The class and the stereotype joined as a full class name ("Class:Stereotype"), the form
        /// in which workflow templates name their base classes.
        /// </summary>
        public static string GetClassAndStereotypeCombinedCaption(AlfaModelSource ms, string className, string stereotypeName)
        {
            return AlfaClass.ToFullClassName(className, stereotypeName);
        }

        /// <summary>
        /// The full class name ("Class:Stereotype") of classOrStereotype.
        /// </summary>
        public static string GetClassAndStereotypeCombinedCaption(AlfaModelSource ms, ClassOrStereotype classOrStereotype)
        {
            if (classOrStereotype == null)
                return string.Empty;
            return GetClassAndStereotypeCombinedCaption(ms, classOrStereotype.ClassName, classOrStereotype.StereotypeName);
        }

        /// <summary>
        /// The class or stereotype named by a full class name ("Class:Stereotype" or "Class"),
        /// with its captions.
        /// </summary>
        public static ClassOrStereotype GetClassOrStereotype(AlfaModelSource ms, string fullClassName)
        {
            string stereotypeName = string.Empty;
            string className = AlfaClass.ParseClassName(fullClassName, ref stereotypeName);
            return new ClassOrStereotype(ms, className, stereotypeName);
        }

        /// <summary>
        /// The stereotype name of the referenced object ("" when none); its class name goes to
        /// className.
        /// </summary>
        public static string GetObjectClassAndStereotype(AlfaModelSource ms, AlfaReference objRef, out string className)
        {
            string stereotypeName = string.Empty;
            className = AlfaClass.ParseClassName(ms.GetClassAndStereotypeName(objRef), ref stereotypeName);
            return stereotypeName;
        }

        /// <summary>
        /// The column that holds the translated values of a multi-culture column in the current
        /// data culture (e.g. NAME_9), or the column itself when the data culture is the base one.
        /// </summary>
        public static string GetColumnNameForCulture(AlfaModelSource ms, string columnName)
        {
            if (ms != null && ms.IsTranslationCulture())
                return columnName + "_" + ms.DataCulture;
            return columnName;
        }

        /// <summary>
        /// The entry of the set that is closest to value by cosine similarity of their sanitized
        /// texts (bigrams, unigrams for a single character), when its score is above the
        /// threshold; otherwise a match with a null item and a score of 0.
        /// </summary>
        public static FuzzyMatch<string> SpellCheck(IEnumerable<string> candidates, string value, double threshold)
        {
            var best = new FuzzyMatch<string>(null, 0);
            string sanitizedValue = SanitizeForCosineSimilarity(value);
            if (candidates == null || string.IsNullOrEmpty(sanitizedValue))
                return best;

            int ngramSize = sanitizedValue.Length > 1 ? 2 : 1;
            foreach (string candidate in candidates)
            {
                string sanitizedCandidate = SanitizeForCosineSimilarity(candidate);
                if (string.IsNullOrEmpty(sanitizedCandidate))
                    continue;
                double score = CosineSimilarity.Calc(sanitizedValue, sanitizedCandidate, ngramSize);
                if (score > threshold && score > best.Score)
                {
                    best.Item = candidate;
                    best.Score = score;
                }
            }
            return best;
        }

        /// <summary>
        /// The display text of the referenced object: the values of the image properties set for
        /// the class or stereotype (the class's default image properties where none are set),
        /// joined by spaces.
        /// </summary>
        public static string GetObjRefImage(AlfaModelSource ms, AlfaReference objRef, string className, string stereotypeName)
        {
            if (ms == null || AlfaReference.IsNullOrEmpty(objRef))
                return string.Empty;
            string imageProperties = AlfaClassUtils.GetClassSettings(ms, className, stereotypeName)?.ImageProperties;
            if (string.IsNullOrEmpty(imageProperties))
                imageProperties = ms.ViewManager.GetDefaultImageProperties(className);
            return ms.GetInstanceImage(objRef, imageProperties ?? string.Empty, " ");
        }

        private static AlfaStereotype FindStereotype(AlfaClass alfaClass, string stereotypeName)
        {
            if (string.IsNullOrEmpty(stereotypeName))
                return null;
            int index = alfaClass.GetStereotypeIndex(stereotypeName);
            return index >= 0 ? alfaClass.Stereotypes[index] : null;
        }
    }
}
