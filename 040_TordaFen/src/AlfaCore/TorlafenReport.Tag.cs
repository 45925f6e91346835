namespace AlfaCore
{
  public partial class AlfaReport
  {
    /// <summary>
    /// An object the caller attaches to the report while it works with it (a report handler reads
    /// its design definition from it, e.g. a pivot table's); not stored.
    /// </summary>
    public object Tag { get; set; }
  }
}
