/*
 * Connects a CustomMatrixReportDef to the property grid under the caption Report Description,
 * using CustomMatrixReportTemplate for its rows.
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
  public class CustomMatrixReportDescriptor : PrideRen.AlfaObjDescriptor
  {
    public CustomMatrixReportDescriptor(PrideRen.IAlfaPropertyGrid aGrid, CustomMatrixReportDef anObject) : base(aGrid, anObject, "Report Description", "ITPlanSolution.CustomMatrixReportTemplate,ITPlan")
    {
    }
  }
}
