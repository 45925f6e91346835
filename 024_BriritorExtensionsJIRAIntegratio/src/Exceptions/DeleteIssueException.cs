namespace Briritor.Extensions.JIRAIntegration.Exceptions
{
    /// <summary>
    /// An issue created in the tracker could not be deleted again after a later step failed, so it
    /// stays in the tracker without a usage instance.
    /// </summary>
    public class DeleteIssueException : IntegrationException
    {
        public DeleteIssueException(string message)
            : base(message)
        {
        }
    }
}
