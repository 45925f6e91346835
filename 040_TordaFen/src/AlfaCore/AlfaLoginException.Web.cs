namespace AlfaCore;

public partial class AlfaLoginException
{
    /// <summary>
    /// The file name, in the temporary folder, of the logo that the web client's error page shows
    /// for an expired session (the GUI scheme's logo); empty: the page's own image.
    /// </summary>
    public string SessionExpireLogoFileName { get; set; } = "";

    /// <summary>
    /// The password state that ended the login (expired or just updated); zero when none.
    /// </summary>
    public LoginError LoginError { get; set; }
}
