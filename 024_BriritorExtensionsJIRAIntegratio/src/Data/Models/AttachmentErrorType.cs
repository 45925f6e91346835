namespace Briritor.Extensions.JIRAIntegration.Data.Models
{
    /// <summary>
    /// Denotes the different error types	for an attachment.
    /// </summary>
    public enum AttachmentErrorType
    {
        /// <summary>
        /// File is not present at the specified path.
        /// </summary>
        InvalidPath = 0,

        /// <summary>
        /// This file extention is not permitted as per JIRA.
        /// </summary>
        NonPermittedExtention = 1,

        /// <summary>
        /// Item instance might be deleted. 
        /// </summary>
        InvalidReference = 2
    }
}
