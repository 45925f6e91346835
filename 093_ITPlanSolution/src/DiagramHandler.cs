/*
 * Base class for the diagram handlers. It holds the information-flow context and a cached master
 * object reference, and offers helpers that pick the visible nodes or links of one class and
 * collect their references. Subclass rescans call Init first to set ifdContext. CheckNodes and
 * CheckLinks then load the objects into that context and check each item, doing nothing when the
 * context is null.
 */
using System;
using QuanoLix;
using AlfaCore;

namespace ITPlanSolution
{
	public class DiagramHandler : AlfaExecutable, IAlfaDiagramHandler
	{
		protected InformationFlowDiagramContext ifdContext;
		/// <summary>
		/// Master object reference, filled on first use by GetBaseRef.
		/// </summary>
		protected AlfaReference baseRef = AlfaReference.Empty;
		
		public DiagramHandler() 
		{
		}
		
		public virtual void InitializeHandler(QuanoLix.AlfaEmptySemanticEngine anEngine)
		{
		}
		
		public virtual void SetSqlFilterForConnections(AlfaDiagram aDiagram, object conArray)
		{
		}

		protected virtual void Init(AlfaDiagram aDiagram)
		{
			// The engine's semantic context is reused when it is an InformationFlowDiagramContext.
			// Otherwise, a diagram without a context reference gets no context, and one with a
			// reference gets a new context initialised from it.
			if(aDiagram.Engine.SemanticContext != null && aDiagram.Engine.SemanticContext is InformationFlowDiagramContext)
			{
			    ifdContext = aDiagram.Engine.SemanticContext as InformationFlowDiagramContext;
			    return;
			}

			if(aDiagram.ContextReference.IsEmpty)
			{
			    ifdContext = null;
			    return;
			}

			ifdContext = new InformationFlowDiagramContext(Cntx);
			ifdContext.Init(aDiagram.ContextReference);
		}

		protected AlfaReference GetBaseRef(QuanoLix.IAlfaDiagram aDiagram)
		{
			// Once the value is non-empty, it is returned without a new lookup, whichever diagram
			// is passed later.
			if (baseRef.IsEmpty)
                baseRef = Cntx.GetRefValue(aDiagram.Reference, "MASTEROBJECT");
			return baseRef;
		}
		
		protected AlfaDiagramLinkArray GetClassLinks(AlfaDiagramLinkArray links, string aClassName)
		{
			int classId = Cntx.GetClassId(aClassName);
			AlfaDiagramLinkArray arr = new AlfaDiagramLinkArray(links.Count);
			for(int i=0;i<links.Count;i++)
			{
			    AlfaDiagramObject lnk = links[i];
			    // Hidden links and links of another class are left out; the class name is resolved
			    // to a class id once per call.
			    if(lnk.Visible && lnk.ObjRef.ClassId == classId)
			        arr.Add(lnk);
			}
			return arr;
		}

		protected AlfaDiagramLinkArray GetClassLinks(AlfaDiagram aDiagram, string aClassName)
		{
			int classId = Cntx.GetClassId(aClassName);
			AlfaDiagramLinkArray arr = new AlfaDiagramLinkArray(100);
			for (int i = 0; i < aDiagram.Objects.Count; i++)
			{
			    AlfaDiagramObject lnk = aDiagram.Objects[i];
			    if(lnk.IsLink && lnk.Visible && lnk.ObjRef.ClassId == classId)
			        arr.Add(lnk);
			}
			return arr;
		}

		protected AlfaDiagramObjectArray GetClassNodes(AlfaDiagram aDiagram, string aClassName)
		{
			int classId = Cntx.GetClassId(aClassName);
			AlfaDiagramObjectArray arr = new AlfaDiagramObjectArray(100);
			for (int i = 0; i < aDiagram.Objects.Count; i++)
			{
			    AlfaDiagramObject nd = aDiagram.Objects[i];
			    // A node qualifies only if it is an AlfaDiagramUserItem, visible and of the named
			    // class, so links and hidden items are excluded.
			    if(nd is AlfaDiagramUserItem && nd.Visible && nd.ObjRef.ClassId == classId)
			        arr.Add(nd);
			}
			return arr;
		}

		protected AlfaDiagramObjectArray GetClassNodes(AlfaDiagramObjectArray nodes, string aClassName)
		{
			int classId = Cntx.GetClassId(aClassName);
			AlfaDiagramObjectArray arr = new AlfaDiagramObjectArray(nodes.Count);
			for(int i=0;i<nodes.Count;i++)
			{
			    AlfaDiagramObject nd = nodes[i];
			    if(nd is AlfaDiagramUserItem && nd.Visible && nd.ObjRef.ClassId == classId)
			        arr.Add(nd);
			}
			return arr;
		}
		
		protected AlfaRefArray GetReferences(AlfaDiagramObjectArray nodes)
		{
			AlfaRefArray arr = new AlfaRefArray(nodes.Count);
			for(int i=0;i<nodes.Count;i++)
			{
			    AlfaDiagramObject nd = nodes[i];
			    arr.Adjoin(nd.ObjRef);
			}
			return arr;
		}

		protected AlfaRefArray GetReferences(AlfaDiagramLinkArray links)
		{
		    AlfaRefArray arr = new AlfaRefArray(links.Count);
		    for(int i=0;i<links.Count;i++)
		    {
		        AlfaDiagramLink lnk = links[i];
		        arr.Adjoin(lnk.ObjRef);
		    }
		    return arr;
		}
	    
	    protected AlfaRefArray GetClassReferences(IAlfaDiagram aDiagram, string aClassName)
	    {
		    AlfaRefArray refArray = new AlfaRefArray();
		    int classId = Cntx.GetClassId(aClassName);
			for (int i = 0; i < aDiagram.Objects.Count; i ++)
			{
				AlfaDiagramObject el = aDiagram.Objects[i];
				// Unlike the node and link helpers, any visible object of the class counts here,
				// whether it is a node or a link.
				if (el.Visible)
				{
					if (el.ObjRef.ClassId == classId)
						refArray.Adjoin(el.ObjRef);
				}
			}
	        
	        return refArray;
	    }
        
		protected virtual void CheckNodes(AlfaDiagramObjectArray nodes)
		{
		    if(ifdContext == null)
		        return;
		    
		    AlfaRefArray refArray = GetReferences(nodes);
		    ifdContext.LoadObjects(refArray);
		    
	        for(int i=0;i<nodes.Count;i++)
	        {
				 // Each entry is cast to AlfaDiagramNode, so the array must hold only nodes. The
				 // objects are loaded in one batch before the per-node checks.
				 AlfaDiagramNode node = (AlfaDiagramNode)nodes[i];
				 ifdContext.CheckNode(node);
	        }
		}
		
		protected virtual void CheckLinks(AlfaDiagramLinkArray links)
		{
		    if(ifdContext == null)
		        return;
		    
		    AlfaRefArray refArray = GetReferences(links);
		    // An empty link list returns before anything is loaded, whereas CheckNodes always
		    // calls LoadObjects.
		    if(refArray.Count == 0)
		        return;
		    
		    ifdContext.LoadObjects(refArray);

		    for(int i=0;i<links.Count;i++)
		    {
		        AlfaDiagramLink link = links[i];
		        ifdContext.CheckLinkAndDecoration(link, true);
		    }
		}
	}
}
