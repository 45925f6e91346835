using System;

using QuanoLix;
using AlfaCore;
using PrideRen;
using MibeNor;
using ZendeLin;
using System.Xml.Serialization;
using ObdaLix;

namespace ITPlanSolution
{
	/// <summary>
	/// Represents a handler of a DiagramPO object
	/// </summary>
	[AlfaClass("PresentationObjectHandler")]
	public class BMK_DGRM_Navigation : AlfaExecutable
	{
		/// <summary>
		/// Executes when the DiagramPO is initialized and when the data should be refreshed for some reason.
		/// Opens the diagram using the DiagramViewManager.
		/// </summary>
		[AlfaMethod("PresentationObjectHandler", "OnGetData")]
		public void OnGetData(AlfaPresentationDiagram anObject)
		{
			try
			{
				// The shown diagram is stored in the presentation context so that other objects
				// bound to that context can read it.
				Cntx.PutValue(anObject.ContextReference, "SelectedDiagram", anObject.BaseReference);
				DiagramViewManager diagMan = new DiagramViewManager(Cntx);
				// An empty second reference and false are passed; the diagram is then marked as a
				// dashboard so it opens read-only as a view.
				anObject.Diagram = diagMan.LoadDiagram(anObject, anObject.BaseReference, AlfaReference.Empty, false);
				anObject.IsDashboardView = true;
				return;
			}
			catch (Exception exc)
			{
				anObject.ErrorState.Set(exc);
			}
			return;
		}
	}
}
