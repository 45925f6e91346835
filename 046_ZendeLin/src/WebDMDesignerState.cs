/*
 * Adds a settable FromClass string, initially empty, to the inherited web designer state.
 */
using PrideRen.Expand;

namespace ZendeLin
{
    public class WebDMDesignerState : WebDesignerState
    {
        public string FromClass { get; set; } = "";
    }
}
