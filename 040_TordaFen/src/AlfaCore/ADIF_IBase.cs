using System;

namespace AlfaCore
{
  /// <summary>
  /// Any named part of an ADIF scheme (scheme, set, entry, command, range ...): the items of a
  /// scheme and the lists of the designer hold them and find them by name.
  /// </summary>
  public interface ADIF_IBase
  {
    string Name { get; }
  }
}
