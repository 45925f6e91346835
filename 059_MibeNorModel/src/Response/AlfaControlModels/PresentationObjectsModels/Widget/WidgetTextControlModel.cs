namespace MibeNor.Model.Response.AlfaControlModels.PresentationObjectsModels.Widget
{
  /// <summary>
  /// A widget to display a run of text. A container for a presentation with a widget style CAN be used to add a tooltip
  /// to this widget. Child controls of such containers (such as textboxes or labels) as well as the container itself
  /// MUST remain unstyled.
  /// </summary>
  /// <seealso cref="PresentationStyle.WidgetStyle"/>
  public class WidgetTextControlModel : WidgetControlModelBase
  {
    #region constructors
    public WidgetTextControlModel()
    {
      // This type string is what tells this model apart from WidgetPictureControlModel, which
      // shares the same base.
      ControlModelType = "WidgetText";
    }
    #endregion

    #region properties

    public string Text { get; set; }

    #endregion
  }
}
