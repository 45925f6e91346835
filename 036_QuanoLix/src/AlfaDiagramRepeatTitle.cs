namespace QuanoLix
{
    /// <summary>
    /// EveryPage = 0 is the default, so an unset value repeats the title on every page.
    /// </summary>
    public enum AlfaDiagramRepeatTitle
    {
        /// <summary>
        /// Her sayfada
        /// </summary>
        EveryPage = 0,
        /// <summary>
        /// Her sayfada - ilk sayfa hariç
        /// </summary>
        ButFirstPage,
        /// <summary>
        /// Sadece ilk sayfada
        /// </summary>
        FirstPage,
        /// <summary>
        ///  Kimsede yok !
        /// </summary>
        None,
    }
}
