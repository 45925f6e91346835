/*
 * Models one chat phrase split into up to five text parts and five entity slots with their types.
 * It also holds the provider response, the resolved intent and the candidate entity sets. The copy
 * constructor rebuilds the entity sets through EntitySet's copy constructor and assigns everything
 * else directly. The nested DbScheme lists the attribute names of the processed-phrase class, and
 * Full gives those names prefixed by the class name for qualified queries.
 */
using System.Collections.Generic;
using System.Linq;
using Briritor.Extensions.Core.ChatBot.NLP;
using QuanoLix;
using AlfaCore;
using Newtonsoft.Json.Linq;

namespace Briritor.Extensions.Core.ChatBot.Common.Models
{
    public class ProcessedPhrase
    {
        public AlfaReference Reference { get; set; }
        public string Phrase { get; set; }
        /// <summary>
        /// The list starts empty, so the copy constructor can project it without a null check on
        /// phrases built with the default constructor.
        /// </summary>
        public List<EntitySet> PossibleEntitySets { get; set; } = new List<EntitySet>();
        public string Part1 { get; set; }
        public string Entity1 { get; set; }
        public string Part2 { get; set; }
        public string Entity2 { get; set; }
        public string Part3 { get; set; }
        public string Entity3 { get; set; }
        public string Part4 { get; set; }
        public string Entity4 { get; set; }
        public string Part5 { get; set; }
        public string Entity5 { get; set; }
        public string Entity1Type { get; set; }
        public string Entity2Type { get; set; }
        public string Entity3Type { get; set; }
        public string Entity4Type { get; set; }
        public string Entity5Type { get; set; }
        public string NlpResponse { get; set; }
        public AlfaRefArray ProcessedPhrases { get; set; }
        public NlpProvider NlpProvider { get; set; }
        public Intent ProcessedIntent { get; set; }
        public bool ExactMatch { get; set; } = false;
        public bool Sample { get; set; }

        /// <summary>
        /// All five parts must be non-null, or a NullReferenceException is raised. For example,
        /// parts "ab", "c" and three empty strings give 3.
        /// </summary>
        public int TotalLengthOfParts
        {
            get { return Part1.Length + Part2.Length + Part3.Length + Part4.Length + Part5.Length; }
        }

        public ProcessedPhrase()
        {
        }

        public ProcessedPhrase(ProcessedPhrase pp)
        {
            this.Reference = pp.Reference;
            this.Phrase = pp.Phrase;
            this.Part1 = pp.Part1;
            this.Entity1 = pp.Entity1;
            this.Part2 = pp.Part2;
            this.Entity2 = pp.Entity2;
            this.Part3 = pp.Part3;
            this.Entity3 = pp.Entity3;
            this.Part4 = pp.Part4;
            this.Entity4 = pp.Entity4;
            this.Part5 = pp.Part5;
            this.Entity5 = pp.Entity5;
            this.Entity1Type = pp.Entity1Type;
            this.Entity2Type = pp.Entity2Type;
            this.Entity3Type = pp.Entity3Type;
            this.Entity4Type = pp.Entity4Type;
            this.Entity5Type = pp.Entity5Type;
            this.NlpResponse = pp.NlpResponse;
            // These members are assigned as they stand rather than rebuilt, unlike
            // PossibleEntitySets below.
            this.ProcessedPhrases = pp.ProcessedPhrases;
            this.NlpProvider = pp.NlpProvider;
            this.ProcessedIntent = pp.ProcessedIntent;
            this.ExactMatch = pp.ExactMatch;
            this.Sample = pp.Sample;
            // Each EntitySet is rebuilt, so changing scores or entities on the copy leaves the
            // source phrase's sets unchanged.
            this.PossibleEntitySets = pp.PossibleEntitySets.Select(x => new EntitySet(x)).ToList();
        }

        /// <summary>
        /// These are the attribute names as stored. MatchCount, Timestamp, User, Conversation,
        /// BotResponse and FallbackTriggered have no matching property on ProcessedPhrase.
        /// </summary>
        public class DbScheme
        {
            public const string ClassName = "ALFA_CHATBOT_PROCESSED_PHRASES";
            
            public const string Phrase = "PHRASE";
            public const string Part1 = "PART1";
            public const string Entity1 = "ENTITY1";
            public const string Part2 = "PART2";
            public const string Entity2 = "ENTITY2";
            public const string Part3 = "PART3";
            public const string Entity3 = "ENTITY3";
            public const string Part4 = "PART4";
            public const string Entity4 = "ENTITY4";
            public const string Part5 = "PART5";
            public const string Entity5 = "ENTITY5";
            public const string Entity1Type = "ENTITY1_TYPE";
            public const string Entity2Type = "ENTITY2_TYPE";
            public const string Entity3Type = "ENTITY3_TYPE";
            public const string Entity4Type = "ENTITY4_TYPE";
            public const string Entity5Type = "ENTITY5_TYPE";
            public const string NlpProvider = "NLP_PROVIDER";
            public const string NlpResponse = "NLP_RESPONSE";
            public const string Intent = "INTENT";
            public const string MatchCount = "MATCH_COUNT";
            public const string Timestamp = "TIMESTAMP";
            public const string User = "USER";
            public const string Conversation = "CONVERSATION";
            public const string BotResponse = "BOT_RESPONSE";
            public const string FallbackTriggered = "FALLBACK_TRIGGERED";
            public const string Sample = "SAMPLE";

            /// <summary>
            /// Each name is the class name, a dot and the column, so Full.Phrase is
            /// ALFA_CHATBOT_PROCESSED_PHRASES.PHRASE. Refstr and Analyzed appear only here, and no
            /// part, entity or type column has a qualified form.
            /// </summary>
            public class Full
            {
                public const string Refstr = DbScheme.ClassName + ".REFSTR";
                public const string Phrase = DbScheme.ClassName + ".PHRASE";
                public const string NlpProvider = DbScheme.ClassName + ".NLP_PROVIDER";
                public const string Intent = DbScheme.ClassName + ".INTENT";
                public const string MatchCount = DbScheme.ClassName + ".MATCH_COUNT";
                public const string Timestamp = DbScheme.ClassName + ".TIMESTAMP";
                public const string User = DbScheme.ClassName + ".USER";
                public const string Conversation = DbScheme.ClassName + ".CONVERSATION";
                public const string BotResponse = DbScheme.ClassName + ".BOT_RESPONSE";
                public const string FallbackTriggered = DbScheme.ClassName + ".FALLBACK_TRIGGERED";
                public const string Analyzed = DbScheme.ClassName + ".ANALYZED";
                public const string Sample = DbScheme.ClassName + ".SAMPLE";
            }
        }
    }
}
