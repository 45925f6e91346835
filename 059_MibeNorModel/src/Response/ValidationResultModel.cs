namespace MibeNor.Model.Response
{
    /// <summary>
    /// Base class of all answers which pass a validation result
    /// </summary>
    public class ValidationResultModel : ResponseModelPart
    {
        /// <summary>
        /// IsValid defaults to false, so a result counts as invalid until it is marked otherwise.
        /// </summary>
        public bool IsValid { get; set; }
        public string ValidationErrorMessage { get; set; }
    }
}
