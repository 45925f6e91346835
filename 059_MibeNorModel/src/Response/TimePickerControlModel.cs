/*
 * Time picker tagged "TimePicker"; its value is a nullable DateTime that stays null until set.
 */
using System;

namespace MibeNor.Model.Response
{
    public class TimePickerControlModel : AlfaControlModelBase
    {
        DateTime? date;

        public TimePickerControlModel()
        {
            controlModelType = "TimePicker";
        }

        public DateTime? Date { get => date; set => date = value; }
    }
}
