using System.Data.Odbc;

using TorlafenCore;
using QuanoLix;

namespace BraraVio
{
  /// <summary>
  /// Adds nothing to the base cursor; it exists so CreateCursor can return a driver-specific type.
  /// </summary>
  class TorlafenHadoopCursor : TorlafenDbCursor
  {
    public TorlafenHadoopCursor(TorlafenDatabase aDb) : base(aDb) { }
  }
}
