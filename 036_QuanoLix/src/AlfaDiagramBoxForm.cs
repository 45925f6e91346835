using System;

namespace QuanoLix
{
    /// <summary>
    /// Diagram üzerindeki box'ların görünümlerini belirten bayraklardır.
    /// </summary>
    [Flags]
    public enum AlfaDiagramBoxForm : byte
    {
        /// <summary>
        /// Normal diagram kutusu.
        /// </summary>
        Normal = 0,
        /// <summary>
        /// Köşul eğimleri düzeltilmiş kutu.
        /// </summary>
        Rounded = 1,
        /// <summary>
        /// Dinamik (Eşkenar) olmayan yapı.
        /// </summary>
        NonRectangular = 2,
        /// <summary>
        /// Çift borulu Diagram yapısı.
        /// </summary>
        DoubleBorder = 4,
        /// <summary>
        /// İçerik alanı tutucu (Content placeholder)
        /// </summary>
        ContentPlaceholder = 8,
    }
}
