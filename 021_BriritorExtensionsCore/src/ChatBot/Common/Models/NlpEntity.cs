/*
 * Describes NLP entity types, each holding a list of entries, and each entry a value with its
 * synonyms.
 */
using System.Collections.Generic;

namespace Briritor.Extensions.Core.ChatBot.Common.Models
{
    public class NlpEntityType
    {
        public string Id { get; set; } 

        public string Name { get; set; } 

        public List<NlpEntity> Entities { get; set; } = new List<NlpEntity>();

        public NlpEntityType()
        {
        }


        public NlpEntityType(string name)
        {
            Name = name;
        }
    }

    public class NlpEntity
    {
        public string Value { get; set; } 

        /// <summary>
        /// Unlike Entities, Synonyms has no initializer and stays null until assigned.
        /// </summary>
        public List<string> Synonyms { get; set; }

        public NlpEntity()
        {

        }

    }
}
