namespace Briritor.Extensions.JIRAIntegration.Exceptions
{
    /// <summary>
    /// An issue was created or updated, but a later step of its update (transition, links,
    /// attachments, comments) failed, so the issue is only partly exported.
    /// </summary>
    public class UpdateIssuePartialException : IntegrationException
    {
        public UpdateIssuePartialException(string message)
            : base(message)
        {
        }
    }
}
