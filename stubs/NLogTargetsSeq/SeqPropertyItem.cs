// Stand-in for NLog.Targets.Seq's SeqPropertyItem (not served by NuGet): only the members this
// product calls.
using NLog.Layouts;

namespace NLog.Targets.Seq
{
    /// <summary>
    /// A named property added to every event sent to Seq; its value is a layout rendered per event.
    /// </summary>
    public class SeqPropertyItem
    {
        public string Name { get; set; }

        public Layout Value { get; set; }
    }
}
