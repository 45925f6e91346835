using System;

namespace QuanoLix
{


    /// <summary>
    /// İşlem grubunu tayin eder.
    /// </summary>
    [Flags]
    public enum AlfaDiagramCommandType
    {
        /// <summary>
        /// Hiçbir işleme konu değildir.
        /// </summary>
        None = 0,
        /// <summary>
        /// Yaratma
        /// </summary>
        Create = 1,
        /// <summary>
        /// Silme
        /// </summary>
        Delete = 2,
        /// <summary>
        /// Düzenleme
        /// </summary>
        Edit = 3,
        /// <summary>
        /// Taşıma 
        /// </summary>
        Move = 4,
        /// <summary>
        /// Boyutlandırma
        /// </summary>
        Resize = 5,
        /// <summary>
        /// Seçme
        /// </summary>
        Select = 6,
        /// <summary>
        /// Property değişikliği
        /// </summary>
        Property = 7,
        /// <summary>
        /// Genel olarak ögede değişim
        /// </summary>
        Modify = 8,
        /// <summary>
        /// İlişkilenme
        /// </summary>
        Relation = 9,
        /// <summary>
        /// Indeksleme
        /// </summary>
        Index = 10,
        /// <summary>
        /// Öğeyi göster/gizle
        /// </summary>
        Visibility = 11,
        /// <summary>
        /// Diagram nesnesinde değişim
        /// </summary>
        Diagram = 12,
        /// <summary>
        /// Alfa diagram görünüşü özellikleri
        /// </summary>
        ViewSettings = 13,
        /// <summary>
        /// AlfaDiagramObject'lerin sırasıda değiştirilmiştir.
        /// </summary>
        /// <remarks>
        /// Bu bayrak, AlfaDiagramObject'lerin
        /// AlfaDiagramObjectArray'daki, AlfaDiagram'daki, AlfaDiagramGroup'taki
        /// SubordinateArr ve SuperordinateArr penceresinde sıralaması değiştirilmiştir.
        /// </remarks>
        Order = 14,
        /// <summary>
        /// AlfaDiagramObject'lerin property'leri değiştirilmiştir.
        /// </summary>
        ItemProperty = 15,
    }
}
