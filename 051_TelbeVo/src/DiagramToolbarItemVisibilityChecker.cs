/*
 * Decides, from an item's name, whether a diagram toolbar item is visible.
 */
namespace TelbeVo {

    public delegate bool DiagramToolbarItemVisibilityChecker(string aName);

}
