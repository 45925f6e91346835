using System.Collections.Generic;
using QuanoLix;

namespace AlfaCore
{
    public partial class AlfaDiagramManager
    {
        /// <summary>
        /// A new diagram that createInfo describes (its class, name, definition and base object),
        /// with the user's default options; not saved (SaveRuntimeDiagram, CreateNewDiagramReference
        /// store it).
        /// </summary>
        public AlfaDiagram CreateNewDiagram(AlfaDiagramCreateInfo createInfo, AlfaModelSource aMS)
        {
            AlfaModelSource src = aMS ?? ms;
            AlfaDiagram diagram = new AlfaDiagram(createInfo.DiagramClass, this, src);
            diagram.Name = createInfo.DiagramName;
            diagram.DiagramDefName = string.IsNullOrEmpty(createInfo.DiagramDef) ? createInfo.DiagramClass : createInfo.DiagramDef;
            diagram.BaseReference = createInfo.BaseReference;
            diagram.InitDiagramDefinition(src.AssemblyManager);
            diagram.SetDefaultValues(GetUserDiagramOptions(src));
            return diagram;
        }
    }
}
