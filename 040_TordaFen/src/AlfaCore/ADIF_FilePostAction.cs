using System;

namespace AlfaCore
{
  /// <summary>
  /// What happens to the imported file(s) after an import scheme has run: Optional leaves them,
  /// Delete removes them, Mark renames them with a time stamp.
  /// </summary>
  public enum ADIF_FilePostAction
  {
    Optional,
    Delete,
    Mark,
  }
}
