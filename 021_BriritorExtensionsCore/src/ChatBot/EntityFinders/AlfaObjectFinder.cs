/*
 * Turns model lookups into chatbot candidate objects of one class or stereotype. The abstract base
 * keeps the ClassOrStereotype, and its CreateOptions converts a data set into AlfaObject
 * instances. The standard finder queries by caption and the keywords finder by a keyword list, and
 * both pass the resulting data set through CreateOptions. The fuzzy finder works on its own path:
 * it loads every artifact of the class and scores each row's caption against the wanted caption by
 * cosine similarity. It keeps rows above the bot manager's threshold and returns them best score
 * first.
 */
using System;
using System.Collections.Generic;
using Briritor.Extensions.Core.ChatBot.Common;
using Briritor.Extensions.Core.ChatBot.Common.Models;
using Briritor.Extensions.Core.ChatBot.Configuration;
using Briritor.Extensions.Helpers;
using QuanoLix;
using AlfaCore;

namespace Briritor.Extensions.Core.ChatBot.EntityFinders
{
    public abstract class AlfaObjectFinder : EntityFinder<AlfaObject>
    {
        /// <summary>
        /// Set once by the constructor; derived finders read it to scope their queries and to tag
        /// each AlfaObject they create.
        /// </summary>
        protected ClassOrStereotype ClassOrStereotype { get; private set; }
        public AlfaObjectFinder(AlfaModelSource ms, ClassOrStereotype classOrStereotype) : base(ms)
        {
            ClassOrStereotype = classOrStereotype;
        }
        /// <summary>
        /// Produces one AlfaObject per row, in row order; an empty data set yields an empty list.
        /// </summary>
        protected List<AlfaObject> CreateOptions(AlfaDataSet ds)
        {
            List<AlfaObject> alfaObjects = new List<AlfaObject>();
            for (int i = 0; i < ds.Rows.Count; i++)
            {
                // Rows that carry no reference fall back to a reference built from the first
                // column's text, so for such rows that column is read as the reference's string
                // form.
                AlfaReference alfaRef = ds.Rows[i].Reference.IsEmpty ?
                    new AlfaReference(ds.Rows[i].Values[0].ToString()) :
                    ds.Rows[i].Reference;
                var alfaObject = new AlfaObject(MS, alfaRef, ClassOrStereotype);
                alfaObjects.Add(alfaObject);
            }
            return alfaObjects;
        }       
    }

    public class AlfaObjectStdFinder : AlfaObjectFinder
    {
        private readonly string _objCaption;
        public AlfaObjectStdFinder(AlfaModelSource ms, ClassOrStereotype classOrStereotype, string objCaption) : base(ms, classOrStereotype)
        {
            _objCaption = objCaption;
        }
        public override List<AlfaObject> Find()
        {
            // Matches artifacts of the finder's class and stereotype against the caption given at
            // construction.
            var ds = Utilities.FindArtifactsByName(MS, ClassOrStereotype.ClassName, ClassOrStereotype.StereotypeName, _objCaption);
            return CreateOptions(ds);
        }
    }

    /// <summary>
    /// Unlike the other finders it wraps each hit with its similarity score and does not use
    /// CreateOptions, so each row's Reference is taken as is, without the first-column fallback.
    /// </summary>
    public class AlfaObjectFuzzyFinder : EntityFinder<FuzzyMatch<AlfaObject>>
    {
        private readonly ClassOrStereotype _classOrStereotype;
        private readonly string _objCaption;
        public AlfaObjectFuzzyFinder(AlfaModelSource ms, ClassOrStereotype classOrStereotype, string objCaption) : base(ms)
        {
            _classOrStereotype = classOrStereotype;
            _objCaption = objCaption;
        }
        public override List<FuzzyMatch<AlfaObject>> Find()
        {
            var ds = Utilities.FindAllArtifacts(MS, _classOrStereotype.ClassName, _classOrStereotype.StereotypeName);
            // Created here only to read FuzzinessThreshold for the current context.
            AlfaChatBotManager infoBotManager = new AlfaChatBotManager(MS.Context);
            var hits = new List<FuzzyMatch<AlfaObject>>();
            foreach (AlfaDataSetRow row in ds.Rows)
            {
                // Only the first column is compared, and rows whose sanitized caption is empty are
                // skipped entirely.
                string objCaption = Utilities.SanitizeForCosineSimilarity(row.Values[0].ToString());
                if (String.IsNullOrEmpty(objCaption) == false)
                {
                    string sanObjCaption = Utilities.SanitizeForCosineSimilarity(_objCaption);
                    // Bigrams are used unless the sanitized row caption is a single character:
                    // "ab" gives size 2, "a" gives size 1.
                    var ngramSize = objCaption.Length > 1 ? 2 : 1;
                    var score = CosineSimilarity.Calc(objCaption, sanObjCaption, ngramSize);
                    // Strictly greater, so a score exactly equal to the threshold is dropped.
                    if (score > infoBotManager.FuzzinessThreshold)
                    {
                        var fuzzyMatch = new FuzzyMatch<AlfaObject>(new AlfaObject(MS, row.Reference, _classOrStereotype), score);
                        hits.Add(fuzzyMatch);
                    }
                }
            }
            if (hits.Count > 1)
            {
                // Negating CompareTo sorts descending: for scores 0.7 and 0.9 the comparer returns
                // 1 for (0.7, 0.9), so 0.9 comes first.
                hits.Sort((FuzzyMatch<AlfaObject> x, FuzzyMatch<AlfaObject> y) => -1 * x.Score.CompareTo(y.Score));
            }
            return hits;
        }
    }

    /// <summary>
    /// Implements a keyword finder for business objects
    /// </summary>
    public class AlfaObjectKeywordsFinder : AlfaObjectFinder
    {
        private readonly List<string> _keywords = new List<string>();
        public AlfaObjectKeywordsFinder(AlfaModelSource ms, ClassOrStereotype classOrStereotype, List<string> keywords) : base(ms, classOrStereotype)
        {
            _keywords = keywords;
        }
        /// <summary>
        /// Same flow as the standard finder, but the data set comes from a keyword search over the
        /// class and stereotype.
        /// </summary>
        public override List<AlfaObject> Find()
        {
            string clName = ClassOrStereotype.ClassName;
            string stName = ClassOrStereotype.StereotypeName;
            var ds = Utilities.FindArtifactsByKeywords(MS, clName, stName, _keywords);
            return CreateOptions(ds);
        }
    }
}
