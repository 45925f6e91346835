/*
 * Holds one entity taken from a phrase: the source text, its resolved value, a spell-check flag
 * and a score. The copy constructor copies all four values one by one.
 */
namespace Briritor.Extensions.Core.ChatBot.Common.Models
{
    public class ExtractedEntity
    {
        public string OriginalStr { get; set; }
        public string EntityValue { get; set; }
        public bool SpellChecked { get; set; }
        public double Score { get; set; }

        public ExtractedEntity()
        {
        }

        public ExtractedEntity(ExtractedEntity ee)
        {
            this.OriginalStr = ee.OriginalStr;
            this.EntityValue = ee.EntityValue;
            this.SpellChecked = ee.SpellChecked;
            this.Score = ee.Score;
        }
    }
}
