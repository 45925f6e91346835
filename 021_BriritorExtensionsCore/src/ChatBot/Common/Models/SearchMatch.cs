/*
 * Carries one search hit: the object reference, file name, text excerpt, and integer score and
 * rank.
 */
using QuanoLix;

namespace Briritor.Extensions.Core.ChatBot.Common.Models
{
    public class SearchMatch
    {
        public AlfaReference ObjRef { get; set; }
        public string FileName { get; set; }
        public string Text { get; set; }
        public int Score { get; set; }
        public int Rank { get; set; }
    }
}
