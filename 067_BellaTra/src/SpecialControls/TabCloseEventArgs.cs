using System;
using System.Windows.Forms;

namespace BellaTra.SpecialControls;

/// <summary>
/// Arguments of AlfaTabsContainer.TabClose: the page being closed and its index in the container,
/// given while the page is still in the container.
/// </summary>
public class TabCloseEventArgs : EventArgs
{
    public TabCloseEventArgs(int anIndex, Control aPage)
    {
        Index = anIndex;
        Page = aPage;
    }

    /// <summary>Index of the closed page in the container's items.</summary>
    public int Index { get; }

    /// <summary>The closed page.</summary>
    public Control Page { get; }
}
