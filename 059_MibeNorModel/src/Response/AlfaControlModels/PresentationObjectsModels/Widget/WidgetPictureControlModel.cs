namespace MibeNor.Model.Response.AlfaControlModels.PresentationObjectsModels.Widget
{
  /// <summary>
  /// A widget to display an icon. A container for a presentation with a widget style CAN be used to add a tooltip
  /// to this widget. Child controls of such containers (such as textboxes or labels) as well as the container itself
  /// MUST remain unstyled.
  /// </summary>
  /// <seealso cref="PresentationStyle.WidgetStyle"/>
  public class WidgetPictureControlModel : WidgetControlModelBase
  {
    #region constructor
    public WidgetPictureControlModel()
    {
      // This type string is what tells this model apart from WidgetTextControlModel, which shares
      // the same base.
      ControlModelType = "WidgetPicture";
    }
    #endregion

    #region properties

    public IconModel Icon { get; set; }

    #endregion
  }
}
