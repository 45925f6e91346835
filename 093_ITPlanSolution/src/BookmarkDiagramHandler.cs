/*
 * Handles bookmark diagrams, and its only active hook is node creation. Each new node's reference
 * is passed, with the diagram's own reference, to DiagramHandlerHelper.OnCreateWebLink. Any
 * exception is recorded as a warning on the diagram. The rescan and post-rescan hooks are bound
 * but do nothing. The class derives from AlfaExecutable directly rather than from DiagramHandler.
 */
using System;
using QuanoLix;
using PrideRen;
using AlfaCore;

namespace ITPlanSolution
{
    // Bookmarks
    [AlfaClass("DiagramHandler")]
    public class BookmarkDiagramHandler : AlfaExecutable
    {
        public BookmarkDiagramHandler()
        {
        }
        //-----------------------------------------------------------------------------------------
        private void Init(AlfaReference contextRef)
        {
            if (contextRef.IsEmpty == false)
            {
            }
        }
        //-----------------------------------------------------------------------------------------
        [AlfaMethod("DiagramHandler", "OnRescan")]
        public void OnRescan(IAlfaDiagram aDiagram, IAlfaDiagramObjectManager aManager)
        {
        }
        //-----------------------------------------------------------------------------------------
        [AlfaMethod("DiagramHandler", "OnPostRescan")]
        public void OnPostRescan(IAlfaDiagram aDiagram, IAlfaDiagramObjectManager aManager)
        {
        }
        //-----------------------------------------------------------------------------------------
        [AlfaMethod("DiagramHandler", "OnCreateNode")]
        public void OnCreateURI(IAlfaDiagram aDiagram, IAlfaDiagramNode aNode)
        {
            try
            {
                // The diagram's Reference, not a base reference, is the context passed for the new
                // link.
                DiagramHandlerHelper.OnCreateWebLink(Cntx, aNode.ObjRef, aDiagram.Reference);
            }
            catch (Exception e)
            {
                aDiagram.ErrorState.Set(e, AppError.Warning);
            }
        }
        //-----------------------------------------------------------------------------------------
    }
}
