/*
 * Handles device diagram events. OnRescan calls Init with the diagram, OnPostRescan runs
 * CheckNodes and CheckLinks, and OnCreateLink passes each new link to
 * DiagramHandlerHelper.OnCreateInformationFlow. Every handler catches exceptions and records them
 * on the diagram's ErrorState instead of throwing.
 */
using System;
using AlfaCore;
using QuanoLix;

namespace ITPlanSolution
{
	/// <summary>
	/// Summary description for DeviceDiagramHandler.
	/// </summary>
	[AlfaClass("DiagramHandler")]
	public class DeviceDiagramHandler : DiagramHandler
	{
      public DeviceDiagramHandler()
		{
		}

      [AlfaMethod("DiagramHandler", "OnRescan")]
      public void OnRescan(AlfaDiagram aDiagram, IAlfaDiagramObjectManager aManager)
      {
         try
         {
             // Init is the only work done on rescan. No other method in this class calls it.
             this.Init(aDiagram);
         }
         catch (Exception e)
         {
            // A failed Init is stored on the diagram, so the exception does not reach the caller.
            aDiagram.ErrorState.Set(e, AppError.Exception);
         }
      }
      [AlfaMethod("DiagramHandler", "OnPostRescan")]
      public void OnPostRescan(IAlfaDiagram aDiagram, IAlfaDiagramObjectManager aManager)
      {
         try
         {
             AlfaDiagramObjectArray nodes = aManager.GetSemanticNodes();
             AlfaDiagramLinkArray links = aManager.GetConnections();

            // Only node and link checks run here. They run only when an ifdContext is present.
            if(ifdContext != null)
            {
            CheckNodes(nodes);
            CheckLinks(links);
          }
         }
         catch (Exception e)
         {
            aDiagram.ErrorState.Set(e, AppError.Exception);
         }

      }
      [AlfaMethod("DiagramHandler", "OnCreateLink")]
      public void OnCreateInformationFlow(IAlfaDiagram aDiagram, IAlfaDiagramLink aLink)
      {
         try
         {
            // Unlike the business process service handler, only the context and the link are
            // passed, with no base or diagram reference.
            DiagramHandlerHelper.OnCreateInformationFlow(Cntx, aLink);
         }
         catch (Exception e)
         {
            aDiagram.ErrorState.Set(e, AppError.Exception);
         }
      }
   }
}
