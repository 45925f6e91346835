using QuanoLix;


namespace AlfaCore.Infrastructure.WidspreadChanges;
/// <summary>
/// Change that marks UI themes as altered for a session; it carries no data of its own.
/// </summary>
public class WideSpreadChangeUIThemes : WidspreadChangeBase
{
    /// <summary>
    /// initialization for theme area applied
    /// </summary>
    public WideSpreadChangeUIThemes(string sessionID) : base(sessionID)
    {
    }
}
