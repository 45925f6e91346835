using System.Collections.Generic;

namespace MibeNor.Model.Response
{
    /// <summary>
    /// This type is in the UploadValidation file, because in general it is related to uploading, but it signals
    /// the completion of the file upload, and the validation result - i.e. it can be used by none upload controls).
    /// </summary>
    public class UploadedFilesValidationResult : ValidationResultModel
    {
        /// <summary>
        /// One entry per file. IsValid is nullable here, so a file can have no verdict, unlike the
        /// inherited overall IsValid.
        /// </summary>
        public class UploadedFilesValidationResultElement
        {
            public string Name { get; set; }
            public IconModel StatusIcon { get; set; }
            public string Message{ get; set; }    
            public bool? IsValid { get; set; }
        }

        /// <summary>
        /// ValidationResults stays null until it is assigned.
        /// </summary>
        public ICollection<UploadedFilesValidationResultElement> ValidationResults { set; get; }
        public StaticTextModel MessageModel { set; get; }
    }
}
