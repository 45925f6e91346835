using QuanoLix;

namespace Briritor.Extensions.Core.ChatBot.Common.Models
{
    public class Diagram : IEntity
    {
        public string Caption { get; set; } 

        public string DefCaption { get; set; } 

        public string DiagClassName { get; set; } 

        public AlfaReference Ref { get; set; } = new AlfaReference();

        public AlfaReference MasterObjRef { get; set; } = new AlfaReference();

        public string ViewName { get; set; } 
        public DiagramType Type { get; set; }

        public AlfaReference ViewRef { get; set; } = new AlfaReference();
        public AlfaReference ReportRef { get; set; } = new AlfaReference();

        public Diagram()
        {
        }

        public Diagram(Diagram diagram)
        {
            // Ref is copied through the AlfaReference copy constructor, like the other three references,
            // so a change through one diagram's Ref does not show in the other.
            Ref = new AlfaReference(diagram.Ref);
            Caption = diagram.Caption;
            DefCaption = diagram.DefCaption;
            DiagClassName = diagram.DiagClassName;
            // The other references are rebuilt through the AlfaReference copy constructor, so the
            // copy does not alias the source's references.
            MasterObjRef = new AlfaReference(diagram.MasterObjRef);
            ViewName = diagram.ViewName;
            Type = diagram.Type;
            ViewRef = new AlfaReference(diagram.ViewRef);
            ReportRef = new AlfaReference(diagram.ReportRef);
        }
    }
}
