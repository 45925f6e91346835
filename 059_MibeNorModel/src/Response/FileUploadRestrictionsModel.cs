/*
 * Upload limits: allowed extensions, a size cap and its error message.
 */
using System.Collections.Generic;

namespace MibeNor.Model.Response
{
    public class FileUploadRestrictionsModel
    {
        /// <summary>
        /// 102400 bytes is 100 KiB; MaxFileSizeBytes does not take this value and starts at 0.
        /// </summary>
        public const long DefaultMaxFileSizeBytes = 102400L;
        public const int DefaultMaxFileNameLengthBytes = 1024;

        public string InvalidMaxFileSizeMessage { get; set; }

        public ICollection<string> AllowedFileExtensions { get; set; }

        public long MaxFileSizeBytes { get; set; }
    }
}
