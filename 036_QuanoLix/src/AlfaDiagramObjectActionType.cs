namespace QuanoLix
{
    /// <summary>
    /// AlfaDiagramObject'ler'ndeki işlem tipleri.
    /// </summary>
    public enum AlfaDiagramObjectActionType : byte
    {
        /// <summary>
        /// Starts at 1; Modify is 2 and Position is 3.
        /// </summary>
        Create = 1,
        Modify,
        Position,

    }
}
