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

        /// <summary>
        /// The custom items by their design group ("" for those of none): in design mode all of
        /// them, else those that are not hidden.
        /// </summary>
        public Dictionary<string, AlfaDiagramArray> GetCustomItemsGroupDictionary(bool bDesignMode)
        {
            Dictionary<string, AlfaDiagramArray> result = new Dictionary<string, AlfaDiagramArray>();
            AlfaDiagramArray items = CustomItems;
            for (int i = 0; i < items.Count; i++)
            {
                AlfaDiagram item = items[i];
                if (item == null || (!bDesignMode && item.Visibility == Visibility.Hidden))
                    continue;
                string key = item.DesignGroup ?? "";
                AlfaDiagramArray group;
                if (!result.TryGetValue(key, out group))
                {
                    group = new AlfaDiagramArray();
                    result[key] = group;
                }
                group.Add(item);
            }
            return result;
        }
    }
}
