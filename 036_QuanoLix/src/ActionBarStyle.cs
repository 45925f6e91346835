namespace QuanoLix
{
    /// <summary>
    /// ActionBar üzerindeki butonların nasıl gözükeceğini gösteren enum.
    /// </summary>
    public enum ActionBarStyle
    {
        /// <summary>
        /// Values start at 0, so Windows is the default.
        /// </summary>
        Windows,
        WebHorizontal,
        WebVertical,
        Matrix = 3,
    }
}
