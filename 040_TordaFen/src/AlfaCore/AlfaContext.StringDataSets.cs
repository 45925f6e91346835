using System.Collections.Generic;

namespace AlfaCore
{
  public partial class AlfaContext
  {
    /// <summary>
    /// A one-column string data set in the order given, with no blank row. Inferred from the
    /// callers that pass only the strings (names for a combo range) and from the 4-argument overload.
    /// </summary>
    public AlfaDataSet CreateStringDataSet(IEnumerable<string> anArray)
    {
      return CreateStringDataSet(anArray, false, false);
    }

    /// <summary>
    /// A one-column string data set, sorted when <paramref name="bSort"/> is set, with no blank row.
    /// Inferred from the callers (second argument in the place of bSort of the 4-argument overload).
    /// </summary>
    public AlfaDataSet CreateStringDataSet(IEnumerable<string> anArray, bool bSort)
    {
      return CreateStringDataSet(anArray, bSort, false);
    }
  }
}
