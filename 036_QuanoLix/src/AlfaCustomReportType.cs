namespace QuanoLix
{
    /// <summary>
    /// CustomReport tipleri 
    /// </summary>
    public enum AlfaCustomReportType
    {
        /// <summary>
        /// Normal Query tipi rapor
        /// </summary>
        Query = 1,
        /// <summary>
        /// Batch olarak çalışan rapor tipi
        /// </summary>
        Batch = 2,
        /// <summary>
        /// Özel Custom view bir raporun önüne eklenebilir
        /// </summary>
        CustomView = 3
    }
}
