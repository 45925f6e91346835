/*
 * Groups extracted entities by key and gives the group a score; the EntitySet copy constructor
 * gives the copy new ExtractedEntity objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Briritor.Extensions.Core.ChatBot.Common.Models
{
    public class EntitySet
    {
        public double Score
        {
            get
            {
                // The divisor counts only keys containing one of six caption or aspect markers,
                // but the sum covers every entity. For example, keys classorstereotypecaption1 at
                // 0.8 and date at 0.6 give 1.4 / 1 = 1.4. With no marker key the score is 0, so
                // there is no division by zero.
                var count = Entities.Count(x =>
                    x.Key.Contains("classorstereotypecaption") 
                        || x.Key.Contains("navigationaspect")
                        || x.Key.Contains("editaspect")
                        || x.Key.Contains("diagramdefcaption")
                        || x.Key.Contains("businessfunctioncaption")
                        || x.Key.Contains("workflowtemplatecaption"));

                if (count != 0)
                {
                    return Entities.Sum(x => x.Value.Score) / count;
                }

                return 0;
            }
        }

        public Dictionary<string, ExtractedEntity> Entities { get; set; } = new Dictionary<string, ExtractedEntity>();

        public EntitySet()
        {
        }

        public EntitySet(Dictionary<string, ExtractedEntity> entities)
        {
            this.Entities = entities;
        }

        public EntitySet(EntitySet es)
        {
            this.Entities = new Dictionary<string, ExtractedEntity>();
            foreach (var element in es.Entities)
            {
                this.Entities.Add(element.Key, new ExtractedEntity(element.Value));
            }
        }
    }
}
