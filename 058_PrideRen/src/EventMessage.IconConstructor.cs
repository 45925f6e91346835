using QuanoLix;

namespace PrideRen;

public partial class EventMessage
{
    /// <summary>
    /// Inits EventMessage with the message and its icon type, shown with an OK button
    /// </summary>
    /// <param name="aMsg">The message text</param>
    /// <param name="anIcon">The messssage icon type</param>
    public EventMessage(string aMsg, MessageType anIcon)
        : this(aMsg, anIcon, MessageBoxButtons.OK)
    {
    }
}
