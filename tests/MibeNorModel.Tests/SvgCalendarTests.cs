using System;
using System.Globalization;
using PrideRen;
using Xunit;

namespace MibeNorModel.Tests;

/// <summary>
/// 058: the SVG calendar header writes its coordinates with a dot under a culture that uses a
/// comma as the decimal mark.
/// </summary>
public class SvgCalendarTests
{
    [Fact]
    public void CoordinatesUseDotUnderCommaCulture()
    {
        CultureInfo saved = CultureInfo.CurrentCulture;
        try
        {
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            var calendar = new SvgCalendar(new DateTime(2024, 1, 15), new DateTime(2024, 2, 10), AlfaGanttTimeUnit.Day);

            string svg = calendar.GetSvgText();

            Assert.Contains("<rect x=\"0.00\" y=\"0.0\"", svg);
            Assert.DoesNotContain(",", svg);
        }
        finally
        {
            CultureInfo.CurrentCulture = saved;
        }
    }
}
