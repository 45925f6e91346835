namespace AlfaCore.Net
{
    /// <summary>
    /// How the request content is sent. None is zero, so a client whose content type was never
    /// set sends no URL-encoded form content.
    /// </summary>
    public enum RestContentType
    {
        None,
        ApplicationFormURLEncoded
    }
}
