#nullable enable

using System.Collections.Generic;

using PrideRen.Utilities.Edits;

namespace PrideRen;

public partial class AlfaPresentationApp
{
  private readonly Stack<DwbReversibleAction> reversibleActionStack = new Stack<DwbReversibleAction>();

  /// <summary>
  /// Undo steps of the session, the latest on top: pop one and call its Reverse to undo it.
  /// </summary>
  public Stack<DwbReversibleAction> ReversibleActionStack => reversibleActionStack;
}
