/*
 * Connects a MatrixDiagramReportDef to the property grid and ties the visibility of the Item
 * Styling group to its RenderType. The constructor sets that visibility and the partial margins
 * visibility once. After that, editing RenderType reapplies only the group visibility.
 */
using System.ComponentModel;
using System.ComponentModel.Design;

using Microsoft.Win32;

using QuanoLix;
using AlfaCore;
using PrideRen;

using MibeNor;

namespace ITPlanSolution
{
  public class MatrixDiagramReportDescriptor : PrideRen.AlfaObjDescriptor
  {
    public MatrixDiagramReportDescriptor(PrideRen.IAlfaPropertyGrid aGrid, MatrixDiagramReportDef anObject) : base(aGrid, anObject, "Report Description", "ITPlanSolution.MatrixDiagramReportTemplate,ITPlan")
    {
      SetVisibilityFromReportDefinition();
      
      MatrixDiagramReportDef.SetPartialMarginsVisibility(this);
    }

    private void SetVisibilityFromReportDefinition()
    {
      MatrixDiagramReportDef rep = (MatrixDiagramReportDef)baseObject;
      // Item Styling is shown only for AffinityMatrix, so Diagram or any other value hides it.
      SetMembersVisibilityByCategory("Item Styling", (rep.RenderType == "AffinityMatrix") ? true : false);
    }

    public override bool ChangeMember(AlfaMemberDescriptor md, object aVal)
    {
      // The base change runs first, so the visibility check reads the new RenderType value.
      bool ret = base.ChangeMember(md, aVal);

      if (md.Name == "RenderType")
      {
        SetVisibilityFromReportDefinition();
      }

      return ret;
    }

    public override bool HasMemberCollection(AlfaMemberDescriptor md)
    {
      // RenderType offers a list of values, and the exclusive flag below limits input to that
      // list.
      if (md.Name == "RenderType")
      {
        return true;
      }

      return base.HasMemberCollection(md);
    }

    public override bool IsMemberCollectionExclusive(AlfaMemberDescriptor md)
    {
      if (md.Name == "RenderType")
      {
        return true;
      }

      return base.IsMemberCollectionExclusive(md);
    }

    public override System.ComponentModel.TypeConverter.StandardValuesCollection GetMemberCollection(AlfaMemberDescriptor md)
    {
      AlfaModelSource modelSource = AlfaRunTimeEnv.ModelSource;

      if (md.Name == "RenderType")
      {
        // Splitting on commas yields the two entries Diagram and AffinityMatrix.
        AlfaStrArray stla = new AlfaStrArray("Diagram,AffinityMatrix", ',');

        if (stla.Count > 0)
          return new System.ComponentModel.TypeConverter.StandardValuesCollection(stla);

      }

      return base.GetMemberCollection(md);
    }
  }
}
