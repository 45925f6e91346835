using System.Collections.Generic;
using QuanoLix;

namespace AlfaCore
{
    public partial class AlfaDiagramManager
    {
        /// <summary>
        /// The group of the custom item templates ("CustomItems"); created as a toolbox group when
        /// the model has none yet, so that new custom items have a group to go into.
        /// </summary>
        public AlfaDiagramGroup GetCustomItemsGroup()
        {
            AlfaDiagramGroup group = groups.FindByName(AlfaDiagramGroup.CustomItems);
            if (group == null)
            {
                group = new AlfaDiagramGroup(AlfaDiagramGroup.CustomItems, this);
                group.Toolbox = true;
                group.Modified = true;
                groups.Add(group);
                groups.Sort();
            }
            return group;
        }

        /// <summary>
        /// The diagram definitions by their design group ("" for those of none): in design mode all
        /// of them, else the custom (public) ones only.
        /// </summary>
        public Dictionary<string, AlfaDiagramDescriptionArray> GetDescriptionGroupDictionary(bool bDesignMode)
        {
            Dictionary<string, AlfaDiagramDescriptionArray> result = new Dictionary<string, AlfaDiagramDescriptionArray>();
            for (int i = 0; i < diagramDefs.Count; i++)
            {
                AlfaDiagramDescription def = diagramDefs[i];
                if (def == null || (!bDesignMode && def.Accessibility != AlfaAccessibility.Public))
                    continue;
                string key = def.Group ?? "";
                AlfaDiagramDescriptionArray group;
                if (!result.TryGetValue(key, out group))
                {
                    group = new AlfaDiagramDescriptionArray();
                    result[key] = group;
                }
                group.Add(def);
            }
            return result;
        }

        /// <summary>Removes a group with its diagrams; their rows are deleted with the next save.</summary>
        public void RemoveGroup(AlfaDiagramGroup aGroup)
        {
            if (aGroup == null)
                return;
            for (int i = aGroup.Diagrams.Count - 1; i >= 0; i--)
                RemoveDiagram(aGroup.Diagrams[i]);
            groups.Remove(aGroup);
            RemoveRow(aGroup.Reference);
        }

        /// <summary>
        /// Returns the first free group name of the form prefix_N, starting at N = 1 (see
        /// AlfaDiagramGroup.GetDiagramUniqueName).
        /// </summary>
        public string GetGroupUniqueName(string namePrefix)
        {
            int nIndex = 1;
            while (true)
            {
                string name = namePrefix + "_" + nIndex.ToString();
                if (groups.FindByName(name) == null)
                    return name;
                nIndex++;
            }
        }

        /// <summary>The first free definition name of the form prefix_N (see AlfaDiagramDescriptionArray).</summary>
        public string GetDiagramDefUniqueName(string namePrefix)
        {
            return diagramDefs.GetDiagramDefUniqueName(namePrefix);
        }

        /// <summary>
        /// Prepares what the diagram designer takes from the manager before it loads the toolbox
        /// pictures: the object provider (the standard one where the host set none).
        /// </summary>
        public void InitDesignResources()
        {
            if (ObjectProvider == null)
                ObjectProvider = new PrideRen.AlfaDiagramObjectProvider();
        }
    }
}
