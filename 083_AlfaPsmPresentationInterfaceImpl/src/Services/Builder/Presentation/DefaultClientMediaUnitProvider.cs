/*
 * Formats a size as whole CSS pixels. For example, 12.6 becomes "13px". Math.Round rounds halves
 * to even, so 2.5 becomes "2px".
 */
using System;
using System.Globalization;
using MibeNor.Configuration;


namespace AlfaPsmPresentationInterfaceImpl.Services.Builder.Presentation
{
    internal class DefaultClientMediaUnitProvider : IClientMediaUnitProvider
    {
        private const string pixels = "px";
        public string GetCssUnits(double units)
        {
            // The invariant culture keeps the number text the same whatever the server's locale.
            return Math.Round(units).ToString(CultureInfo.InvariantCulture) +
                   pixels;
        }
    }
}
