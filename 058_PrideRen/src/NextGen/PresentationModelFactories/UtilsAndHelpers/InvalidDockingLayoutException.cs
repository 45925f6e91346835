/*
 * An exception whose message lists, one per line, a translated explanation, the view name, and
 * then the names and left and top positions of the conflicting docked and undocked controls. The
 * lines are joined with Environment.NewLine. Positions are formatted with the invariant culture,
 * so numbers read the same under any culture.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using QuanoLix.Utilities;

namespace PrideRen.NextGen.PresentationModelFactories.UtilsAndHelpers;

public class InvalidDockingLayoutException : Exception
{
    public InvalidDockingLayoutException(string viewName, IEnumerable<AlfaControl> docked, IEnumerable<AlfaControl> undocked)
        : base(string.Join(Environment.NewLine,
            AlfaCore.Tr.Translate("The view you have opened has an invalid layout caused by a problem in your configuration. Please provide the following information to your solution designer:")
                .ToEnumerable()
                .Append(string.Format(AlfaCore.Tr.Translate("Name of view: {0}."), viewName))
                .Append(AlfaCore.Tr.Translate("Conflicting interface controls and their left and top positions:"))
                .Append(AlfaCore.Tr.Translate("Docked controls:"))
                .Concat(docked.Select(ReportContol))
                .Append(AlfaCore.Tr.Translate("Undocked controls:"))
                .Concat(undocked.Select(ReportContol))
                ))
    {
    }

    /// <summary>
    /// Formats one control as a single message line. Labels are translated, while positions use
    /// invariant formatting.
    /// </summary>
    private static string ReportContol(AlfaControl ctrl)
    {
        return $"{AlfaCore.Tr.Translate("Name")}: {ctrl.Name}, {AlfaCore.Tr.Translate("Left")}{ctrl.Left.ToString(CultureInfo.InvariantCulture)}{AlfaCore.Tr.Translate("Top")}: {ctrl.Top.ToString(CultureInfo.InvariantCulture)}";
    }
}
