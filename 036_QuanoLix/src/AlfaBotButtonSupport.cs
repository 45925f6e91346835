namespace QuanoLix
{
    /// <summary>
    ///     Tüm Otomatik Çalıştırma Listesine dahil edilmesini belirtizen Enum.
    /// </summary>
    public enum AlfaBotButtonSupport
    {
        /// <summary>
        ///     Captial gibi bazı butonlar otomatik çalıştırma listesine dahil edilemez.
        /// </summary>
        Excluded = 0,
        /// <summary>
        ///     Tüm Otomatik Çalıştırma Listesine dahil edilmesi.
        /// </summary>
        Included = 1,
    }
}
