using System;

namespace AlfaCore
{
  /// <summary>
  /// A part of an ADIF scheme that runs SQL commands; the commands nest through their own
  /// SqlCommands and point back to the container through Owner.
  /// </summary>
  public interface ADIF_ICommandContainer
  {
    ADIF_SqlCommandArray SqlCommands { get; }

    /// <summary>
    /// Adds a command to the container's list and makes the container its owner.
    /// </summary>
    void AddCommand(ADIF_SqlCommand aCmd);
  }
}
