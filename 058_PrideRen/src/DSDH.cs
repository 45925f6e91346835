namespace PrideRen
{
    /// <summary>
    /// Data-set display helper constants: widths (in characters, like the other CreateColInfo
    /// widths) of the columns of the customization tree data sets. A toggle column holds a check
    /// box, a combo column a selector name; the values are the widths most used for such columns.
    /// </summary>
    public static class DSDH
    {
        public const int TCOLWC_TOGGLE = 10;
        public const int TCOLWC_COMBO = 30;
    }
}
