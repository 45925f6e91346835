/*
 * Presentation model for a list of calendars in an optional year, with a selection colour and
 * defaults for the container CSS class and the selection event name.
 */
#region Using directives

using System.Collections.Generic;

#endregion  Using directives

namespace MibeNor.Model.Response.AlfaControlModels.PresentationObjectsModels.Calendar
{
    public class PresaentationCalendarModel : PresentationObjectModel
    {
        public string ResponsiveContainerBoxClass { get; set; } = "calendar-container-box";

        public IList<Calendar> Calendars { get; set; }

        public int? Year { get; set; }

        public string SelectionEvent { get; set; } = "CommitSelection";

        public string SelectionColor { get; set; }
    }
}
