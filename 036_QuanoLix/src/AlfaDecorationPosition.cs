namespace QuanoLix
{
    /// <summary>
    /// Alfa kutusu üzerinde dekorasyon yazısının hangi kısımdan başlayacağını verir.
    /// </summary>
    public enum AlfaDecorationPosition
    {
        /// <summary>
        /// Kutunun başlangıcından itibaren hizalanır.
        /// </summary>
        Start = 1,
        /// <summary>
        /// Kutunun ortasından itibaren hizalanır.
        /// </summary>
        Center = 2,
        /// <summary>
        /// Kutunun sonundan itibaren hizalanır.
        /// </summary>
        End = 3,
        /// <summary>
        /// Dekorasyon miktarı kutunun ortasından itibaren hizalanır.
        /// </summary>
        PureCenter = 4,
        /// <summary>
        /// Dekorasyon etkinliği kutunun başlarında uygulanır.
        /// </summary>
        PureStart = 5,
        /// <summary>
        /// Dekorasyon etkinliği kutunun sonlarında uygulanır.
        /// </summary>
        PureEnd = 6,
        /// <summary>
        /// Dekorasyon miktarı kutunun soldan itibaren hizalanır.
        /// </summary>
        Left = -1,
        /// <summary>
        /// Dekorasyon miktarı kutunun sağdan itibaren hizalanır.
        /// </summary>
        Right = -2,
        /// <summary>
        /// Dekorasyon miktarı kutunun yukarıdan itibaren hizalanır.
        /// </summary>
        Top = -3,
        /// <summary>
        /// Dekorasyon miktarı kutunun aşağıdan itibaren hizalanır.
        /// </summary>
        Bottom = -4,
        /// <summary>
        /// Dekorasyon yazısı kutu sınırları dışından yatay ve düşey pozisyonlarla belirlenir.
        /// </summary>
        UserDefined = 7,
        None = 14,
    }
}
