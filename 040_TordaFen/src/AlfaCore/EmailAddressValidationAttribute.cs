using System;
using System.ComponentModel.DataAnnotations;
using MimeKit;

namespace AlfaCore
{
  /// <summary>
  /// Validates a single e-mail address (local part, '@', domain), as the mail manager checks a
  /// receiver and the feedback bot a sender before sending. A display name ("Name &lt;a@b.c&gt;"), a
  /// list of addresses or an empty value is not valid; a value that is not a string is not valid.
  /// </summary>
  [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Parameter, AllowMultiple = false)]
  public class EmailAddressValidationAttribute : ValidationAttribute
  {
    public EmailAddressValidationAttribute()
      : base("The e-mail address is not valid.")
    {
    }

    public override bool IsValid(object value)
    {
      string text = value as string;
      if (string.IsNullOrWhiteSpace(text))
        return false;

      text = text.Trim();
      int at = text.LastIndexOf('@');
      if (at <= 0 || at == text.Length - 1)
        return false;

      // MimeKit parses the address as RFC 5322 does; it must give back exactly the text that was
      // checked, so names, groups and lists are refused.
      MailboxAddress mailbox;
      if (!MailboxAddress.TryParse(ParserOptions.Default, text, out mailbox))
        return false;
      if (!string.IsNullOrEmpty(mailbox.Name) || mailbox.Route.Count > 0)
        return false;
      return string.Equals(mailbox.Address, text, StringComparison.OrdinalIgnoreCase);
    }
  }
}
