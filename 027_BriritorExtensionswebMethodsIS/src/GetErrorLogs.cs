/*
 * Filter fields: a service filter list, an operator, start and end times, and a line count, all
 * held as strings.
 */
namespace Briritor.Extensions.webMethodsIS
{
    using System.Collections.Generic;


    public class GetErrorLogs
    {
        public List<string> serviceFilter { get; set; }
        public string comparisonOperator { get; set; }
        public string startTime { get; set; }
        public string endTime { get; set; }
        public string NumLines { get; set; }
    }
}
