/*
 * Lists the vertical docking positions of a panel: top, fill or bottom.
 */
namespace TelbeVo {

  public enum HSPanelDocking{Top,Fill,Bottom};

}
