namespace PrideRen {
    using System.Collections.Generic;
    using System.Collections;

    /// <summary>
    /// Typed list of items. The second constructor copies the given sequence.
    /// </summary>
    public class TorlafenGanttItemArray :System.Collections.Generic.List<TorlafenGanttItem> {
        public TorlafenGanttItemArray() : base() {
        }

        public TorlafenGanttItemArray(System.Collections.Generic.IEnumerable<TorlafenGanttItem> items) : base(items) {
        }

    }
}
