using AlfaCore;
using Xunit;

namespace MibeNorModel.Tests;

/// <summary>
/// A top-level menu item dropped onto a sub-item moves under that sub-item's parent.
/// </summary>
public class GPTopMenuTests
{
    [Fact]
    public void TopLevelItemDroppedOnSubItemMovesBeforeIt()
    {
        GPTopMenu menu = new GPStartPage(new GPProject()).TopMenu;
        GPTopMenuItem moved = menu.AddItem("Moved");
        GPTopMenuItem parent = menu.AddItem("Parent");
        GPTopMenuItem target = parent.AddItem("Target");

        menu.MenuItemDropped(target, moved);

        Assert.Single(menu.Items);
        Assert.Same(moved, parent.Items[0]);
        Assert.Same(target, parent.Items[1]);
    }
}
