using System.Collections.Generic;
using QuanoLix;
using AlfaCore;
using PrideRen.DataWorkbench;
using System.Text.Json;
using PrideRen.Infrastructure;

using static PrideRen.SubView;
using System.Runtime.CompilerServices;

namespace PrideRen;

/// <summary>
/// Base of all side panels; the constructor links the view back to this panel through
/// HostingSubView.
/// </summary>
public abstract class SubView
{
    public record ToolbarButton(AlfaButton Button, ToolbarButtonPosition ButtonPosition);

    public enum ToolbarButtonPosition
    {
        Left, Right, Center,
    }


    public string Caption { get; set; }

    protected AlfaView view;
    public AlfaView View { get { return view; } }

    public Boundaries Boundary { get; set; }

    public string CssClass { get; set; }


    /// <summary>
    /// Configuration for the dialog position. Default: Relative to Right-Side of TopBar.
    /// </summary>
    public PositionType Position { get; set; }
        = System.Globalization.CultureInfo.CurrentCulture.TextInfo.IsRightToLeft
        ? PositionType.slideFromLeftOfTopBar : PositionType.slideFromRightOfTopBar;

    /// <summary>
    /// Dialog is closable by clicking away it. Defaut: true
    /// </summary>
    public bool ClickAway { get; set; } = true;

    /// <summary>
    /// Shows the close button. Default: true
    /// </summary>
    public bool HasCloseButton { get; set; } = true;

    /// <summary>
    /// Sets the width of the dialog content area. Sizes are interpreted as percentages by default. Valid sizes are any valid CSS sizes ('%', 'px', 'rem') or the special values 'small', 'medium', 'large'. Default: "25%"
    /// </summary>
    public string Width { get; set; } = "25%";

    /// <summary>
    /// Sets the height of the dialog content area. Sizes are interpreted as percentages by default. Valid sizes are any valid CSS sizes ('%', 'px', 'rem') or the special values 'small', 'medium', 'large'. Default: "91%"
    /// </summary>
    public string Height { get; set; } = "91%";

    public IList<ToolbarButton> TopToolbar { get; set; }

    public IList<ToolbarButton> BottomToolbar { get; set; }

    public bool ResizeEnabled { get; set; }

    public SubView(AlfaView aView)
    {
        view = aView;
        view.HostingSubView = this;
    }

    /// <summary>
    /// Prefixes the view id, for example view "42" gives "_svp_42".
    /// </summary>
    public static string GetModelId(AlfaView aView)
    {
        return "_svp_" + aView.Id;
    }

    public abstract void OnAfterSubmitView(PresentationEvent e, AlfaPresentationManager pm);

    public abstract bool SplitOffViewFilters { get; protected set; }

    public abstract bool StackedViewLayout { get; protected set; }


    /// <summary>
    /// Disposes the hosted view; a panel must not be used again after it is hidden.
    /// </summary>
    public virtual void OnHide(PresentationEvent e)
    {
        view?.Dispose();
    }

    public virtual AlfaView ContentArealItemToUpdateOnSubmit()
    {
        return null;
    }
}
