namespace QuanoLix
{
    /// <summary>
    /// Fonksiyon üyelerinin hangi çalışma zamanı tipinde kullanılabileceğini belirleyen enum.
    /// </summary>
    public enum AlfaAppType
    {
        /// <summary>
        /// Sadece ExpolerBased çalışma zamanında kullanılır.
        /// </summary>
        ExplorerBased = 0,
        /// <summary>
        /// Sadece WorkSpaceBased çalışma zamanında kullanılır.
        /// </summary>
        WorkSpaceBased = 1,
    }
}
