/*
 * Ways to show an indicator in a report: icon, value or gauge.
 */
using System.Drawing;
using System.Xml.XPath;

using QuanoLix;
using ObdaLix;
using PrideRen;

namespace ITPlanSolution
{
   public enum IndicatorReportType
   {
      Icon = 1,
      Value = 2,
      Gauge = 3
   }
}
