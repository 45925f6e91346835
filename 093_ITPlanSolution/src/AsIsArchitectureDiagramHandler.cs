/*
 * Keeps an architecture diagram's semantic nodes in step with the architecture elements the
 * project manager returns for the diagram's base reference. On rescan it initialises the handler
 * and fetches those elements. It then narrows them to classes the diagram definition declares as
 * nodes. Finally it removes user items missing from that list and adds nodes for elements not yet
 * shown. Exceptions during rescan are recorded as warnings on the diagram's error state instead of
 * propagating.
 */
using System;
using QuanoLix;
using AlfaCore;

namespace ITPlanSolution
{
    [AlfaClass("DiagramHandler")]
    public class AsIsArchitectureDiagramHandler : ApplicationDiagramHandler
    {
        public AsIsArchitectureDiagramHandler()
        {
        }

        [AlfaMethod("DiagramHandler", "OnRescan")]
        public override void OnRescan(AlfaDiagram aDiagram,
            IAlfaDiagramObjectManager aManager)
        {
            try
            {
                Init(aDiagram);
                RescanSemanticNodes(aDiagram);
            }
            catch (Exception e)
            {
                aDiagram.ErrorState.Set(e, AppError.Warning);
            }
        }

        protected void RescanSemanticNodes(AlfaDiagram aDiagram)
        {
            AlfaReference aReference = GetBaseRef(aDiagram);
            // An empty base reference gives nothing to compare against, so the diagram is left
            // unchanged.
            if (aReference.IsEmpty == true)
                return;

            AlfaRefArray aDiagramContent =
                ProjectManager.GetArchitectureElements(Cntx, aReference);

            aDiagramContent = GetValidArchitectureElements(aDiagram, aDiagramContent);

            AlfaDiagramUserItemArray aContent = aDiagram.GetSemanticUserItems();
            AlfaDiagramObjectArray aForRemoval = new AlfaDiagramObjectArray(aContent.Count);
            AlfaRefArray aForAdding = new AlfaRefArray(aDiagramContent.Count);

            for (int i = 0; i < aContent.Count; i++)
            {
                AlfaDiagramObject aObj = aContent[i];
                // Decorations, group items and the change legend are kept even though their
                // references never appear in the element list.
                if (aObj.IsDecoration == false && aObj.IsGroupItem == false &&
                    IsChangeLegendItem(aObj) == false &&
                    aDiagramContent.IndexOf(aObj.ObjRef) == -1)
                    aForRemoval.Add(aObj);
            }
            for (int i = 0; i < aDiagramContent.Count; i++)
            {
                AlfaReference aObjRef = aDiagramContent[i];
                if (aContent.FindByObjRef(aObjRef) == null)
                    aForAdding.Add(aObjRef);
            }
            if (aDiagram.UndoManager.IsActive)
                aDiagram.RemoveItemsCascade(aForRemoval);
            else
                aDiagram.DeleteItems(aForRemoval);
            // Every newly added node is placed at point (0, 0).
            AlfaDPoint aP = new AlfaDPoint(0, 0);
            aDiagram.AddNodes(aForAdding, aP, false);
        }

        protected AlfaRefArray GetValidArchitectureElements(
            AlfaDiagram aDiagram, AlfaRefArray elementRefs)
        {
            AlfaRefArray refs = new AlfaRefArray(elementRefs.Count);

            // Without a diagram definition there are no node classes to filter by, so the list is
            // returned unfiltered.
            if (aDiagram.DiagramDef == null)
                return elementRefs;

            for (int i = 0; i < aDiagram.DiagramDef.Nodes.Count; i++)
            {
                AlfaNodeDescription node = aDiagram.DiagramDef.Nodes[i];
                int nClassId = Cntx.GetClassId(node.ClassName);
                // Node class names the context can't resolve to a positive id are skipped. For
                // example, if the definition lists two classes and only one resolves, only
                // elements of that class survive.
                if (nClassId > 0)
                {
                    AlfaRefArray nodeRefs = elementRefs.GetArrayIfClass(nClassId, true);
                    refs.Add(nodeRefs);
                }
            }
            return refs;
        }

        protected bool IsChangeLegendItem(AlfaDiagramObject anObj)
        {
            if (anObj is AlfaDiagramUserItem)
                return ((AlfaDiagramUserItem)anObj).ItemSource ==
                    "SystemItems:ChangeLegend";
            return false;
        }

    }
}
