/*
 * Typed list of gantt items; the second constructor copies items from any sequence into the new
 * list.
 */
namespace PrideRen {
    using System.Collections.Generic;
    using System.Collections;

    public class AlfaGanttItemArray :System.Collections.Generic.List<AlfaGanttItem> {
        public AlfaGanttItemArray() : base() {
        }

        public AlfaGanttItemArray(System.Collections.Generic.IEnumerable<AlfaGanttItem> items) : base(items) {
        }

    }
}
