/*
 * Event passed between the diagram designer and the server. It holds type, subtype, argument and
 * result strings, an untyped State object, a command list, and two graphs, Diagram and
 * SyncDiagram. Nullable flags report database changes and whether pasting is available.
 */
using System;
using System.Collections.Generic;

namespace MibeNor.Model.Response.AlfaControlModels.Diagram
{
    public class DiagramDesignerEvent
    {
        public String Type { get; set; }
        public String SubType { get; set; }
        public String Arg { get; set; }

        public String Result { get; set; }

        public DGraph Diagram { get; set; }

        public System.Object State { get; set; }

        public List<DiagramDesignerCommand> Commands { get; set; }

        public DGraph SyncDiagram { get; set; }
        
        public bool? DBChanged { get; set; }

        public List<Int32> RelativeIds { get; set; }

        public bool? PasteAvailable { get; set; }
    }
}
