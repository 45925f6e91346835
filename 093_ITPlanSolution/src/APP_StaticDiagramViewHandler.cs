/*
 * Drives a diagram control. It opens an existing diagram or returns data to create one, supplies
 * the diagram source, and fills the object-property list. Each handler first gets the diagram
 * definition XML through GetDiagramInfoXml. The exception is a base object whose class descends
 * from USERPROJECT: that object is itself opened or read as a static source. Errors are stored on
 * the view rather than thrown.
 */
using System;
using ZendeLin;
using PrideRen;
using QuanoLix;
using AlfaCore;

namespace ITPlanSolution;
#region ViewHandler

[AlfaClass("ViewHandler")]
public class APP_StaticDiagramViewHandler : IFDiagramContextViewHandler
{

  [AlfaMethod("ViewHandler", "OnOpenDiagram")]
  public virtual void OnOpenDiagram(PrideRen.IAlfaView aView, PrideRen.IAlfaControl aCtrl)
  {
    try
    {
      AlfaClass? srcClass = Cntx.FindClassById(aView.BaseReference.ClassId);
      // A class under USERPROJECT is treated as the diagram itself, so no definition lookup or
      // creation happens.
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

  [AlfaMethod("ViewHandler", "OnGetControlData")]
  public void OnGetDiagramSource(PrideRen.IAlfaView aView, PrideRen.IAlfaControl aCtrl)
  {
    try
    {
      AlfaClass? srcClass = Cntx.FindClassById(aView.BaseReference.ClassId);
      if ((srcClass != null) && (srcClass.HasParent("USERPROJECT")))
      {
        aCtrl.Data = AlfaDiagramSource.GetStaticSourceString(aView.BaseReference);
        return;
      }

      string diagramInfoXml = GetDiagramInfoXml((AlfaView)aView);
      aCtrl.Data = DiagramUtility.GetDiagramSource(Cntx, aView.BaseReference, diagramInfoXml);
    }
    catch (Exception exc)
    {
      aView.ErrorState.Set(exc);
    }
  }

  [AlfaMethod("ViewHandler", "OnGetControlData")]
  public override void OnGetObjectPropertyValues(PrideRen.IAlfaView aView, PrideRen.IAlfaControl aCtrl)
  {
    try
    {
      string diagramInfoXml = GetDiagramInfoXml((AlfaView)aView);
      AlfaStrArray availableClasses = DiagramUtility.GetAvailableClasses(Cntx, aView.BaseReference, diagramInfoXml);

      // The list offers the property values of the classes that the diagram definition allows.
      AlfaDataSet copyPropertiesDs = DiagramUtility.GetObjectPropertyValuesDataSet(Cntx, availableClasses);

      // The stored ObjectPropertyValue text is split into entries, and each entry is preselected
      // in the offered list, so earlier choices show as selected.
      string currentValues = Cntx.GetStrValue(aView.ContextReference, "ObjectPropertyValue", false);
      AlfaStrArray propertyValuesToCopy = new AlfaStrArray();
      propertyValuesToCopy.SetFromText(currentValues);
      for (int i = 0; i < propertyValuesToCopy.Count; i++)
      {
        copyPropertiesDs.Select(propertyValuesToCopy[i], true);
      }

      aCtrl.DataSet = copyPropertiesDs;
    }
    catch (Exception exc)
    {
      aView.ErrorState.Set(exc);
    }
  }

  /// <summary>
  /// Prefers the view definition's XML. Only when that is exactly the empty string does it fall
  /// back to a control of subtype Diagram. It returns the empty string when neither has XML.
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

#endregion
