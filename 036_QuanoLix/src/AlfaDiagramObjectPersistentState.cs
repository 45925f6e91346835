using System;

namespace QuanoLix
{
    /// <summary>
    /// Diagramdaki DiagramObject'lerin runtime zamanında tutulan durumları
    /// </summary>
    [Flags]
    public enum AlfaDiagramObjectPersistentState
    {
        /// <summary>
        /// A Flags enum: each member is a separate bit, so a state can combine several members, and
        /// None = 0 means no bit is set. A new member must use the next free power of two, which is
        /// 16384, so it does not overlap an existing bit. Combined values may be stored, so
        /// existing bits must not be renumbered. Check and Set work the same way on a different
        /// flags type.
        /// </summary>
        None = 0,
        /// <summary>
        /// Nesneyi gizle
        /// </summary>
        Hidden = 1,
        /// <summary>
        /// Gruptaki nesneyi gizle
        /// </summary>
        GroupHidden = 2,
        /// <summary>
        /// Üst olarak grubu barındırır.
        /// </summary>
        OwnsGroupItems = 4,
        /// <summary>
        /// Gruptan görsel olarak ayrılamayan eleman.
        /// </summary>
        CannotLeaveGroup = 8,
        /// <summary>
        /// Yer değiştirilemez
        /// </summary>
        NotMovable = 16,
        /// <summary>
        /// Yeniden Boyutlandırılamaz
        /// </summary>
        NotResizable = 32,
        /// <summary>
        /// Silinemez
        /// </summary>
        NotDeletable = 64,
        /// <summary>
        /// Çizgi ile bağlanamaz
        /// </summary>
        NotLinkable = 128,
        /// <summary>
        /// Otomatik üretilmiş elemandır. Silinmesi planlanmaktadır
        /// </summary>
        Generated = 256,
        /// <summary>
        /// Seçilmesi engellenmektedir. Explorer'da gözükmeyecek.
        /// </summary>
        NotSelectable = 512,
        /// <summary>
        /// Gruba sokularak gelen nesneyi kabul etmezsiniz.
        /// </summary>
        CannotComeInGroup = 1024,
        /// <summary>
        /// Kullanıcı tarafından üstü kapatıldı.
        /// </summary>
        HiddenByUser = 2048,
        /// <summary>
        /// Aggregate nevinden olmasa da resize yapılır ise otomatik olarak content controller yapılabilecek diagram element grubundansa true'dur. Bütün tüm link, text
        /// string box Text gibi alanlar dışında kalan Pattern, Colored Drawing Picture, ... gibi
        /// </summary>
        Interactive = 4096,
        /// <summary>
        /// Kendisi semantik bir dizin kullanmıyor ise true dur.
        /// </summary>
        NotSemantic = 8192,
        DisableAutoSize = 16384,
        SubstituteMode = 65536,
        ImplicitLink = 131072,
        /// New members: kinds of their own that the callers name and no existing member holds.
        FromQuickShapePalette = 262144,
    }
}
