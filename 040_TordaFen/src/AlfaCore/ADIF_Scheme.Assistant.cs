using System.Collections;

namespace AlfaCore
{
  public abstract partial class ADIF_Scheme
  {
    /// <summary>
    /// True when an entry of the scheme (any level) names an assistant: the designers then keep
    /// the scheme's own assistant fixed.
    /// </summary>
    public bool HasAssistantEntries()
    {
      IList entries = null;
      if (this is ADIF_ExportScheme exportScheme)
        entries = exportScheme.GetAllEntries();
      else if (this is ADIF_ImportScheme importScheme)
        entries = importScheme.GetAllEntries();
      if (entries == null)
        return false;
      foreach (object entry in entries)
      {
        if (entry is ADIF_BaseObject baseObject && !string.IsNullOrEmpty(baseObject.Assistant))
          return true;
      }
      return false;
    }
  }
}
