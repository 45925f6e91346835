using QuanoLix;
using AlfaCore;
using PrideRen;
using PrideRen.Html;


namespace TelbeVo {
  /// <summary>
  /// Помечает корневой элемент клиентского контрола для клавиатурной навигации:
  /// добавляет маркерный класс, идентификатор элемента, получающего фокус,
  /// и заголовок, отображаемый при активации контрола.
  /// </summary>
    public class ClientKeyNavHelper {
    /// <summary>
    /// The client script finds navigable panels by this class and reads the focus target from this
    /// attribute.
    /// </summary>
    public const string MarkerClassName = "ckncl";
    public const string FocusElementIdAttrName = "ckntofcs";

    public static void EnableKeyNavigation(GenericControl aCtrl, string aFocusElementId, string aCaption) {
      aCtrl.AddClass(MarkerClassName);
      // An empty id is stored as is; the client then receives no particular element to focus.
      aCtrl.Attributes[FocusElementIdAttrName] = aFocusElementId;
      aCtrl.Attributes["acc_capt"] = aCaption;
    }
  }
}
