using QuanoLix;

namespace Briritor.Extensions.Helpers
{
    public partial class ErrorMsg
    {
        /// <summary>
        /// Set by the validations that fail; false until then.
        /// </summary>
        public bool HasError;
        public string Msg;
        public AppError ErrorType;
    }
}
