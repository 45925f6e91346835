using MibeNor.Model.UITheme;
using System;
using System.Linq;
using System.Runtime.CompilerServices;

namespace MibeNor.Model.Response
{
    /// <summary>
    /// Model for response which is sent from server to client side.
    /// This is a base class containing the shared parts of the model:
    /// * the session ID, which is required in all responses
    /// * the response type, which helps the communication broker decide
    ///     how to pass the response on to the communicating partner.
    /// * Version the server Skin (es), which helps the client to apply correct client skin in case of skin revert.
    /// </summary>
    public class BaseResponseModel
    {
        public const string MainBodyId = "main_body";

        /// <summary>
        /// Session Id of the client that will receive this response.
        /// </summary>
        private readonly string _sessionId;

        /// <summary>
        /// Determines target object on client to call processResponse() method on.
        /// </summary>
        private PresentationResponseTypes _responseType = PresentationResponseTypes.Nothing;

        /// <summary>
        /// Container for parts of the response.
        /// Must contain at least one part.
        /// </summary>
        /// <remarks>
        /// This doesn't need to be thread-safe.
        /// </remarks>
        private ResponseModelPartsArray _parts = new ResponseModelPartsArray();


        /// <summary>
        /// Creates new response model.
        /// </summary>
        /// <param name="sessionId">Session unique ID of the client that will receive this response.</param>
        /// <param name="responseType">Determines which receiving object on client will be called when processing this response</param>
        public BaseResponseModel(string sessionId, TimeSpan sessionIdleTimeout, PresentationResponseTypes responseType = PresentationResponseTypes.Nothing)
        {
            // Session ID and idle timeout are fixed once the model is built, because one is a
            // readonly field and the other is init-only. ResponseType stays settable.
            _sessionId = sessionId;
            _responseType = responseType;
            SessionIdleTimeout = sessionIdleTimeout;
        }

        /// <summary>
        /// Session Id of the client that will receive this response.
        /// </summary>
        public string SessionId
        {
            get
            {
                return _sessionId;
            }
        }

        /// <summary>
        /// Determines which receiving object on client will be called when processing this response.
        /// </summary>
        public PresentationResponseTypes ResponseType
        {
            // Defaults to Nothing when neither the constructor nor the setter supplies a type.
            get
            {
                return _responseType;
            }
            set
            {
                _responseType = value;
            }
        }

        /// <summary>
        /// Container for parts of the response.
        /// Must contain at least one part.
        /// </summary>
        public ResponseModelPartsArray Parts
        {
            // Parts has no setter, so the container created with the model is the one callers
            // fill. The at-least-one-part rule is not checked in this class, so callers must add a
            // part before the response is sent.
            get
            {
                return _parts;
            }
        }

        public string ServerViewSkinVersion { get; set; }

        public LocaleConfigurationModel ServerLocale { get; set; }

        public UIThemeContentModel ThemeContent { get; set; }

        /// <summary>
        /// Init-only, so it is set by the constructor and stays fixed for this response.
        /// </summary>
        public TimeSpan SessionIdleTimeout { get; init; }
    }
}
