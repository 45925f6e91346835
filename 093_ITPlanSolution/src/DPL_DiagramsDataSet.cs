using System;
using System.Drawing;
using QuanoLix;
using AlfaCore;
using PrideRen;
using static System.Math;

namespace ITPlanSolution
{
	/// <summary>
	/// Handler for the collection of deployment diagrams in the Repository tree.
	/// </summary>
	[AlfaClass("PresentationObjectHandler")]
	public class DPL_DiagramsDataSet : ObjectDiagramsDataSet
	{
		public DPL_DiagramsDataSet() : base() { }

		[AlfaMethod("PresentationObjectHandler", "OnGetData")]
		public override void OnGetData(AlfaPresentationDataSet anObject)
		{
			base.OnGetData(anObject);
		}

		[AlfaMethod("PresentationObjectHandler", "OnCreateInstance")]
		public override void OnCreateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try
			{
				AlfaReference baseRef = anObject.BaseReference;
				Cntx.AddRelation(anInfo.Reference, "MASTEROBJECT", baseRef);
				CreateDiagramContent(Cntx, anInfo.Reference, baseRef);
			}
			catch (Exception ex)
			{
				anObject.ErrorState.Set(ex, AppError.Error);
			}
		}

		/// <summary>
		/// Builds the diagram content for a new deployment diagram: one group box for the
		/// deployment, sized as a near-square grid of its deployment elements, then picks a page
		/// format large enough to hold it.
		/// </summary>
		private void CreateDiagramContent(IAlfaContext aCntx, AlfaReference aDiagramRef, AlfaReference aBaseRef)
		{
			AlfaSql selectElement = new AlfaSql("DeploymentElement", string.Empty, string.Empty);
			selectElement.Where = "Deployment CONTAINS " + aBaseRef.ToSqlString();
			int num = Cntx.GetDataSet(selectElement).Count;

			AlfaModelSource ms = aCntx.ModelSource;
			AlfaDiagram newDiagram = ms.DiagramManager.LoadRuntimeDiagram(aDiagramRef, ms);
			newDiagram.CreateDefaultDrawState(ms.GuiScheme);
			newDiagram.Name = Cntx.GetStrValue(aBaseRef, "Name");

			// Default format is landscape
			newDiagram.Landscape = true;
			newDiagram.SetDefaultFormat();

			// Gather the sizes of the two main diagram components
			// DeploymentElement
			Size szElem = new Size(50, 15);
			AlfaDiagram templDiag = ms.DiagramManager.GetDiagram("DeploymentItems", "DeploymentElement");
			if (templDiag != null) szElem = templDiag.FormatSize;
			// Deployment
			Size szDepl = new Size(50, 29);
			templDiag = ms.DiagramManager.GetDiagram("DeploymentItems", "Deployment");
			if (templDiag != null) szDepl = templDiag.FormatSize;

			Point origin = new Point(1, 1);
			Size sz = newDiagram.GetLogInitSize();
			int prefWidth = sz.Width;
			int prefHeight = sz.Height;

			AlfaDPoint pt = new AlfaDPoint(0, 0);

			int iColumns = 1;
			AlfaDRect rc = new AlfaDRect();
			if (num > 0)
			{
				// Calculate the close to square number of columns and rows
				iColumns = (int)Ceiling(Sqrt(num));
				if (iColumns == 0) iColumns = 1;
				int iRows = num/iColumns;
				iRows += num%iColumns != 0 ? 1 : 0;
				// Calculate the resulting group rectangle size, taking 1 unit margin between all the cells
				rc = new AlfaDRect(origin, 
					new Size(iColumns * szElem.Width + iColumns - 1,
					         iRows * szElem.Height + iRows - 1));
			}
			else 
			{
				// With no elements the box takes the default deployment shape size instead of a
				// grid.
				rc = new AlfaDRect(origin, szDepl);
			}
			AlfaDiagramUserItem deploymentItems = newDiagram.CreateUserItem(aBaseRef, pt);
			deploymentItems.Box = rc;
			newDiagram.Modified = true;

			if (num > 0)
			{
				// Group the items
				deploymentItems.GroupTableLayout = true;
				deploymentItems.GroupColumns = iColumns;
				// Rows are set to -1 while columns are fixed, so the grid grows downward to hold
				// every element.
				deploymentItems.GroupRows = -1;
				deploymentItems.Modified = true;
				// Actualize the group after setting the group properties
				((DiagramBaseEngine)newDiagram.Engine).ActualizeGroup(deploymentItems);
				newDiagram.Dirty = true;
				// We need to rescan here to create alaways SVG of the right size
				// This will allso alow us to get right the diagram size later
				newDiagram.Rescan();
				// Undo the group setting here for scalability of the diagram in future work
				deploymentItems.GroupTableLayout = false;
			}
			// We need to reload with resizing if the diagram scale is in question
			// Determine the format for the diagram to fit in all shapes (may be larger than standard formats)
			if (rc.Right > sz.Width || rc.Bottom > sz.Height)
			{
				prefWidth = Max(prefWidth, (int)Ceiling((double)rc.Right));
				prefHeight = Max(prefHeight, (int)Ceiling((double)rc.Bottom));
				AlfaDiagramFormatArray stdFormats = AlfaDiagram.StandardFormats;
				bool standardFits = false;
				for (int ii = 0; ii < stdFormats.Count; ii++)
				{
					AlfaDiagramFormat stdFormat = stdFormats[ii];
					// remember: width and height are swapped in landscape format!
					if (prefWidth < stdFormat.Height && prefHeight < stdFormat.Width) 
					{
						newDiagram.SetFormat(stdFormat.Name);
						standardFits = true;
						break;
					}
				}
				// If none of standard formats fits the width/height, use the custom format (that gets the proper size automatically)
				if (!standardFits)
				{
					// Custom width and height are passed as height+1 and width+1 to match the
					// landscape swap used above.
					newDiagram.CustomFormatSize = new Size(prefHeight + 1, prefWidth + 1);
					newDiagram.SetFormat(AlfaDiagramFormat.CustomFormatName);
				}
			}
			ms.DiagramManager.SaveRuntimeDiagram(newDiagram, ms);
			// The runtime diagram is saved before disposal; an exception before this point skips
			// the dispose.
			newDiagram.Dispose();
		}
	}
}
