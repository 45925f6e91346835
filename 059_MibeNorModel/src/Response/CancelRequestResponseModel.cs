using System.Linq;

namespace MibeNor.Model.Response
{
    /// <summary>
    /// Response from server on client CancelRequest.
    /// </summary>
    public class CancelRequestResponseModel : ResponseModelPart
    {
        /// <summary>
        /// Default contructor
        /// </summary>
        public CancelRequestResponseModel()
        {
        }

        /// <summary>
        /// Use this instance instead of creating a new one.
        /// </summary>
        public static CancelRequestResponseModel Default { get; } =
            new CancelRequestResponseModel();
    }
}
