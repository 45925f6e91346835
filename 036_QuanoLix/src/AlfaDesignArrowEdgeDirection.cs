namespace QuanoLix
{
    /// <summary>
    /// İlişki ok uçlarının yerleşim yönleri
    /// </summary>
    public enum AlfaDesignArrowEdgeDirection : byte
    {
        /// <summary>
        /// Sol
        /// </summary>
        Left = 1,
        /// <summary>
        /// Sağ
        /// </summary>
        Right,
        /// <summary>
        /// Sağ Sol
        /// </summary>
        LeftRight=5
    }
}
