/*
 * Holds one menu's settings as plain data. MenuClientModel keeps the menu options and its Items
 * list, and SubmenuMode pairs a trigger name with an optional SubmenuDelay. The string constants
 * list the allowed values for Orientation, SelectionMode and SubmenuMode.Name, but nothing checks
 * the properties against them.
 */
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using System.Buffers;
using System.Collections.Generic;

namespace TalleRia.Models.ClientContentModels.DxMenu;

public class MenuClientModel {
    public const string Orientation_Vertical = "vertical";
    public const string Orientation_Horizontal = "horizontal";
    public const string SelectionMode_None = "none";
    public const string SelectionMode_Single = "single";
    public string AccessKey { get; set; }
    public bool? AdaptivityEnabled { get; set; }
    public string CssClass { get; set; }
    public bool? Disabled { get; set; }
    /// <summary>
    /// Get-only and fixed to "caption", so callers cannot change which item member supplies the
    /// text.
    /// </summary>
    public string DisplayExpr { get => "caption"; }
    public IDictionary<string, string> ElementAttr { get; set; }
    public bool? FocusStateEnabled { get; set; }
    public string Height { get; set; }
    public bool? HideSubmenuOnMouseLeave { get; set; }
    public string Hint { get; set; }
    public bool? HoverStateEnabled { get; set; }
    public string ItemsExpr { get; set; }
    /// <summary>
    /// Starts as an empty list, so callers can add items without checking for null first.
    /// </summary>
    public IList<DxMenuItemClientModel> Items { get; set; } = new List<DxMenuItemClientModel>();
    public string ItemTemplate { get; set; }
    /// <summary>
    /// Defaults to horizontal, while SelectionMode has no initializer and stays null.
    /// </summary>
    public string Orientation { get; set; } = Orientation_Horizontal;
    public bool? RtlEnabled { get; set; }
    public bool? SelectByClick { get; set; }
    public string SelectedExpr { get; set; }
    public string SelectionMode { get; set; }
    /// <summary>
    /// Both submenu modes start null. A new SubmenuMode defaults to onClick with a null Delay.
    /// </summary>
    public SubmenuMode ShowFirstSubmenuMode { get; set; }
    public SubmenuMode ShowSubmenuMode { get; set; }
    public string SubmenuDirection { get; set; }
    /// <summary>
    /// Non-nullable, so it reads 0 when never assigned.
    /// </summary>
    public int TabIndex { get; set; }
    public bool? Visible { get; set; }
    public string Width { get; set; }
    public string Id { get; set; }
}
public record SubmenuDelay(int Show, int Hide);
public class SubmenuMode {
    // from DevExtreme
    public const string Name_OnClick = "onClick";
    public const string Name_OnHover = "onHover";
    public string Name { get; set; } = Name_OnClick;
    public SubmenuDelay Delay { get; set; }
}
