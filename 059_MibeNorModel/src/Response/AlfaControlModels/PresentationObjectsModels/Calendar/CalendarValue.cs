/*
 * A single dated entry in a calendar with a name, hint and id, where DateValue can't be null.
 */
#region Using directives

using System;

#endregion  Using directives

namespace MibeNor.Model.Response.AlfaControlModels.PresentationObjectsModels.Calendar
{
    public class CalendarValue
    {
        public DateTime DateValue { get; set; }
        public string Name { get; set; }
        public string Hint { get; set; }
        public string Id { get; set; }
    }
}
