namespace QuanoLix
{
    /// <summary>
    /// Bir diagram kutusu içinde noktalar varsa, bir node'a sürüklenip bırakıldığında davranışı belirlenir. bu konuda bakılacaksa Bkz: node.ResizeInNode
    /// </summary>
    public enum AlfaDiagramNodeInNodeResizeModel
    {
        /// <summary>
        /// En üstten çıkanına kadar git. Her şeyi otomatik yapsın
        /// </summary>
        KeepAllNodesSize = 0,
        /// <summary>
        /// Hiyerarşi içinde kalabilecek en üst node'a kadar git
        /// </summary>
        KeepGroupNodeSize = 1,
        /// <summary>
        /// Minimum node üst üst sınıra kadar git.
        /// </summary>
        KeepChildNodeSize = 2,
    }
}
