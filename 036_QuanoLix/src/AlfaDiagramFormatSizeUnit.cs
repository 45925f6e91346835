namespace QuanoLix
{
    /// <summary>
    /// Starts at 1; Pixel, Inch and Point are 2, 3 and 4.
    /// </summary>
    public enum AlfaDiagramFormatSizeUnit
    {
        /// <summary>
        /// Milimetre
        /// </summary>
        Millimeter = 1,
        /// <summary>
        /// Ekran için önerilen.(Piksel)
        /// </summary>
        Pixel,
        /// <summary>
        /// İnç.
        /// </summary>
        Inch,
        /// <summary>
        /// Her ne kadar 1/72 inç tanımlanmışsa da inçe çevirirken 1/75 olarak çevirmektedirler.
        /// </summary>
        Point,
        /// New members: kinds of their own that the callers name and no existing member holds.
        SCALE = 7,
    }
}
