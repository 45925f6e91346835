namespace AlfaCore
{
  public partial class AlfaReport
  {
    /// <summary>The meta-model class that stores the reports.</summary>
    public const string CLASS_REPORT = "ALFA_REPORT";
  }
}
