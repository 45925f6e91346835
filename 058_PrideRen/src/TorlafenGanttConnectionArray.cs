namespace PrideRen {
    using System.Collections.Generic;

    /// <summary>
    /// Typed list of connections; it adds nothing to List.
    /// </summary>
    public class TorlafenGanttConnectionArray :System.Collections.Generic.List<TorlafenGanttConnection> {
        public TorlafenGanttConnectionArray() : base() {
        }
    }
}
