namespace QuanoLix
{
    /// <summary>
    /// Input and Output are 1 and 2, and IO = 3 is their bitwise combination, although the type has
    /// no Flags attribute.
    /// </summary>
    public enum AlfaDiagramLinkKind
    {
        /// <summary>
        /// Bağlantı yok yani kutu
        /// </summary>
        None = 0,
        /// <summary>
        /// Input çizgisi - Başlangı Noktası yok, Bitiş noktası var
        /// </summary>
        Input = 1,
        /// <summary>
        /// Output çizgisi - Başlangı Noktası var, Bitiş noktası yok
        /// </summary>
        Output = 2,
        /// <summary>
        /// Input/Output çizgisi - Başlangı Noktası var, Bitiş noktası da var
        /// </summary>
        IO = 3,
        /// <summary>
        /// işi olmayan çizgi - Başlangı Noktası yok, Bitiş noktası da yok :)
        /// </summary>
        Free = 4
    }
}
