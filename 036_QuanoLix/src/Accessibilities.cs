namespace QuanoLix
{
    /// <summary>
    /// Arama işlemindeki erişim durumları.
    /// </summary>
    public enum Accessibilities
    {
        /// <summary>
        /// Tüm değerlerdir.
        /// </summary>
        All,
        /// <summary>
        /// Bu durumda protected tipi dışındakiler Searche dahil edilecek.
        /// </summary>
        ProtectedNotAllowed,
    }
}
