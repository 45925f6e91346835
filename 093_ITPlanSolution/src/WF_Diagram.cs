using System;
using System.Drawing;
using AlfaCore;
using QuanoLix;
using ZendeLin;
using PrideRen;
using MibeNor;
using ObdaLix;


namespace ITPlanSolution
{
	/// <summary>
	/// Summary description for WF_Diagram.
	/// </summary>
	[AlfaClass("PresentationObjectHandler")]
	public class WF_Diagram : AlfaExecutable
	{
		AlfaReference wfRef = AlfaReference.Empty;

		public WF_Diagram() :
			base()
		{
		}

		[AlfaMethod("PresentationObjectHandler", "OnGetData")]
		public void OnGetData(AlfaPresentationDiagram anObject)
		{
			try
			{
				// Cleared first so a failure below leaves no stale diagram shown.
				anObject.Diagram = null;

				// object can be Workflow or WorkflowStep instance
				if (Cntx.IsA(anObject.BaseReference, "WorkflowStep"))
				{
					wfRef = Cntx.GetRefValue(anObject.BaseReference, "Workflow");
				}
				else
				{
					wfRef = anObject.BaseReference;
				}

				AlfaWorkflowTemplate templ = null;
				// The reference is either a running workflow, whose template is read through the
				// instance, or a template read directly.
				if (Cntx.IsA(wfRef, "Workflow"))
				{
					templ = AlfaWorkflow.ReadWorkflow(Cntx, wfRef).Template;
				}
				else // it process template or allowed workflow instance
				{
					templ = AlfaWorkflowManager.ReadFromDatabase(Cntx.ModelSource, wfRef);
				}

				// Only a template without saved diagram XML is laid out automatically; a saved
				// layout is kept as drawn.
				bool diagramFromXml = (templ.DiagramXml != "");
				AlfaDiagram diag = CreateDiagram(anObject, templ.DiagramXml, templ);
				// Marking dirty forces Rescan to rebuild the semantics from the engine.
				diag.Dirty = true;
				diag.Rescan();

				anObject.Diagram = diag;
				if (!diagramFromXml)
				{
					LayoutDiagram(diag, anObject);
				}
			}
			catch (System.Exception ex)
			{
				anObject.ErrorState.Set(ex, AppError.Error);
			}
		}

		private void LayoutDiagram(AlfaDiagram aDiagram, AlfaPresentationObject objectForInfo)
		{
			DiagramLayouter lyter = new DiagramLayouter(Cntx);

			ObdaLixDescr descr = new ObdaLixDescr();
			descr.LayouterType = CoreLayouterType.HierarchicLayouter;
			Size size = aDiagram.GetLogInitSize();
			RectangleD rect = new RectangleD(0, 0, (double)size.Width, (double)size.Height);
			lyter.MakeLayout(aDiagram, descr, rect, objectForInfo);

			// usli smo iz laytera, moramo popraviti textove ako postoje
			aDiagram.MoveAllTextBoxes();

			this.TruncateDiagramSize(aDiagram);
		}

		/// <summary>
		/// cuts the diag size to its occupied rectangle
		/// there is a need to truncate the width / height to integer values,
		/// because the width in diag is remapped and there is a problem with 0.5 pixel width remmaping
		/// to concrete pixel
		/// </summary>
		/// <param name="aDiagram"></param>
		protected void TruncateDiagramSize(AlfaDiagram aDiagram)
		{
			AlfaDRect area = new AlfaDRect();

			// this loop is needed since occupied rectangle method is not const
			for (int i = 0; i < aDiagram.Objects.Count; i++)
			{
				AlfaDRect next = aDiagram.Objects[i].OccupiedRectangle();
				// The first rectangle seeds the union so the default empty rectangle does not pull
				// the area toward the origin.
				if (i == 0)
					area = next;
				else
					area |= next;
			}

			// The 5-unit margin keeps edges inside; example: a right edge of 412.7 gives width
			// 417.
			int width = (int)area.Right + 5;
			int height = (int)area.Bottom + 5;

			// setting diagram in custom format with the size 
			aDiagram.CustomFormatSize = new Size(height, width);
			aDiagram.Landscape = true;
			aDiagram.SetFormat(AlfaDiagramFormat.CustomFormatName);
		}

		private AlfaDiagram CreateDiagram(AlfaPresentationDiagram anObject, string aDiagramXml, AlfaWorkflowTemplate aTempl)
		{
			AlfaModelSource ms = Cntx.ModelSource;
			AlfaDiagram diagram = new AlfaDiagram(ms.DiagramManager, ms);

			diagram.ModelSource = ms;
			diagram.SetStateFlags(AlfaDiagramState.DesignMode, true);
			diagram.DesignMode = true;
			diagram.AlwaysNotifyModified = true;
			diagram.BaseReference = wfRef;

			// Starts in portrait so the later landscape custom format applies consistently.
			if (diagram.Landscape)
				diagram.TogglePortraitLandscape();

			if (aDiagramXml != "")
				diagram.ReadXml(aDiagramXml);

			diagram.SystemTag = aTempl;
			diagram.Name = aTempl.Name;
			AlfaWorkflowDiagramEngine engine = new AlfaWorkflowDiagramEngine(diagram);
			diagram.Engine = engine;
			diagram.LayoutMode = false; // it should be set in order to move images to its buttons

			return diagram;
		}

		// analog to AlfaPresentationDiagram.Rescan
		private void RescanDiagram(AlfaDiagram aDiagram, bool bShowError)
		{
			// rescan the diagram and mark semantic invalidation
			aDiagram.Dirty = true;
			aDiagram.Rescan();
		}
	}
}
