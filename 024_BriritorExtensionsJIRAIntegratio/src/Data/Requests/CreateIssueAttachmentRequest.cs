/*
 * Builds a POST to the issue's attachment URL whose body is a multipart form holding the whole
 * file. PrepareRequest runs the base preparation first, then sets the header and replaces the
 * content, so the values set here are not overwritten by the base.
 */
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using Briritor.Extensions.JIRAIntegration.Data.Models;

namespace Briritor.Extensions.JIRAIntegration.Data.Requests
{
    /// <summary>
    /// Uploads one file to an issue as a multipart form under the file name of the attachment.
    /// The tracker requires the X-Atlassian-Token header to accept the upload.
    /// </summary>
    public class CreateIssueAttachmentRequest : JiraRestRequest
    {
        public Attachment Attachment { get; private set; }

        public CreateIssueAttachmentRequest(string serverUrl, string username, string password, string issueIdOrKey, Attachment attachment)
            : base(serverUrl, username, password, HttpMethod.Post)
        {
            Attachment = attachment;
            Uri = string.Format(Constants.RequestUrls.CreateIssueAttachment, ServerUrl, System.Uri.EscapeDataString(issueIdOrKey));
        }

        public override void PrepareRequest()
        {
            base.PrepareRequest();
            Headers["X-Atlassian-Token"] = "no-check";

            // Earlier content is disposed before it is replaced, so preparing the request twice
            // leaves no undisposed content behind.
            if (Content != null)
                Content.Dispose();

            // A null or empty FilenName falls back to the last part of FilePath, so
            // C:\docs\spec.pdf gives spec.pdf.
            string fileName = string.IsNullOrEmpty(Attachment.FilenName) ? Path.GetFileName(Attachment.FilePath) : Attachment.FilenName;
            // Reads the whole file into memory at once; a missing file throws here.
            var fileContent = new ByteArrayContent(File.ReadAllBytes(Attachment.FilePath));
            fileContent.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");

            var form = new MultipartFormDataContent();
            form.Add(fileContent, "file", fileName);
            Content = form;
        }
    }
}
