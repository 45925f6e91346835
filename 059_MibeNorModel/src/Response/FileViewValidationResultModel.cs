namespace MibeNor.Model.Response
{
    /// <seealso cref="MibeNor.Model.Response.ValidationResultModel" />
    public class FileViewValidationResultModel : ValidationResultModel
    {
        /// <summary>
        /// Gets or sets the verified file token (the physical stored file name).
        /// </summary>
        /// <value>
        /// The file token.
        /// </value>
        public string VerifiedFileToken { get; set; }
    }
}
