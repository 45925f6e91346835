/*
 * Gathers the entity values of one detected intent in a single container, filled by
 * DetectIntentResponse.AddParameters or its JSON reader. Keywords starts as an empty list so
 * readers can append to it. SelectedIndex starts at -1, outside any list index, and
 * SelectedReportNumber starts as null.
 */
using System.Collections.Generic;
using Briritor.Extensions.Core.ChatBot.NLP.Dialogflow.DetectIntent;

namespace Briritor.Extensions.Core.ChatBot.Common.Models
{
  //Entities in one container
  public class Parameters
  {
    public string ClassOrStereotypeCaption { get; set; }
    public string ObjectCaption { get; set; }
    public string ReportCaption { get; set; }
    public string SubjectCaption { get; set; }
    public string BusinessFunctionCaption { get; set; }
    public string NavigationAspect { get; set; }
    public string EditAspect { get; set; }
    public List<string> Keywords { get; set; } = new List<string>();
    public string DiagramCaption { get; set; }
    public string DiagramDefCaption { get; set; }
    public string WorkflowTemplateCaption { get; set; }
    public string FacetValue { get; set; }
    public int? SelectedReportNumber { get; set; } = null;
    public int SelectedIndex { get; set; } = -1;

  }
}
