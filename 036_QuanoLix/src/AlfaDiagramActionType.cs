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
        Selecting,
        /// New members: kinds of their own that the callers name and no existing member holds.
        NoAction = 0,  EnabledAction = 12,
    }
}
