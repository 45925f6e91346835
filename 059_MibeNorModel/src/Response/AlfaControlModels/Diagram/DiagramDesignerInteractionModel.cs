/*
 * Response part for one designer interaction. It holds the sender and command strings, the
 * DiagramDesignerEvent involved, and the caption, last-update, overview and status texts to show.
 */
using System;

namespace MibeNor.Model.Response.AlfaControlModels.Diagram
{
    public class DiagramDesignerInteractionModel : ResponseModelPart
    {
        public String Sender { get; set; }
        public String Command { get; set; }
        
        public DiagramDesignerEvent Event { get; set; }

        public String DiagramCaption { get; set; }

        public String LastUpdateText { get; set; }
        
        public String OverviewCaption { get; set; }
        
        public String StatusMessage { get; set; }
    }
}
