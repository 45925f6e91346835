namespace BellaTra
{
    /// <summary>
    /// The extended HTML control, reported by AlfaHtmlControlCompleteHandlerEX when it finishes
    /// loading; it browses as AlfaHtmlControl does.
    /// </summary>
    public class AlfaHtmlControlEX : AlfaHtmlControl
    {
    }
}
