namespace QuanoLix
{
    /// <summary>
    /// None = 0 is the default value. The numeric values may be stored, so they must not be
    /// renumbered.
    /// </summary>
    public enum AlfaArrangeType : byte
    {
        /// <summary>
        /// Bitişiklerin boyutuna özellik belirlemez.
        /// </summary>
        None = 0,
        /// <summary>
        /// Bitişiklerin boyut verildiğinde bunlar eşit genişlikte düşey olarak yerleşir. Toplam kısıt ayarlanırsa hizalanmanın yönüne göre geriye kalan alan ikilere itilir. 
        /// </summary>
        Vertical = 1,
        /// <summary>
        /// Bitişiklerin boyut verildiğinde bunlar eşit genişlikte yatay olarak yerleşir. Toplam kısıt ayarlanırsa hizalanmanın yönüne göre geriye kalan alan ikilere itilir. 
        /// </summary>
        Horizontal = 2,
        /// <summary>
        /// Bitişiklerin boyut verildiğinde bunlar eşit genişlikte karesel olarak yerleşir. Toplam kısıt ayarlanırsa hizalanmanın yönüne göre geriye kalan alan ikilere itilir. 
        /// </summary>
        Square = 3,
        /// <summary>
        /// Bitişiklerin boyut verildiğinde bunlar eşit genişlikte en geniş boyutta yerleşir. Toplam kısıt ayarlanırsa hizalanmanın yönüne göre geriye kalan alan ikilere itilir. 
        /// </summary>
        Optimum = 4
    }
}
