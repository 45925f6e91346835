/*
 * Builds the client-side calendar model for a calendar control: one year split into twelve month
 * calendars, each listing the control's items for that month. Create copies the id, year and
 * highlight colour, expands the container class template with the id, fills the months in order,
 * and ends by letting the base class apply the properties shared by all presentation objects.
 */
using PrideRen.Infrastructure;
using PrideRen.Model;

using AlfaCore.Infrastructure;

using MibeNor.Model.Response;
using MibeNor.Model.Response.AlfaControlModels;
using MibeNor.Model.Response.AlfaControlModels.PresentationObjectsModels.Calendar;

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace PrideRen.NextGen.PresentationModelFactories
{
    internal class PresentationCalendarModelFactory : AlfaPresObjectModelFactory
    {
        public PresentationCalendarModelFactory(
            IAlfaPresentationManagerAccessor aPmAccessor,
            PresentationObjectToolbarModelFactory toolbarFactory,
            PresentationObjectCaptionbarModelFactory captionbarFactory,
            IRuntimePathManager runtimePathManager) : base(aPmAccessor, toolbarFactory, captionbarFactory)
        {
        }

        /// <summary>
        /// Assumes the control's presentation object is a TorlafenPresentationCalendar; any other
        /// type leaves the cast null and the first member access throws.
        /// </summary>
        public override ResponseModelPart Create(AlfaControl aControl)
        {
            var alfaCalendar = aControl.PresentationObject as AlfaPresentationCalendar;
            // SelectionColor is the HTML form of AreaBackColor: a name such as Red for a known
            // colour, a #RRGGBB string otherwise, and null when no colour is set.
            var presentationCalendarModel = new PresaentationCalendarModel()
            {
                Id = alfaCalendar.Id,
                Calendars = new List<Calendar>(),
                Year = alfaCalendar.Year,
                SelectionColor = alfaCalendar.AreaBackColor.HasValue ? ColorTranslator.ToHtml(alfaCalendar.AreaBackColor.Value) : null
            };
            // The property's current value serves as the format template, so any {0} placeholder
            // in it becomes the calendar Id.
            presentationCalendarModel.ResponsiveContainerBoxClass = string.Format(presentationCalendarModel.ResponsiveContainerBoxClass, alfaCalendar.Id);
            for (int i = 1; i <= 12; i++) // Представление всегда содержит 12 календарей (по месяцам)
            {
                // Min and Max pin each calendar to its own month; for February of a leap year
                // DaysInMonth gives 29, so Max is the 29th.
                Calendar calendar = new Calendar()
                {
                    Id = $"{alfaCalendar.Id}_Calendar_{i}",
                    Month = i,
                    DefaultDate = new System.DateTime(alfaCalendar.Year, i, 1),
                    Min = new System.DateTime(alfaCalendar.Year, i, 1),
                    Max = new DateTime(alfaCalendar.Year, i, DateTime.DaysInMonth(alfaCalendar.Year, i)),
                    Values = new List<CalendarValue>()
                };

                // Items are matched by month number alone, so an item dated in another year still
                // lands in the calendar with the same month; each month rescans the whole item
                // list.
                foreach (var item in alfaCalendar.Items.Where(item => item.Date.Month == i))
                {
                    CalendarValue calendarValue = new CalendarValue
                    {
                        DateValue = item.Date,
                        Name = item.Name,
                        Hint = item.Hint,
                    };
                    calendar.Values.Add(calendarValue);
                }
                presentationCalendarModel.Calendars.Add(calendar);
            }
            SetCommonPresentationObjectProperties(presentationCalendarModel, aControl);
            return presentationCalendarModel;
        }
    }
}
