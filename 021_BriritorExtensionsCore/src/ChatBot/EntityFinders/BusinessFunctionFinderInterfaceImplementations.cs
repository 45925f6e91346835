/*
 * Finds business functions in the model's view manager whose captions match text typed into the
 * chat bot, and keeps only those that pass the accessibility check. The standard finder keeps
 * case-insensitive substring matches in enumeration order. The fuzzy finder scores each
 * translated, sanitized caption against the input with cosine similarity and returns matches above
 * the chat bot manager's fuzziness threshold, highest score first. Both build BusinessFunction
 * objects that carry the internal name and the translated caption.
 */
using AlfaCore;
using QuanoLix;
using System.Collections.Generic;
using Briritor.Extensions.Core.ChatBot.Common.Models;
using Briritor.Extensions.Core.ChatBot.Common;
using Briritor.Extensions.Helpers;
using Briritor.Extensions.Core.ChatBot.Configuration;

namespace Briritor.Extensions.Core.ChatBot.EntityFinders
{
    public abstract class BusinessFunctionFinder: EntityFinder<BusinessFunction>
    {
        public BusinessFunctionFinder(AlfaModelSource ms) : base(ms) { }
    }

    public class BusinessFunctionStdFinder : BusinessFunctionFinder
    {
        private readonly string _bfCaption;

        public BusinessFunctionStdFinder(AlfaModelSource ms, string bfCaption) : base(ms)
        {
            _bfCaption = bfCaption;
        }

        public override List<BusinessFunction> Find()
        {
            var bfs = new List<BusinessFunction>();
            foreach (AlfaBFunction bf in MS.ViewManager.BusinessFunctions)
            {
                // The match uses the untranslated caption, lowercased on both sides, while the
                // stored Caption is the translated one. An empty _bfCaption is contained in every
                // string, so every accessible function is returned; a null one throws on ToLower.
                if(bf.Caption.ToLower().Contains(_bfCaption.ToLower())
                    && PrideRen.ChatBot.ChatItemBase.IsBusinessFunctionAccessible(MS, bf.Name))
                {
                    var bfObj = new BusinessFunction()
                    {
                        Name = bf.Name, Caption = Tr.TranslateMM(bf.Caption)
                    };
                    bfs.Add(bfObj);
                }
            }
            return bfs;
        }
    }

    public class BusinessFunctionFuzzyFinder : EntityFinder<FuzzyMatch<BusinessFunction>>
    {
        private readonly string _bfCaption;

        public BusinessFunctionFuzzyFinder(AlfaModelSource ms, string bfCaption) : base(ms)
        {
            _bfCaption = bfCaption;
        }

        public override List<FuzzyMatch<BusinessFunction>> Find()
        {
            AlfaChatBotManager manager = new AlfaChatBotManager(MS.Context);
            var scoredBfs = new List<FuzzyMatch<BusinessFunction>>();
            foreach (AlfaBFunction bf in MS.ViewManager.BusinessFunctions)
            {
                if (PrideRen.ChatBot.ChatItemBase.IsBusinessFunctionAccessible(MS, bf.Name))
                {
                    // The caption is translated before lowercasing, so the text compared is the
                    // lowercased translation of the caption.
                    var bfCaption = Utilities.SanitizeForCosineSimilarity(Tr.TranslateMM(bf.Caption).ToLower());
                    if (!string.IsNullOrEmpty(bfCaption))
                    {
                        // The user's caption is lowercased and sanitized like the model caption,
                        // so both sides are compared in the same form.
                        var sanitizedBFCapXS = Utilities.SanitizeForCosineSimilarity(_bfCaption.ToLower());
                        // The third argument to Calc is 2 when the sanitized caption has more than
                        // one character and 1 otherwise, e.g. "ab" gives 2 and "a" gives 1.
                        var bfCapL = (bfCaption.Length>1 ? 2 : 1);
                        var score = CosineSimilarity.Calc(bfCaption, sanitizedBFCapXS, bfCapL);
                        // Only scores strictly above the threshold are kept; a score equal to it
                        // is dropped.
                        if (score > manager.FuzzinessThreshold)
                        {
                            var bfObj = new BusinessFunction()
                            {
                                Name = bf.Name, Caption = Tr.TranslateMM(bf.Caption)
                            };
                            scoredBfs.Add(new FuzzyMatch<BusinessFunction>(bfObj, score));
                        }
                    }
                }
            }
            if (scoredBfs.Count > 1)
            {
                // Negating the comparison sorts by descending score, so the best match comes
                // first; List.Sort is not stable, so equal scores may change order.
                scoredBfs.Sort((x, y) => -1 * x.Score.CompareTo(y.Score));
            }
            return scoredBfs;
        }
    }
}
