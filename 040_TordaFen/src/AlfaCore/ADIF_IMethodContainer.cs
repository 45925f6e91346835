using System;

using QuanoLix;

namespace AlfaCore
{
  /// <summary>
  /// A part of an ADIF scheme (scheme, entry, import set) that holds code methods (OnInit ...).
  /// </summary>
  public interface ADIF_IMethodContainer
  {
    AlfaMethodArray Methods { get; }
  }
}
