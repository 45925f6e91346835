namespace QuanoLix
{
    /// <summary>
    /// Text Capiltalization Options : NOMAL, TUMU BÜYÜK, TUMU KÜÇÜK / NORMAL, UPPER, LOW
    /// Tüm büyük veya küçük olmasını ayarlar
    /// </summary>
    public enum AlfaCharacterCasing
    {
        /// <summary>
        /// NORMAL / default / Text kendi Casing'inde kalır
        /// </summary>
        Normal = 0,
        /// <summary>
        /// TUMU BÜYÜK /UPPER / Tüm text büyük harf olarak gösterilir.
        /// </summary>
        Upper = 1,
        /// <summary>
        /// TUMU KÜÇÜK / LOW / Tüm text küçük harf olarak gösterilir.
        /// </summary>
        Low = 2,
    }
}
