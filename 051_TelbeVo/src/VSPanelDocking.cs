/*
 * Lists the horizontal docking positions of a panel: left, fill or right.
 */
namespace TelbeVo {
  public enum VSPanelDocking{ Left, Fill, Right };
}
