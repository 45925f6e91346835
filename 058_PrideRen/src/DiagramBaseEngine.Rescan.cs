using System;
using AlfaCore;
using QuanoLix;

namespace PrideRen
{
    public partial class DiagramBaseEngine
    {
        /// <summary>
        /// Whether the engine fills a diagram with its default objects without a selected query
        /// (a diagram handler switches it on in InitializeHandler). Off by default: the user has
        /// to choose at least one query to generate default objects.
        /// </summary>
        public bool GenerateDefObjectsEnabled { get; set; }

        /// <summary>
        /// Whether a rescan creates the connections it finds between the semantic nodes (on by
        /// default); when off, a rescan keeps the designed links only.
        /// </summary>
        public bool CreateConnectionsOnRescan { get; set; } = true;

        /// <summary>
        /// Runs the "OnRescan" handler of the diagram definition with the diagram and its object
        /// manager, when the definition has one.
        /// </summary>
        public void ExecuteRescanMethod()
        {
            ExecuteMethod("OnRescan", new object[] { diagram, diagram as IAlfaDiagramObjectManager }, null);
        }

        /// <summary>
        /// Runs the "OnPostRescan" handler of the diagram definition with the diagram and its
        /// object manager, when the definition has one.
        /// </summary>
        public void ExecutePostRescanMethod()
        {
            ExecuteMethod("OnPostRescan", new object[] { diagram, diagram as IAlfaDiagramObjectManager }, null);
        }

        /// <summary>
        /// Applies the diagram's view settings after a rescan: a node or link whose definition
        /// (or node group) is switched off in the view is hidden, any other is shown again.
        /// Objects hidden by the user keep that state.
        /// </summary>
        public void RescanView()
        {
            for (int i = 0; i < diagram.Objects.Count; i++)
            {
                AlfaDiagramObject obj = diagram.Objects[i];
                AlfaDiagramNode node = obj as AlfaDiagramNode;
                AlfaDiagramLink link = obj as AlfaDiagramLink;
                if (node != null)
                    obj.HiddenInternal = !diagram.ViewSettings.IsVisible(node);
                else if (link != null)
                    obj.HiddenInternal = !diagram.ViewSettings.IsVisible(link);
            }
        }

        /// <summary>
        /// Sets the decorations that the node definitions declare on every semantic node: each
        /// decoration shows the image of its property of the node's instance at its position.
        /// </summary>
        public override void UpdateNodeDecorations()
        {
            for (int i = 0; i < diagram.Objects.Count; i++)
            {
                AlfaDiagramNode node = diagram.Objects[i] as AlfaDiagramNode;
                if (node == null || node.NodeDef == null || node.ObjRef.IsEmpty)
                    continue;
                DecorationDescriptionArray decorDefs = node.NodeDef.Decorations;
                if (decorDefs == null)
                    continue;
                for (int j = 0; j < decorDefs.Count; j++)
                {
                    DecorationDescription decorDef = decorDefs[j];
                    if (string.IsNullOrEmpty(decorDef.Property))
                        continue;
                    string text = ms.GetInstanceImage(node.ObjRef, decorDef.Property, " ");
                    node.SetDecoration(new DiagramObjectDecoration(decorDef, text ?? ""));
                }
            }
        }

        /// <summary>
        /// Narrows aLinks to the relations: the links that stand for a semantic connection. The
        /// other links (drawn lines, attached objects) are removed.
        /// </summary>
        public void GetDiagramRelations(AlfaDiagramObjectArray aLinks)
        {
            for (int i = aLinks.Count - 1; i >= 0; i--)
            {
                if (!aLinks[i].IsSemanticLink)
                    aLinks.RemoveAt(i);
            }
        }

        /// <summary>
        /// The diagram handler of the definition's code: an instance of the class of its handler
        /// methods when that class implements IAlfaDiagramHandler; null when there is none.
        /// </summary>
        public IAlfaDiagramHandler GetDiagramHandler()
        {
            if (diagramDef == null || diagramDef.Methods == null)
                return null;
            for (int i = 0; i < diagramDef.Methods.Count; i++)
            {
                AlfaMethod aMethod = diagramDef.Methods[i];
                Type handlerType = aMethod.MethodInfo != null ? aMethod.MethodInfo.DeclaringType : null;
                if (handlerType != null && !handlerType.IsAbstract && typeof(IAlfaDiagramHandler).IsAssignableFrom(handlerType))
                {
                    return (IAlfaDiagramHandler)Activator.CreateInstance(handlerType);
                }
            }
            return null;
        }

        /// <summary>
        /// The node that an object placed at objRect joins as a group item: among the other nodes
        /// whose box holds objRect and that can own a group, the innermost (smallest box). Links
        /// and attached objects get no owner. Null when there is none.
        /// </summary>
        public virtual AlfaDiagramObject FindGroupOwner(AlfaDiagramObject obj, AlfaDRect objRect)
        {
            if (obj != null && (obj.IsLink || obj.IsAttached))
                return null;
            AlfaDiagramNode result = null;
            for (int i = 0; i < diagram.Objects.Count; i++)
            {
                AlfaDiagramNode node = diagram.Objects[i] as AlfaDiagramNode;
                if (node == null || node == obj || !node.Box.Contains(objRect) || !CanOwnGroup(node))
                    continue;
                if (result == null || node.Box.Width * node.Box.Height < result.Box.Width * result.Box.Height)
                    result = node;
            }
            return result;
        }
    }
}
