namespace Briritor.Extensions.Core.DCT
{
    /// <summary>
    /// The result of a validation of an instance (DataValidation.CheckUniqueKey): its kind, the
    /// message, and whether the operation may be tried again (after the key was made unique).
    /// </summary>
    public class ErrorInfo
    {
        public ValidationType ValidationType { get; set; }

        public string Msg { get; set; }

        public bool TryAgain { get; set; }
    }
}
