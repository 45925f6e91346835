/*
 * Supplies the diagram shown for the current object in a navigation diagram view. GetDiagram first
 * calls Init to refresh the view reference and the XML used to find diagrams. It then uses the
 * object itself when its class has USERPROJECT as a parent, or looks up its diagram otherwise.
 * IsNavigatorObject reuses that cached XML, so it depends on GetDiagram having run, and
 * OnOpenDiagram either opens the found diagram or returns data to create one.
 */
using System;

using AlfaCore;
using PrideRen;
using ObdaLix;
using QuanoLix;

namespace ITPlanSolution
{        
    [AlfaClass("PresentationObjectHandler")]
    public class ObjectStaticNavigationDiagram : ObjectNavigationDiagram
    {
		private AlfaReference diagramViewRef = AlfaReference.Empty;
		/// <summary>
		/// Filled by Init; it stays empty until GetDiagram has run.
		/// </summary>
		private string diagramSearchXmlDef = "";

		public ObjectStaticNavigationDiagram() : base()
		{
        }
		
		[AlfaMethod("PresentationObjectHandler", "OnInitObject")]
		public void OnInitObject(AlfaPresentationObject anObject)
		{
		}

		private void Init(AlfaPresentationDiagram anObject)
		{
			diagramViewRef = Cntx.GetRefValue(anObject.ContextReference, "DiagramView");

			// In data mode the control's XML is taken as is, and the view fallback below is
			// skipped even when that XML is empty.
			if (anObject.ObjectViewMode == ObjectViewMode.Data)
			{
				diagramSearchXmlDef = anObject.Control.XmlDef;
				return;
			}
			else
			{
				if (anObject.Control != null && anObject.Control.ControlDef != null)
					diagramSearchXmlDef = anObject.Control.XmlDef;
			}
					
			// Falls back to the view's XML when no control definition supplied one.
			if (diagramSearchXmlDef == "")
				diagramSearchXmlDef = anObject.View.ViewDef.XmlDef;
		}

		protected override AlfaDiagram GetDiagram(AlfaPresentationDiagram anObject, AlfaReference aBaseRef)
		{
			Init(anObject);

			AlfaReference aDiagRef = AlfaReference.Empty;

			AlfaClass cls = Cntx.FindClassById(aBaseRef.ClassId);
			if (cls != null && cls.HasParent("USERPROJECT"))
			{
				aDiagRef = aBaseRef;
			}
			else
			{
				aDiagRef = DiagramUtility.GetDiagramReference(Cntx, aBaseRef, diagramSearchXmlDef);
			}


			if (aDiagRef.IsEmpty)
				return null;

			DiagramViewManager viewManager = new DiagramViewManager(Cntx);
			// bAggregate is inherited and reset right after this load, so a value set for it
			// applies to one load only.
			AlfaDiagram infoFlowDiagram = viewManager.LoadInformationFlowDiagram(anObject, aDiagRef, anObject.ContextReference, diagramViewRef, bAggregate);
			if (infoFlowDiagram != null)
				infoFlowDiagram.Name = "";

			bAggregate = false;

			return infoFlowDiagram;
		}

		protected override Boolean IsNavigatorObject(AlfaReference aRef)
		{
			if (! DiagramUtility.HasDiagramInfo(Cntx, aRef, diagramSearchXmlDef))
				return false;

			AlfaReference aDiagramRef = DiagramUtility.GetDiagramReference(Cntx, aRef, diagramSearchXmlDef);

			return ! aDiagramRef.IsEmpty;
		}
		
		[AlfaMethod("PresentationObjectHandler", "OnOpenPresentationDiagram")]
		public virtual void OnOpenDiagram(AlfaPresentationDiagram anObject, AlfaActionInfo anInfo)
		{
			try
			{
				AlfaClass cls = Cntx.FindClassById(anObject.BaseReference.ClassId);
				if (cls != null && cls.HasParent("USERPROJECT"))
				{
					// Open user project diagram
					anInfo.Parameters = DiagramUtility.GetOpenDiagramData(Cntx, anObject.BaseReference, AlfaDiagramOpenInfo.OpenMode.Plain);

					return;
				}

				// Unlike GetDiagram, this reads the XML from the view or its Diagram control
				// rather than from Init's cached value.
				string diagramInfoXml = GetDiagramInfoXml(anObject.View);

				AlfaReference aDiagReference = DiagramUtility.GetDiagramReference(Cntx, anObject.BaseReference, diagramInfoXml);

				if (!aDiagReference.IsEmpty)
				{
					anInfo.Parameters = DiagramUtility.GetOpenDiagramData(Cntx, aDiagReference, AlfaDiagramOpenInfo.OpenMode.Plain);
				}
				else
				{
					// When no diagram exists yet, the object's Name is passed along with the data
					// for creating one.
					string t = Cntx.GetStrValue(anObject.BaseReference, "Name");
					anInfo.Parameters = DiagramUtility.GetCreateDiagramData(Cntx, anObject.BaseReference, diagramInfoXml, t);
				}
			}
			catch (Exception e)
			{
				anObject.ErrorState.Set(e, AppError.Error);
			}
		}

		protected string GetDiagramInfoXml(AlfaView aView)
		{
			// The view's own XML takes precedence; a control of subtype Diagram is consulted only
			// when it is empty.
			string diagramInfoXml = aView.ViewDef.XmlDef;
			if (diagramInfoXml == "")
			{
				AlfaControl ctr = aView.FindControlBySubType("Diagram");
				if (ctr != null)
				{
					diagramInfoXml = ctr.ControlDef.XmlDef;
				}
			}
			return diagramInfoXml;
		}
	}
}
