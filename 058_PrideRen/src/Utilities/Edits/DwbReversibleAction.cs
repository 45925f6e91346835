using PrideRen.DataWorkbench;

using AlfaCore.DataWorkbench;

namespace PrideRen.Utilities.Edits;

/// <summary>
/// Undo step for a data workbench: remembers the perspective that is current when the action is
/// created, so that a perspective switch can be reversed.
/// </summary>
public class DwbReversibleAction
{
  private readonly AlfaDataWorkbench dataWorkbench;
  private readonly DataWorkbenchPerspectiveDef perspective;

  public DwbReversibleAction(AlfaDataWorkbench aDataWorkbench)
  {
    dataWorkbench = aDataWorkbench;
    perspective = aDataWorkbench.CurrentPerspective;
  }

  /// <summary>The perspective the workbench is set back to.</summary>
  public DataWorkbenchPerspectiveDef Perspective => perspective;

  /// <summary>Makes the remembered perspective the current one again.</summary>
  public void Reverse()
  {
    if (perspective != null)
      dataWorkbench.SetCurrentPerspective(perspective);
  }
}
