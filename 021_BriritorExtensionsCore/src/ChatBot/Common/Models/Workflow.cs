/*
 * Holds a workflow's name and caption, two ClassOrStereotype values and a ForNewObject flag, with
 * a copy constructor.
 */
using QuanoLix;

namespace Briritor.Extensions.Core.ChatBot.Common.Models
{
    public class Workflow : IEntity
    {
        public string Name { get; set; }

        public string Caption { get; set; }

        public ClassOrStereotype SourceBaseClass { get; set; }

        public ClassOrStereotype StartBaseClass { get; set; }

        public bool ForNewObject { get; set; }

        public Workflow()
        {
        }

        public Workflow(string name)
        {
            Name = name;
        }

        /// <summary>
        /// The ClassOrStereotype values are assigned as they are, not passed through a copy
        /// constructor.
        /// </summary>
        public Workflow(Workflow wf)
        {
            Name = wf.Name;
            Caption = wf.Caption;
            SourceBaseClass = wf.SourceBaseClass;
            StartBaseClass = wf.StartBaseClass;
            ForNewObject = wf.ForNewObject;
        }
    }
}
