using System;

namespace MibeNor.Model.Response
{
    /// <summary>
    /// The tag is fixed as "DatePicker" rather than derived from the class name, which would give
    /// "DatePickerControl".
    /// </summary>
    public class DatePickerControlModel : AlfaControlModelBase
    {
        DateTime? date;

        public DatePickerControlModel()
        {
            controlModelType = "DatePicker";
        }

        public DateTime? Date { get => date; set => date = value; }

        /// <summary>
        /// View will set default format from Alfa configuration. 
        /// By setting this property we can override default format.
        /// </summary>
        public string Format { get; set; }
    }
}
