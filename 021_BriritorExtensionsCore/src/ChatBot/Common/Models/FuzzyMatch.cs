/*
 * Pairs a match candidate with a double score, either as an AlfaReference to an object or, in the
 * generic form, as an item of any type.
 */
using QuanoLix;

namespace Briritor.Extensions.Core.ChatBot.Common.Models
{
    public class FuzzyMatch
    {
        public AlfaReference ObjRef { get; set; }

        public double Score { get; set; }

        public FuzzyMatch(AlfaReference objRef, double score)
        {
            ObjRef = objRef;
            Score = score;
        }
    }

    public class FuzzyMatch<T>
    {
        public T Item { get; set; }

        public double Score { get; set; }
        public FuzzyMatch(T item, double score)
        {
            Item = item;
            Score = score;
        }
    }
}
