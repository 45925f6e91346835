/*
 * Opens a diagram for the view's base object. A base object whose class descends from USERPROJECT
 * is opened directly. Otherwise the definition XML from GetDiagramInfoXml is used to find an
 * existing diagram, or to produce data for creating one named after the base object. Errors go to
 * the view's error state.
 */
using System;
using AlfaCore;
using PrideRen;
using ZendeLin;
using QuanoLix;

namespace ITPlanSolution
{
    [AlfaClass("ViewHandler")]
    public class ARIS_GenericDiagramView : AlfaExecutable
    {
      [AlfaMethod("ViewHandler", "OnOpenDiagram")]
      public virtual void OnOpenDiagram(PrideRen.IAlfaView aView, PrideRen.IAlfaControl aCtrl)
      {
        try
        {
          AlfaClass? srcClass = Cntx.FindClassById(aView.BaseReference.ClassId);
          if ((srcClass != null) && (srcClass.HasParent("USERPROJECT")))
          {
            aCtrl.Data = DiagramUtility.GetOpenDiagramData(Cntx, aView.BaseReference, AlfaDiagramOpenInfo.OpenMode.DiagramDesign);
            return;
          }

          string diagramInfoXml = GetDiagramInfoXml((AlfaView)aView);

          AlfaReference diagramRef = DiagramUtility.GetDiagramReference(Cntx, aView.BaseReference, diagramInfoXml);

          if (!diagramRef.IsEmpty)
          {
            //*** diagram has been built - open it
            aCtrl.Data = DiagramUtility.GetOpenDiagramData(Cntx, diagramRef, AlfaDiagramOpenInfo.OpenMode.DiagramDesign);
          }
          else
          {
            //***  diagram has to be created on base of standard algorritm
            string dgName = Cntx.GetStrValue(aView.BaseReference, "Name");
            aCtrl.Data = DiagramUtility.GetCreateDiagramData(Cntx, aView.BaseReference, diagramInfoXml, dgName);
          }
        }
        catch (Exception exc)
        {
          aView.ErrorState.Set(exc);
        }
      }

      /// <summary>
      /// Uses the view definition's XML and falls back to the Diagram-subtype control's XML only
      /// when the first is the empty string. If neither has XML, the empty string is returned.
      /// </summary>
      protected string GetDiagramInfoXml(AlfaView aView)
      {
        string diagramInfoXml = aView.ViewDef.XmlDef;
        if (diagramInfoXml == "")
        {
          var diagramControl = aView.FindControlBySubType("Diagram");
          if (diagramControl != null)
          {
            diagramInfoXml = diagramControl.ControlDef.XmlDef;
          }
        }
        return diagramInfoXml;
      }

    }
}
