/*
 * Records a status for an owner reference together with its start and end dates, which stay
 * DateTime.MinValue unless they are set.
 */
using QuanoLix;
using System;

namespace ITPlanSolution
{
    public class ITPediaTimeStatus
    {
        public AlfaReference Owner { get; set; }
        public string Status { get; set; }
        public DateTime StartDate { get; set; } = DateTime.MinValue;
        public DateTime EndDate { get; set; } = DateTime.MinValue;
    }
}
