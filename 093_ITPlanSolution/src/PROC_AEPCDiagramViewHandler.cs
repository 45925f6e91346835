/*
 * Opens a process diagram for the view's base object and creates one on first use. An object whose
 * class has parent USERPROJECT is opened directly. Any other object has its diagram located
 * through the diagram info XML. When no diagram is found, a new one is created with a grid, a
 * landscape layout and a three-column pool, and a reference to it is stored. Both paths open the
 * result in design mode.
 */
namespace ITPlanSolution
{
	using System;
	using QuanoLix;
	using AlfaCore;
	using PrideRen;

	[AlfaClass("ViewHandler")]
	public class PROC_AEPCDiagramViewHandler : APP_StaticDiagramViewHandler
	{
		public PROC_AEPCDiagramViewHandler() : base()
		{
		}

		[AlfaMethod("ViewHandler", "OnOpenDiagram")]
		public override void OnOpenDiagram(IAlfaView aView, IAlfaControl aCtrl)
		{
			try
			{
				AlfaClass altClass = Cntx.FindClassById(aView.BaseReference.ClassId);

				if (altClass != null && altClass.HasParent("USERPROJECT"))
				{
					// Such objects are opened from their own reference, without the lookup or
					// creation below.
					aCtrl.Data = DiagramUtility.GetOpenDiagramData(Cntx, aView.BaseReference, AlfaDiagramOpenInfo.OpenMode.DiagramDesign);
				}
				else
				{
					string diagramInfoXml = GetDiagramInfoXml((AlfaView)aView);
					AlfaReference diagramAlfaRef = DiagramUtility.GetDiagramReference(Cntx, aView.BaseReference, diagramInfoXml);

					// An empty reference means no diagram exists yet, so one is created and named
					// after the object's Name.
					if (diagramAlfaRef.IsEmpty)
					{
						string strDiagramName = Cntx.GetStrValue(aView.BaseReference, "Name");
						AlfaDiagramOperationInfo opInfo = DiagramUtility.GetCreateDiagramInfo(Cntx, aView.BaseReference, diagramInfoXml, strDiagramName);
						opInfo.CreateInfo.BaseReference = aView.BaseReference;
						AlfaDiagram aDiagram = null;
						try
						{
							var modelSource = Cntx.ModelSource;
							aDiagram = modelSource.DiagramManager.CreateNewDiagram(opInfo.CreateInfo, modelSource);
							aDiagram.Attributes.GridMode = true;
							aDiagram.Attributes.GridX = 5;
							aDiagram.Attributes.GridY = 5;
							aDiagram.Landscape = true;
							aDiagram.Attributes.CenterConnection = true;
							aDiagram.Attributes.StraitConnection = true;
							aDiagram.SetFormat(AlfaDiagramFormat.DefaultFormatName);
							var rect = new AlfaDRect(0, 0, aDiagram.Width, aDiagram.Height);
							// The pool spans the whole page from the origin, with its title on the
							// left and three columns, each 70 wide.
							AlfaDiagramPool aPool = (AlfaDiagramPool)aDiagram.CreateObject("Pool", rect);
							aPool.TitlePosition = "Left";
							aPool.LaneTextHeight = 50;
							aPool.PoolTextHeight = 0;

							AlfaDiagramTableColumn col = null;
							col = new AlfaDiagramTableColumn();
							col.Width = 70;
							aPool.Columns.Add(col);
							col = new AlfaDiagramTableColumn();
							col.Width = 70;
							aPool.Columns.Add(col);
							col = new AlfaDiagramTableColumn();
							col.Width = 70;
							aPool.Columns.Add(col);

							diagramAlfaRef = modelSource.DiagramManager.CreateNewDiagramReference(opInfo.CreateInfo, aDiagram, modelSource);
						}
						finally
						{
							// The diagram object is disposed whether creation succeeded or threw;
							// only the reference is used afterwards.
							if (aDiagram != null)
							{
								aDiagram.Dispose();
							}
						}
					}

					// If creating the reference still yields an empty one, nothing is opened and
					// the control data is not assigned.
					if (!diagramAlfaRef.IsEmpty)
					{
						aCtrl.Data = DiagramUtility.GetOpenDiagramData(Cntx, diagramAlfaRef, AlfaDiagramOpenInfo.OpenMode.DiagramDesign);
					}
				}
			}
			catch (Exception ex)
			{
				aView.ErrorState.Set(ex, AppError.Error);
			}
		}
	}
}
