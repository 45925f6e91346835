/*
 * Wraps an EditableClassViewReportDef for a property grid, giving the base descriptor a caption
 * and the assembly-qualified name of EditableClassViewReportOptionsDesignTemplate.
 */
#nullable enable
using QuanoLix;
using AlfaCore;
using PrideRen;
using ITPlanSolution;

namespace ITPlanSolution;

public class EditableClassViewReportOptionsDescriptor : AlfaObjDescriptor
{

  public EditableClassViewReportOptionsDescriptor(IAlfaPropertyGrid aGrid, EditableClassViewReportDef aReportDef) : 
    base(aGrid, aReportDef, "Editable class view options description", 
      "ITPlanSolution.EditableClassViewReportOptionsDesignTemplate,ITPlan")
  {
  }
}
