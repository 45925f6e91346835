// Stand-in for Aspose.Tasks.Calendar and CalendarCollection (paid licence, not to use): named calendars; a 24 hour calendar works around the clock every day.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Aspose.Tasks
{
    public class Calendar
    {
        public Calendar(string name)
        {
            Name = name;
        }

        public string Name { get; set; }

        public bool Is24Hour { get; private set; }

        public static Calendar Make24HourCalendar(Calendar calendar)
        {
            var result = calendar ?? new Calendar("24 Hours");
            result.Is24Hour = true;
            return result;
        }
    }

    public class CalendarCollection : IEnumerable<Calendar>
    {
        private readonly List<Calendar> calendars = new List<Calendar> { new Calendar("Standard") };

        public int Count => calendars.Count;

        public Calendar Add(string name)
        {
            var c = new Calendar(name);
            calendars.Add(c);
            return c;
        }

        public Calendar GetByName(string name) => calendars.FirstOrDefault(c => c.Name == name);

        public IEnumerator<Calendar> GetEnumerator() => calendars.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => calendars.GetEnumerator();
    }
}
