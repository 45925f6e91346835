/*
 * Typed list of gantt connections that adds no behavior.
 */
namespace PrideRen {
    using System.Collections.Generic;

    public class AlfaGanttConnectionArray :System.Collections.Generic.List<AlfaGanttConnection> {
        public AlfaGanttConnectionArray() : base() {
        }
    }
}
