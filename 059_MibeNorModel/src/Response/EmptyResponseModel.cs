namespace MibeNor.Model.Response
{
    /// <summary>
    /// This is response for virtually all (?all) internal system and UI events,
    /// by default client just refreshes window/or responsive part.
    /// </summary>
    public class EmptyResponseModel : ResponseModelPart
    {
        /// <summary>
        /// The single instance, created once and shared by all callers because the constructor is
        /// private, so it must carry no per-response data.
        /// </summary>
        private static readonly EmptyResponseModel _default =
            new EmptyResponseModel();

        /// <summary>
        /// This constructor is made private in order for it to be a singleton.
        /// </summary>
        private EmptyResponseModel()
        {
            //This is the object model that we will send as a response
            //in this very common situation
        }

        /// <summary>
        /// A global constant for the instance of empty response model.
        /// </summary>
        /// <remarks>
        /// This instance is the common response 
        /// </remarks>
        public static EmptyResponseModel Default { get { return _default; } }
    }
}
