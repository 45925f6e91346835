using System;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution;

/// <summary>
/// This class implements the Conflict report for the architecture elements context.
/// </summary>
[AlfaClass("PresentationObjectHandler")]
public class PRJ_ProjectConflictReport : AlfaExecutable
{
  /// <summary> Constructor. </summary>
  public PRJ_ProjectConflictReport()
  {
  }

  /// <summary>
  /// This method returns data to represent the affected architecture of the project in a tree table.
  /// </summary>
  /// <param name="anObject">The presentation object to fill with data.</param>
  [AlfaMethod("PresentationObjectHandler", "OnGetData")]
  public void OnGetData(AlfaPresentationDataSet anObject)
  {
    try
    {
      anObject.DataSet = null;

      // Get references from the selected objects
      AlfaReference projRef = anObject.BaseReference;

      // The report needs a selected project in the globals; without one it throws, and the catch
      // shows the error.
      AlfaReference aref = (AlfaReference)anObject.Globals["SelectedProject"];

      if (aref == null)
      {
        throw new AlfaSolutionException(
          SolTr.Translate("The global variable 'SelectedProject' is undefined."));
      }

      // A single reference is passed as the one-element array that SolutionCheckInReport takes.
      AlfaRefArray aeRefs = new(aref);

      anObject.DataSet = ArchitecturePlanManager.SolutionCheckInReport(Cntx, projRef, aeRefs);
    }
    catch (Exception e)
    {
      anObject.ErrorState.Set(e);
    }
  }
}
