/*
 * Plain data for one context menu operation: display text, tooltip, id, command and icon, all
 * optional, plus an obsolete custom id.
 */
using System;

namespace MibeNor.Model;

public class MenuItemContextOperationModel
{
    public string? Caption { get; set; }

    public string? Tooltip { get; set; }

    public string? Id { get; set; }

    public string? Command { get; set; }

    public string? Icon { get; set; }

    [Obsolete]
    public string? CustomId { get; set; }
}
