using System;

namespace QuanoLix
{
    /// <summary>
    /// AlfaDiagram'da kullanılan durum bayraklarını içerir.
    /// </summary>

    [Flags]
    public enum AlfaDiagramState
    {
        /// <summary>
        /// Ekran görünümü üzerinde görüntülenen diagram tasarımında bir değişiklik yapıldı.
        /// </summary>
        Modified = 1,
        /// <summary>
        /// Diagram tasarımı yeni yaratıldı.
        /// </summary>
        New = 2,
        /// <summary>
        /// Toolbox'tan çizilen ögeler
        /// </summary>
        Toolbox = 4,
        /// <summary>
        /// Ekran yüksekliğinden yüksekliğe göre olarak yağılacak eleman
        /// </summary>
        Header = 8,
        /// <summary>
        /// Ekran yüksekliğinden yüksekliğe göre aşağı sarkıtılaacak eleman
        /// </summary>
        Footer = 16,
        /// <summary>
        /// Tüm elemanları izle
        /// </summary>
        TrackAllItems = 32,
        /// <summary>
        /// Ekranı güncelle
        /// </summary>
        Dirty = 64,
        /// <summary>
        /// Didgram elemanları çizilirken
        /// </summary>
        InContextDraw = 128,
        /// <summary>
        /// Eleman çiziliyorken
        /// </summary>
        InRecursion = 256,
        /// <summary>
        /// Diagram tasarımı menüden seçilen bir template üzerinden yaratılmıştır.
        /// </summary>
        Template = 512,
        /// <summary>
        /// Eleman devre dışı
        /// </summary>
        Disabled = 1024,
        /// <summary>
        /// Diagram Tasarımcı Modunda Çalışıyor mu?.
        /// </summary>
        DesignMode = 2048,
        /// <summary>
        /// Diagram da bulunan tüm şekiller tekrardan idealizasyon edilip hepsi aynı şekile getirir..
        /// </summary>
        ConsistentShapes = 4096,
        /// New members: kinds of their own that the callers name and no existing member holds.
        HideTypeInName = 8192, DploLoading = 16384,
    }
}
