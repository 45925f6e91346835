namespace QuanoLix
{
    /// <summary>
    /// Conversions between the length units of page setup and export: inches, centimetres,
    /// low-resolution points (the 1/72 inch points of PDF and Word page sizes) and pixels at the
    /// standard screen resolution of 96 per inch.
    /// </summary>
    public static class UnitConversion
    {
        /// <summary>Low-resolution points in one inch.</summary>
        public const double LowResPointsPerInch = 72.0;

        /// <summary>Pixels in one inch at the standard screen resolution.</summary>
        public const double PixelsPerInch = 96.0;

        /// <summary>Centimetres in one inch.</summary>
        public const double CentimetersPerInch = 2.54;

        public static double InchesToCentimeters(double anInches)
        {
            return anInches * CentimetersPerInch;
        }

        public static double CentimetersToInches(double aCentimeters)
        {
            return aCentimeters / CentimetersPerInch;
        }

        public static double InchesToLowResPoints(double anInches)
        {
            return anInches * LowResPointsPerInch;
        }

        /// <summary>
        /// For example, 21 cm (A4 width) gives about 595.3 points.
        /// </summary>
        public static double CentimetersToLowResPoints(double aCentimeters)
        {
            return InchesToLowResPoints(CentimetersToInches(aCentimeters));
        }

        public static double LowResPointsToCentimeters(double aPoints)
        {
            return InchesToCentimeters(aPoints / LowResPointsPerInch);
        }

        /// <summary>
        /// For example, 72 points (one inch) give 96 pixels.
        /// </summary>
        public static double LowResPointsToPixels(double aPoints)
        {
            return aPoints * PixelsPerInch / LowResPointsPerInch;
        }

        public static double PixelsToLowResPoints(double aPixels)
        {
            return aPixels * LowResPointsPerInch / PixelsPerInch;
        }
    }
}
