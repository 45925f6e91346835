namespace MibeNor.Model
{
    /// <summary>
    /// Values are explicit, 4 is not used, and 0 has no name.
    /// </summary>
    public enum PresentationResponseTypes
    {
        Login = 1,
        Nothing = 2,
        GuiUpdate = 3,
        Logout = 5,
        Error = 6,
        UpdateData = 7,
        SimplePage = 8,
        ShellPage = 9,
        /// Names that the callers use for GuiUpdate and SimplePage.
        ALFA_AJAX_RESPONSE = GuiUpdate, Content = SimplePage,
    }
}
