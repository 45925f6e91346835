using System;
using QuanoLix;

namespace AlfaCore;

public static class AlfaExceptionDebug
{
    /// <summary>
    /// Writes the exception to the debug log, its message prefixed by where it was caught (the
    /// caller only logs it and goes on).
    /// </summary>
    public static void AlfaDebug(this Exception ex, string aContext)
    {
        LogHelper.WriteDebug(LogSubjects.General, aContext + ": " + ex.Message, ex);
    }
}
