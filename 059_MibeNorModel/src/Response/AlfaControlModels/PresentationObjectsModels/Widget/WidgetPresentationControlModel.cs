using System.Drawing;

namespace MibeNor.Model.Response.AlfaControlModels.PresentationObjectsModels.Widget;

using System.Collections.Generic;
using MibeNor.Model.Response.AlfaControlModels.ExactStyle;

/// <summary>
/// A container designed to hold a presentation with a widget style. The container should be styled
/// (size, margins, paddings, borders, background, etc) instead of its child controls in situations
/// when such a container is replacing control of one type with another (e.g. TextBox with DateTimePicker).
///
/// A container for a presentation with a widget style CAN be used to add a tooltip to that widget.
/// It allows the tooltip to be anchored to a specific point and provide a more robust configuration of
/// tooltip styling options if needed. When using such a container, its child controls MUST meet the
/// requirements outlined for the widget controls and the container itself CAN be styled to help position
/// the tooltip.
/// </summary>
/// <seealso cref="PresentationStyle.WidgetStyle"/>
public class WidgetPresentationControlModel : AlfaControlModelBase
{

  #region constructor
  public WidgetPresentationControlModel()
  {
    ControlModelType = "WidgetPresentation";
  }
  /// <summary>
  /// Computed once for the process. Color.FromArgb with three arguments gives an opaque colour, and
  /// ColorTranslator.ToHtml turns it into a #RRGGBB string.
  /// </summary>
  private static string _defaultMarkerColor = ColorTranslator.ToHtml(Color.FromArgb(81, 81, 81));

  private const int _defaultMarkerSize = 8;
  private const double _defaultMarkerOpacity = 1;
  #endregion

  #region properties

  public ExactControlStyleModel Style { get; set; }

  /// <summary>
  /// Null until assigned. The constructor creates no list.
  /// </summary>
  public IList<AlfaControlModelBase> Controls { get; set; }

  /// <summary>
  /// The marker values are get-only and backed by constants, so every instance reports size 8, the
  /// shared colour and opacity 1.
  /// </summary>
  public int MarkerSize => _defaultMarkerSize;

  public string MarkerColor => _defaultMarkerColor;

  public double MarkerOpacity => _defaultMarkerOpacity;

  public string? NavigateToItemServerEventName { get; set; }

  #endregion
}
