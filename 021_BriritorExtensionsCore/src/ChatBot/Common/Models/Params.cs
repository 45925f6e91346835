/*
 * Holds the parameter objects a conversation flow may resolve, one property per kind, each null
 * until set. The copy constructor gives the copy new parameter objects made by each type's own
 * copy constructor.
 */
using Briritor.Extensions.Core.ChatBot.Parameters;

namespace Briritor.Extensions.Core.ChatBot.Common.Models
{
    public class Params
    {
        public ClassOrStereotypeParameter ClassParam { get; set; }

        public ObjectParameter ObjParam { get; set; }
        public ContextClassOrStereotypeParameter ContextClassParam { get; set; }
        public AspectParameter AspectParam { get; set; }
        public ReportParameter ReportParam { get; set; }
        public BusinessFunctionParameter BusinessFunctionParam { get; set; }
        public DiagramParameter DiagramParam { get; set; }
        public WorkflowParameter WorkflowParam { get; set; }
        public SemanticSearchParameter SemanticSearchParam { get; set; }

        public Params()
        {
        }

        /// <summary>
        /// Null properties in the source stay null in the copy; a null argument throws on the first
        /// access.
        /// </summary>
        public Params(Params parameters)
        {
            if (parameters.ClassParam != null)
            {
                // The runtime type name, without namespace, picks which subclass to build so the
                // copy keeps the source's subtype; a ClassParam of any type not named here leaves
                // the copy's ClassParam null, so a new subclass needs its own case.
                var type = parameters.ClassParam.GetType().Name;
                switch (type)
                {
                    case "CreateClassParameter":
                        ClassParam = new CreateClassParameter(parameters.ClassParam);
                        break;
                    case "EditClassParameter":
                        ClassParam = new EditClassParameter(parameters.ClassParam);
                        break;
                    case "NavClassParameter":
                        ClassParam = new NavClassParameter(parameters.ClassParam);
                        break;
                    case "BaseClassParameter":
                        ClassParam = new BaseClassParameter(parameters.ClassParam);
                        break;
                }
            }

            if (parameters.ObjParam != null)
            {
                // These parameters are rebuilt through their declared type, so the copy is always
                // exactly that type even if the source held a subclass.
                ObjParam = new ObjectParameter(parameters.ObjParam);
            }

            if (parameters.ContextClassParam != null)
            {
                ContextClassParam = new ContextClassOrStereotypeParameter(parameters.ContextClassParam);
            }

            if (parameters.AspectParam != null)
            {
                // Same rule for aspects: only the two named types are copied, and any other type
                // name leaves AspectParam null.
                var type = parameters.AspectParam.GetType().Name;
                switch (type)
                {
                    case "NavAspectParameter":
                        AspectParam = new NavAspectParameter(parameters.AspectParam);
                        break;
                    case "EditAspectParameter":
                        AspectParam = new EditAspectParameter(parameters.AspectParam);
                        break;
                }
            }

            if (parameters.ReportParam != null)
            {
                ReportParam = new ReportParameter(parameters.ReportParam);
            }

            if (parameters.BusinessFunctionParam != null)
            {
                BusinessFunctionParam = new BusinessFunctionParameter(parameters.BusinessFunctionParam);
            }

            if (parameters.DiagramParam != null)
            {
                DiagramParam = new DiagramParameter(parameters.DiagramParam);
            }

            if (parameters.WorkflowParam != null)
            {
                WorkflowParam = new WorkflowParameter(parameters.WorkflowParam);
            }

            if (parameters.SemanticSearchParam != null)
            {
                SemanticSearchParam = new SemanticSearchParameter(parameters.SemanticSearchParam);
            }
        }
    }
}
