using System;
using System.IO;
using System.Xml;
using Xunit;

namespace ITPlanSolution.Tests
{
    /// <summary>
    /// A fiscal year starting 1 April and named after the year it ends in.
    /// </summary>
    public class FiscalYearDefTests
    {
        [Fact]
        public void TheAfternoonOfTheLastDayStillBelongsToTheEndingFiscalYear()
        {
            FiscalYearDef def = new FiscalYearDef();
            XmlTextReader reader = new XmlTextReader(new StringReader("<FiscalYearDef Day=\"1\" Month=\"4\" YearOffset=\"1\"/>"));
            reader.Read();
            def.ReadXml(reader);

            Assert.Equal(2024, def.GetFiscalYear(new DateTime(2024, 3, 31, 15, 0, 0)));
        }
    }
}
