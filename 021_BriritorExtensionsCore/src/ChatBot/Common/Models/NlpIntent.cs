/*
 * Models NLP intents for training: each intent keeps training phrases, the parameters those
 * phrases reference, response texts and a fallback flag. A training phrase string is split on
 * @tokens into plain-text parts and entity parts; each entity part gets an entity type, an alias
 * and sample text, and the first part with a given alias adds a matching NlpParameter to the list
 * shared with the owning intent.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Briritor.Extensions.Core.ChatBot.Common.Models
{
    public class NlpIntent
    {
        public string Id { get; set; } 
        
        public string Name { get; set; }

        public List<NlpTrainingPhrase> Phrases { get; set; } = new List<NlpTrainingPhrase>();

        public List<NlpParameter> Parameters { get; set; } = new List<NlpParameter>();

        public List<string> Responses { get; set; } = new List<string>();

        public string DialogflowName { get; set; }

        public bool IsFallback { get; set; } = false;

        public NlpIntent()
        {

        }

        /// <summary>
        /// Passes this intent's own Parameters list, so each phrase added here can append to it and
        /// parameters accumulate across the intent's phrases.
        /// </summary>
        public void AddTrainingPhrase(string phrase)
        {
            Phrases.Add(new NlpTrainingPhrase(phrase, Parameters));
        }
    }

    public class NlpTrainingPhrase
    {
        private const string Pattern = @"(@\w+)";

        public List<NlpTrainingPhrasePart> Parts { get; set; } = new List<NlpTrainingPhrasePart>();

        public NlpTrainingPhrase(string trainingPhrase, List<NlpParameter> parameters)
        {
            var split = Regex.Split(trainingPhrase, Pattern).Where(x => x != string.Empty);
            foreach (var part in split)
            {
                if (part.StartsWith(@"@"))
                {
                    AddEntityPart(part, parameters);
                }
                else
                {
                    AddTextPart(part);
                }
            }
        }

        private void AddEntityPart(string part, List<NlpParameter> parameters)
        {
            var displayName = GetEntityDisplayName(part);

            var entityType = GetEntityType(part);

            var trainingPhrasePart = new NlpTrainingPhrasePart()
            {
                EntityType = entityType,
                EntityName = displayName
            };

            // Sample text is chosen by token and the checks run in order, so any token containing
            // "aspect", such as "@navigationaspect" or "@editaspect", gets "information flows",
            // and every token not listed gets "free-form text".
            if (part.ToLowerInvariant().Equals("@classorstereotype"))
                trainingPhrasePart.Text = "application";
            else if (part.ToLowerInvariant().Contains("aspect"))
                trainingPhrasePart.Text = "information flows";
            else if (part.ToLowerInvariant().Equals("@diagramdef"))
                trainingPhrasePart.Text = "meta-model diagram";
            else if (part.ToLowerInvariant().Equals("@businessfunction"))
                trainingPhrasePart.Text = "capture applications";
            else if (part.ToLowerInvariant().Equals("@workflow"))
                trainingPhrasePart.Text = "demand management";
            else
                trainingPhrasePart.Text = "free-form text";

            Parts.Add(trainingPhrasePart);

            // A parameter is added only once per display name. Untyped tokens all map to
            // "@sys.any", but each distinct one, such as "@report" after "@object", gets its
            // own parameter so that every part's alias exists.
            if (parameters.Find(x => x.DisplayName.Equals(displayName)) != null)
                return;

            // Value is the alias with a leading dollar sign, for example "$objectcaption";
            // parameters made here are always optional and single-valued.
            var parameter = new NlpParameter()
            {
                DisplayName = displayName,
                EntityDisplayName = entityType,
                Value = "$" + displayName,
                Mandatory = false,
                IsList = false
            };
            parameters.Add(parameter);
        }

        private string GetEntityDisplayName(string part)
        {
            switch(part.ToLowerInvariant())
            {
                case "@classorstereotype":
                    return "classorstereotypecaption";
                case "@object":
                    return "objectcaption";
                case "@report":
                    return "reportcaption";
                case "@subject":
                    return "subjectcaption";
                case "@businessfunction":
                    return "businessfunctioncaption";
                case "@diagram":
                    return "diagramcaption";
                case "@diagramdef":
                    return "diagramdefcaption";
                case "@workflow":
                    return "workflowtemplatecaption";
                default:
                    return part.ToLower().Replace("@", "");
            }         
        }

        private string GetEntityType(string part)
        {
            switch (part.ToLowerInvariant())
            {
                case "@classorstereotype":
                    return "@classorstereotypecaption";
                case "@navigationaspect":
                case "@editaspect":
                    return part.ToLowerInvariant();
                case "@diagramdef":
                    return "@diagramdefcaption";
                case "@businessfunction":
                    return "@businessfunctioncaption";
                case "@workflow":
                    return "@workflowtemplatecaption";
                default:
                    return "@sys.any";
            }
        }

        /// <summary>
        /// Text parts keep the raw text, spaces included, and leave EntityType and EntityName null.
        /// </summary>
        private void AddTextPart(string part)
        {
            var trainingPhrasePart = new NlpTrainingPhrasePart()
            {
                Text = part
            };

            Parts.Add(trainingPhrasePart);
        }
    }

    /// <summary>
    /// Entity parts set all three properties; text parts set only Text.
    /// </summary>
    public class NlpTrainingPhrasePart
    {
        public string Text { get; set; } 

        public string EntityType { get; set; } 

        public string EntityName { get; set; } 
    }

    public class NlpParameter
    {
        public string DisplayName { get; set; } 

        public string Value { get; set; } 

        public string EntityDisplayName { get; set; }

        public bool Mandatory { get; set; }

        public bool IsList { get; set; } = false;
    }
}
