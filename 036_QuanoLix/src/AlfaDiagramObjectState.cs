using System;

namespace QuanoLix
{
    /// <summary>
    /// Diagram'ın elemanlarının durumu
    /// </summary>
    [Flags]
    public enum AlfaDiagramObjectState
    {
        /// <summary>
        /// Eleman ilklendi.
        /// </summary>
        Initialized = 1,
        /// <summary>
        /// Çizgi
        /// </summary>
        Link = 2,
        /// <summary>
        /// Değişiklik yapıldı.
        /// </summary>
        Modified = 4,
        /// <summary>
        /// Anlamsal
        /// </summary>
        Semantic = 8,
        /// <summary>
        /// Agrege kutu
        /// </summary>
        Aggregate = 16,
        /// <summary>
        /// Yeni yaratılmış
        /// </summary>
        New = 32,
        /// <summary>
        /// Metin Öğesi
        /// </summary>
        TextItem = 64,
        /// <summary>
        /// Kutuya belirli bir neden dolayı bağlanmıştır. Örneğin group'a ilişkin child elementler.
        /// </summary>
        Attached = 128,
        /// <summary>
        /// Seçim ile multiple seçimde (shift gibi) gruplanabilme özelliği
        /// </summary>
        CanBeGroup = 256,
        /// <summary>
        /// Dekorasyon
        /// </summary>
        Decoration = 512,
        /// <summary>
        /// Editörlenebilir içerik özelliği.
        /// </summary>
        EditableContent = 1024,
        /// <summary>
        /// Toolbox'ta normal çalışmayan fakat diagram tasarım ortamında çalışabilen ogelerin ayrıştırılması.
        /// </summary>
        ToolboxItemObject = 2048,
        /// <summary>
        /// Diagram içinde marklanmıştır.
        /// </summary>
        Marked = 4096,
        /// <summary>
        /// Color - Pattern, Colored Drawing Picture, Textbox
        /// </summary>
        CanSubstitute = 8192,
        /// <summary>
        /// Anlamsal silinebilme (Semantic) özellikleri
        /// </summary>
        CanSemanticDelete = 16384,
        /// <summary>
        /// Anlamsal düzenlenebilme (Semantic) özellikleri
        /// </summary>
        CanSemanticEdit = 32768,
        /// <summary>
        /// Alt eleman eklenebilme (Semantic) özellikleri
        /// </summary>
        CanAddSubordinates = 65536,
        /// <summary>
        /// Diagram'ın design'ı hariç tutulan. DiagramObjectArray'dan silinme beklenen.
        /// </summary>
        Excluded = 131072,
        /// <summary>
        /// Source ataması null değil durumu
        /// </summary>
        NonEmptySource = 262144,
        /// <summary>
        /// <see cref="SourceObject"/> vb. navigasyon nesne içeriyor mu?. like queenum, property, diagram, evaluable item, alfa report for Option source action, Alfa Action for Action source action, Alfa Restriction for Restriction source action, Alfa Query for Query source action, ...). HasNavigationElement(bool value)'deki value true ise NavigationElement ekleme işlemi
        /// </summary>
        HasNavigationElement = 524288,
        sfOnPivotMove = 4194304,
        sfExternalMove = 8388608,
        ObjectDescriptionInitialized = 33554432,
        ItemOperationsInitialized = 134217728,
        CheckState = 536870912,
        /// New members: kinds of their own that the callers name and no existing member holds.
        FlexIgnored = 1073741824,
        /// No meaning readable from the callers: these names map to the neutral 0 (no flag).
        Selector = 0,
    }
}
