namespace AlfaCore;

/// <summary>
/// Reads the docking of a control as it is stored in its definition: the name of an
/// <see cref="QuanoLix.AlfaDockingType"/> member ("None", "Top", "Fill", ...).
/// </summary>
public static class AlfaDocking
{
    /// <summary>
    /// True when the control is docked to a side or fills its container; an empty value and
    /// "None" mean it is not docked.
    /// </summary>
    public static bool IsDocked(string aDock)
    {
        return !string.IsNullOrEmpty(aDock) && !aDock.Equals("None");
    }
}
