/*
 * Pairs a MimeKit message with an AlfaReference, which is empty by default.
 */
namespace AlfaCore;

using MailKit;
using MailKit.Net.Smtp;
using MailKit.Security;
using MimeKit;
using MimeKit.Text;
using QuanoLix;
using MailKit.Search;
using Microsoft.Extensions.Logging;

public class AlfaMailMessage
{
    public MimeMessage Message;
    public AlfaReference Refstr = AlfaReference.Empty;
}
