using System;

namespace ITPlanSolution
{
    /// <summary>
    /// The start and end date of a matrix item (its Tag); DateTime.MinValue stands for no date.
    /// </summary>
    public class StartEndObject
    {
        public StartEndObject(DateTime aStart, DateTime anEnd)
        {
            Start = aStart;
            End = anEnd;
        }

        public DateTime Start { get; set; }

        public DateTime End { get; set; }
    }
}
