namespace AlfaCore
{
    /// <summary>
    /// None is 0 and therefore the default mode.
    /// </summary>
    public enum UrlSecurityMode
    {
        None, 
        Low, 
        High,
        Pretty = 3,
        Visible = 4,
        Encrypt = 5,
        /// Names that the callers use for Encrypt (encrypted URLs), High, Low, Visible and None.
        Encrypted = Encrypt, Encryption = Encrypt, AES256 = Encrypt, UseUrlEncryption = Encrypt,
        Protect = High, REF_PARAM_WITHOUT_PW = Low, FullQueryString = Visible, Old = None,
    }
}
