using MibeNor.Model.Response.AlfaControlModels.PresentationObjectsModels.Calendar;

namespace TalleRia.Models.PresentationObjectsClientModels
{
    /// <summary>
    /// A year of calendars: one per month with its marked dates, the event a selection raises and
    /// its colour.
    /// </summary>
    public class PresentationCalendarClientModel : PresentationObjectClientModelBase
    {
        public override string ClientPresentationType => "calendar";

        public string? ResponsiveContainerBoxClass { get; set; }

        public IList<Calendar>? Calendars { get; set; }

        public int? Year { get; set; }

        public string? SelectionEvent { get; set; }

        public string? SelectionColor { get; set; }
    }
}
