/*
 * Shows an information-flow diagram for a domain. The base reference itself is used as the
 * diagram, it is loaded with the DiagramView reference read from the presentation's context, and
 * open data is supplied to open it in design mode.
 */
using AlfaCore;
using QuanoLix;
using PrideRen;
using System;

namespace ITPlanSolution
{
	/// <summary>     Обработчик отрисовки статической диаграммы по домену
	/// </summary>
	[AlfaClass("PresentationObjectHandler")]
	public class DOM_OtherStaticDiagram : ObjectNavigationDiagram
	{
		AlfaReference diagramViewRef = AlfaReference.Empty;
		/// <summary>     Конструктор
		/// </summary>
		public DOM_OtherStaticDiagram()
		{
		}

		void Init(AlfaPresentationDiagram anObject)
		{
			// Read again on every diagram load, so a changed DiagramView in the context is picked
			// up.
			diagramViewRef = Cntx.GetRefValue(anObject.ContextReference, "DiagramView");
		}
		protected override AlfaDiagram GetDiagram(AlfaPresentationDiagram anObject, AlfaReference aBaseRef)
		{
			Init(anObject);
			AlfaReference aDiagramRef = GetDiagramReference(aBaseRef);
			if (aDiagramRef.IsEmpty)
				return null;
			DiagramViewManager mgr = new DiagramViewManager(Cntx);
			AlfaDiagram aDiagram = mgr.LoadInformationFlowDiagram(anObject, aDiagramRef, anObject.ContextReference, diagramViewRef, bAggregate);
			// bAggregate is reset after each load, so a set aggregate option applies to one load
			// only.
			bAggregate = false;
			return aDiagram;
		}

		protected override bool IsNavigatorObject(AlfaReference aRef, AlfaReference aNavRef)
		{
			// Any non-empty navigation reference counts; aRef is not examined.
			return !aNavRef.IsEmpty;
		}
		protected override AlfaReference GetNavigationReference(AlfaReference anInfoRef, ref string aViewName)
		{
			return GetDiagramReference(anInfoRef);
		}
		private AlfaReference GetDiagramReference(AlfaReference aBaseRef)
		{
			// The base reference is used unchanged as the diagram reference.
			return aBaseRef;
		}

		/// <summary>
		/// открыть диаграмму
		/// </summary>
		[AlfaMethod("PresentationObjectHandler", "OnOpenPresentationDiagram")]
		public void OnOpenDiagram(AlfaPresentationDiagram anObject, AlfaActionInfo anInfo)
		{
			try
			{
				AlfaReference aDiagramRef = GetDiagramReference(anObject.BaseReference);
				if (!aDiagramRef.IsEmpty)
					anInfo.Parameters = DiagramUtility.GetOpenDiagramData(Cntx, aDiagramRef, AlfaDiagramOpenInfo.OpenMode.DiagramDesign);
			}
			catch (Exception e)
			{
				anObject.ErrorState.Set(e, AppError.Error);
			}
		}

	}
}
