/*
 * Collects the captions, keywords and facet value taken from intent responses, one optional string
 * per kind of target, with a copy constructor that duplicates them.
 */
using System.Collections.Generic;

namespace Briritor.Extensions.Core.ChatBot.Common.Models
{
    public class DetectedEntities
    {
        public string ClassOrStereotypeCaption { get; set; }

        public string ObjectCaption { get; set; }

        public string ReportCaption { get; set; }

        public string BusinessFunctionCaption { get; set; }

        public string DiagramCaption { get; set; }

        public string DiagramDefCaption { get; set; }

        public string AspectCaption { get; set; }

        /// <summary>
        /// Keywords starts as an empty list, so a new instance never has it null, though assignment
        /// can replace it.
        /// </summary>
        public List<string> Keywords { get; set; } = new List<string>();

        public string WorkflowCaption { get; set; }

        public string FacetValue { get; set; }
        public DetectedEntities()
        {
        }

        public DetectedEntities(DetectedEntities entities)
        {
            ClassOrStereotypeCaption = entities.ClassOrStereotypeCaption;
            ObjectCaption = entities.ObjectCaption;
            ReportCaption = entities.ReportCaption;
            BusinessFunctionCaption = entities.BusinessFunctionCaption;
            DiagramCaption = entities.DiagramCaption;
            DiagramDefCaption = entities.DiagramDefCaption;
            AspectCaption = entities.AspectCaption;
            // A new list is built so the copy's keywords can change without touching the source's;
            // a null Keywords in the source makes this constructor throw.
            Keywords = new List<string>(entities.Keywords);
            WorkflowCaption = entities.WorkflowCaption;
            FacetValue = entities.FacetValue;
        }
    }
}
