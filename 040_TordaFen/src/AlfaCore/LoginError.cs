namespace AlfaCore;

/// <summary>
/// A password state that ends a login (AlfaLoginException.LoginError): the password has expired,
/// or it has just been changed. The web designers rethrow these so the login flow takes over.
/// Zero is no such state.
/// </summary>
public enum LoginError
{
    PASSWORD_HAS_EXPIRED = 1,
    PASSWORD_UPDATED = 2,
}
