namespace QuanoLix
{
    /// <summary>
    /// Diagram üzerindeki aksiyonun tipini belirten sınıftır.
    /// </summary>
    public enum AlfaDiagramActionType : byte
    {
        /// <summary>
        /// Starts at 1; the members after it count up one by one.
        /// </summary>
        Positioning = 1,
        Creating,
        Resizing,
        Moving,
        Pasting,
        PopupAction,
        Magnification,
        Selecting
    }
}
