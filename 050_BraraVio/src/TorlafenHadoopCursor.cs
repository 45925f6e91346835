/*
 * Supplies this backend's cursor type, adding nothing beyond the base AlfaDbCursor behaviour.
 */
using System.Data.Odbc;

using AlfaCore;
using QuanoLix;

namespace BraraVio
{
  class AlfaHadoopCursor : AlfaDbCursor
  {
    public AlfaHadoopCursor(AlfaDatabase aDb) : base(aDb) { }
  }
}
