namespace QuanoLix
{
    /// <summary>
    /// AlfaDiagramEdge'lerin diagram üzerinde yerleşim yönleri
    /// </summary>
    public enum AlfaEdgeDirection : byte
    {
        /// <summary>
        /// Sol
        /// </summary>
        Left = 1,
        /// <summary>
        /// Üst
        /// </summary>
        Top = 2,
        /// <summary>
        /// Sağ
        /// </summary>
        Right = 3,
        /// <summary>
        /// Alt
        /// </summary>
        Bottom = 4,
        /// <summary>
        /// Sağ/Sol
        /// </summary>
        LeftRight = 5,
    }
}
