using System;
using System.Text.RegularExpressions;
using QuanoLix;

namespace AlfaCore;

/// <summary>
/// Checks of user input that guard security-relevant values (e-mail addresses that mails are
/// sent to or that accounts are bound to).
/// </summary>
public static class SecurityUtils
{
    private static readonly Regex eMailPattern = new Regex(
        @"^[A-Za-z0-9!#$%&'*+/=?^_`{|}~-]+(\.[A-Za-z0-9!#$%&'*+/=?^_`{|}~-]+)*@([A-Za-z0-9]([A-Za-z0-9-]*[A-Za-z0-9])?\.)+[A-Za-z0-9]([A-Za-z0-9-]*[A-Za-z0-9])?$",
        RegexOptions.CultureInvariant);

    /// <summary>
    /// Throws an AlfaException (SYS_INVALID_EMAIL) unless the value is a valid e-mail address or a
    /// list of them separated by ';' or ','. The callers translate and show the message.
    /// </summary>
    public static void ValidateEMail(string eMail)
    {
        if (string.IsNullOrWhiteSpace(eMail))
            throw new AlfaException(AlfaError.SYS_INVALID_EMAIL);

        string[] addresses = eMail.Split(new[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries);
        if (addresses.Length == 0)
            throw new AlfaException(AlfaError.SYS_INVALID_EMAIL);

        foreach (string address in addresses)
        {
            string trimmed = address.Trim();
            if (trimmed.Length > 254 || !eMailPattern.IsMatch(trimmed))
                throw new AlfaException(AlfaError.SYS_INVALID_EMAIL);
        }
    }
}
