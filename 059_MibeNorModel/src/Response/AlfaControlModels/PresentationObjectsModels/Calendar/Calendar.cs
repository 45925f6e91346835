/*
 * One calendar: its dated values plus an optional month, default date and min and max dates, where
 * null means no value is given.
 */
#region Using directives

using System;
using System.Collections.Generic;

#endregion  Using directives

namespace MibeNor.Model.Response.AlfaControlModels.PresentationObjectsModels.Calendar
{
    public class Calendar
    {
        public List<CalendarValue> Values { get; set; }

        public int? Month { get; set; }

        public DateTime? DefaultDate { get; set; }

        public string Id { get; set; }

        public DateTime? Min { get; set; }

        public DateTime? Max { get; set; }
    }
}
