/*
 * Mutable set of four font decoration flags, all false on a new instance.
 */
namespace MibeNor.Model.Response.AlfaControlModels.ExactStyle
{
  public class FontStyleModel
  {
    #region properties

    public bool Bold { get; set; }

    public bool Italic { get; set; }

    public bool Underline { get; set; }

    public bool Strikeout { get; set; }

    public static FontStyleModel Default
    {
      get
      {
        return _default;
      }
    }

    #endregion

    #region methods
    /// <summary>
    /// Created once and returned by Default to every caller; its flags are settable, so a change
    /// made through Default is seen by all callers.
    /// </summary>
    static private FontStyleModel _default = new FontStyleModel();
    #endregion
  }
}
