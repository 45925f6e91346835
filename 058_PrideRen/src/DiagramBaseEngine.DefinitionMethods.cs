using System;
using AlfaCore;
using QuanoLix;

namespace PrideRen
{
    public partial class DiagramBaseEngine
    {
        /// <summary>
        /// The bound handler method of the diagram definition with the method type ("OnGenerateNet",
        /// ...), or null when the definition has no code or no such method.
        /// </summary>
        private AlfaMethod FindDefinitionMethod(string aMethodType)
        {
            if (diagramDef == null || codeExecutor == null || string.IsNullOrEmpty(aMethodType))
                return null;
            AlfaMethod aMethod = diagramDef.Methods.FindByType(aMethodType);
            return aMethod != null && aMethod.MethodInfo != null ? aMethod : null;
        }

        /// <summary>
        /// True when the diagram definition has a bound handler method of the method type.
        /// </summary>
        public bool HasMethod(string aMethodType)
        {
            return FindDefinitionMethod(aMethodType) != null;
        }

        /// <summary>
        /// Runs the handler method of the diagram definition with the parameters in the diagram's
        /// context and returns its result; null when there is no such method.
        /// </summary>
        public object ExecuteMethod(string aMethodType, object[] paramss, Type aRetType)
        {
            AlfaMethod aMethod = FindDefinitionMethod(aMethodType);
            if (aMethod == null)
                return null;
            return codeExecutor.Execute(diagram.Context, aMethod.MethodInfo, paramss, aRetType);
        }

        /// <summary>
        /// Runs the rescan handler of the object's kind ("OnRescanNode", "OnRescanLink" ...) from the
        /// node or connection definition, with the diagram and the object. Returns whether a handler
        /// ran.
        /// </summary>
        protected bool OnRescanMethod(IAlfaMethodContainer mContainer, AlfaDiagramObject obj)
        {
            if (mContainer == null || obj == null || codeExecutor == null)
                return false;
            string methodType = obj.GetRescanMethodType();
            if (string.IsNullOrEmpty(methodType))
                return false;
            AlfaMethodArray methods = mContainer.GetExecutableMethods();
            AlfaMethod aMethod = methods != null ? methods.FindByType(methodType) : null;
            if (aMethod == null || aMethod.MethodInfo == null)
                return false;
            codeExecutor.Execute(diagram.Context, aMethod.MethodInfo, new object[] { diagram, obj }, null);
            return true;
        }

        /// <summary>
        /// Applies the decorations of every link that has its connection definition.
        /// </summary>
        public override void UpdateConnectionDecorations()
        {
            for (int i = 0; i < diagram.Objects.Count; i++)
            {
                AlfaDiagramLink link = diagram.Objects[i] as AlfaDiagramLink;
                if (link != null && link.ConDef != null)
                {
                    UpdateConnectionDecorations(link.ConDef, link);
                }
            }
        }

        /// <summary>
        /// The node that a new node placed at aRect joins as a group item: among the nodes whose box
        /// holds the centre of aRect and that can own a group (an aggregate, or a semantic node whose
        /// definition has groups), the innermost (smallest box). Null when there is none.
        /// </summary>
        public AlfaDiagramObject FindGroupOwnerForNode(AlfaDRect aRect)
        {
            AlfaDPoint center = aRect.Center;
            AlfaDiagramNode result = null;
            for (int i = 0; i < diagram.Objects.Count; i++)
            {
                AlfaDiagramNode node = diagram.Objects[i] as AlfaDiagramNode;
                if (node == null || !node.Box.Contains(center) || !CanOwnGroup(node))
                    continue;
                if (result == null || node.Box.Width * node.Box.Height < result.Box.Width * result.Box.Height)
                {
                    result = node;
                }
            }
            return result;
        }

        private bool CanOwnGroup(AlfaDiagramNode aNode)
        {
            if (aNode.IsAggregate)
                return true;
            if (!aNode.IsSemanticNode || aNode.ObjRef.IsEmpty)
                return false;
            AlfaClass aClass = ms.FindClassById(aNode.ObjRef.ClassId);
            return aClass != null && GetNodeGroup(aClass, null) != null;
        }

        /// <summary>
        /// Adds the semantic nodes of the diagram (objects that stand for an instance and are no
        /// link) to aNodes, in diagram order.
        /// </summary>
        public void GetDiagramSemanticNodes(AlfaDiagramObjectArray aNodes)
        {
            for (int i = 0; i < diagram.Objects.Count; i++)
            {
                if (diagram.Objects[i].IsSemanticNode)
                    aNodes.Add(diagram.Objects[i]);
            }
        }

        /// <summary>
        /// Adds the semantic links of the diagram to aLinks, in diagram order.
        /// </summary>
        public void GetDiagramSemanticLinks(AlfaDiagramObjectArray aLinks)
        {
            for (int i = 0; i < diagram.Objects.Count; i++)
            {
                if (diagram.Objects[i].IsSemanticLink)
                    aLinks.Add(diagram.Objects[i]);
            }
        }
    }
}
