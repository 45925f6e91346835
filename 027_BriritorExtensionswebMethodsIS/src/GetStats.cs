/*
 * Same fields as GetErrorLogs without the line count; every value is a string, and the list is
 * null until assigned.
 */
namespace Briritor.Extensions.webMethodsIS
{
    using System.Collections.Generic;

    public class GetStats
    {
        public List<string> serviceFilter { get; set; }
        public string comparisonOperator { get; set; }
        public string startTime { get; set; }
        public string endTime { get; set; }
    }
}
