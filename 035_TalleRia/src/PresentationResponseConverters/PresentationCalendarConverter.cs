/*
 * Copies a calendar model's container class, calendars, year, selection event and selection colour
 * onto a new client model, then lets the shared common-property step fill in the rest.
 */
using TalleRia.Models.PresentationObjectsClientModels;
using MibeNor.Model.Response.AlfaControlModels.PresentationObjectsModels.Calendar;

namespace TalleRia.PresentationResponseConverters
{
    public class PresentationCalendarConverter
    {
        public PresentationCalendarClientModel Convert(PresaentationCalendarModel aModel)
        {
            PresentationCalendarClientModel client = new()
            {
                ResponsiveContainerBoxClass = aModel.ResponsiveContainerBoxClass,
                Calendars = aModel.Calendars,
                Year = aModel.Year,
                SelectionEvent = aModel.SelectionEvent,
                SelectionColor = aModel.SelectionColor,
            };

            // This is the same closing step the simple control converters in this folder use.
            AlfaViewControlResponseCommonConverter.SetCommonProps(client, aModel);
            return client;
        }
    }
}
