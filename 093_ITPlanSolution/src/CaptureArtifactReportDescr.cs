/*
 * Describes the capture report options in the property grid. CaptureArtifactReportTemplate
 * declares the one editable-view member with its label, group and description, and
 * CaptureArtifactReportDescriptor binds that template to a CaptureArtifactReportDef. When the grid
 * asks for that member's values, the descriptor returns the definition's candidate names, built
 * from the model source ms.
 */
using System.ComponentModel;
using StandardValuesCollection = System.ComponentModel.TypeConverter.StandardValuesCollection;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
  [AlfaClass("AlfaDesignTemplate")]
  public class CaptureArtifactReportTemplate
  {
    [AlfaDMember("Editable View Report", "EditableClassViewReportName", IsEditable = false, HasConverter = true, Group = "Common", Description = "Select name of the report that provides editable view for this caption report")]
    public int EditableClassViewReportName;
  }

  public class CaptureArtifactReportDescriptor : AlfaObjDescriptor
  {
    public CaptureArtifactReportDescriptor(IAlfaPropertyGrid aGrid, CaptureArtifactReportDef aReportDef)
      : base(aGrid, aReportDef, "Capture report options", typeof (CaptureArtifactReportTemplate).FullName + "," + typeof (CaptureArtifactReportTemplate).Assembly.GetName().Name) { }

    private CaptureArtifactReportDef _captureArtifactReportDef => (CaptureArtifactReportDef)baseObject;

    public override bool HasMemberCollection(AlfaMemberDescriptor md) {
      return md.Name == "EditableClassViewReportName" || base.HasMemberCollection(md);
    }

    public override StandardValuesCollection GetMemberCollection(AlfaMemberDescriptor md) {
      if (md.Name != "EditableClassViewReportName") return base.GetMemberCollection(md);
      // The definition caches its candidate array, so the report list built on the first request
      // is returned on later ones.
      return new StandardValuesCollection(_captureArtifactReportDef.GetEditableClassViewReportCandidates(ms));
    }
  }
}
