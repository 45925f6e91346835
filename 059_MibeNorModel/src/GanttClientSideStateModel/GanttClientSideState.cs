#region Using directives

using System.Collections.Generic;

#endregion Using directives

namespace MibeNor.Model.GanttClientSideStateModel
{
    /// <summary>
    /// Client-side state of a Gantt control. Null members mean the state was not reported.
    /// </summary>
    public class GanttClientSideState
    {
        /// <summary>
        /// Width of Gantt control in pixels
        /// </summary>
        public int? Width { get; set; }

        /// <summary>
        /// List of gantt columns with their state
        /// </summary>
        public List<GanttColumnClientSideState> Columns { get; set; }

        /// <summary>
        /// The lowercase name is the JSON key under default Newtonsoft naming, so renaming the
        /// property changes the key.
        /// </summary>
        public List<string> selectedRowKeys { get; set; }
    }
}
