using MibeNor.Model.Response.AlfaControlModels.ExactStyle;

namespace MibeNor.Model.Response.AlfaControlModels.PresentationObjectsModels.Widget;

/// <summary>
/// This base class sets no ControlModelType. Each derived widget sets its own in its constructor.
/// </summary>
public abstract class WidgetControlModelBase : AlfaControlModelBase
{
  #region properties

  public ExactControlStyleModel Style { get; set; }

  /// <summary>
  /// Specifies whether or not this widget reacts to user input. By default it is false but may be changed by
  /// the server after deserialization.
  /// </summary>
  public bool IsInteractive { get; set; }

  #endregion
}
