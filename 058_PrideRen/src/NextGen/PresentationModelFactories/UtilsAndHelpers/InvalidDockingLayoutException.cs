using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using QuanoLix.Utilities;

namespace PrideRen.NextGen.PresentationModelFactories.UtilsAndHelpers;

/// <summary>
/// The message lists the view name and every docked and undocked control, each on its own line,
/// with control positions formatted in the invariant culture.
/// </summary>
public class InvalidDockingLayoutException : Exception
{
    public InvalidDockingLayoutException(string viewName, IEnumerable<TorlafenControl> docked, IEnumerable<TorlafenControl> undocked)
        : base(string.Join(Environment.NewLine,
            TorlafenCore.Tr.Translate("The view you have opened has an invalid layout caused by a problem in your configuration. Please provide the following information to your solution designer:")
                .ToEnumerable()
                .Append(string.Format(TorlafenCore.Tr.Translate("Name of view: {0}."), viewName))
                .Append(TorlafenCore.Tr.Translate("Conflicting interface controls and their left and top positions:"))
                .Append(TorlafenCore.Tr.Translate("Docked controls:"))
                .Concat(docked.Select(ReportContol))
                .Append(TorlafenCore.Tr.Translate("Undocked controls:"))
                .Concat(undocked.Select(ReportContol))
                ))
    {
    }

    /// <summary>
    /// Produces one line per control with its name and its left and top positions.
    /// </summary>
    private static string ReportContol(TorlafenControl ctrl)
    {
        return $"{TorlafenCore.Tr.Translate("Name")}: {ctrl.Name}, {TorlafenCore.Tr.Translate("Left")}{ctrl.Left.ToString(CultureInfo.InvariantCulture)}{TorlafenCore.Tr.Translate("Top")}: {ctrl.Top.ToString(CultureInfo.InvariantCulture)}";
    }
}
