using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc.Controllers;


namespace ZalvaLix.Models
{
    /// <summary>
    /// Value assigned to HttpContext to signal BriritorController to use proper presentation request type
    /// </summary>
    public class RequestInformationFeature
    {
        /// <summary>
        /// Kind of request
        /// </summary>
        public RequestKind? KindOfRequest { get; set; }

        /// <summary>
        /// Value considered to be a request for some application displayed in some briritor tab
        /// </summary>
        public string AssociatedDisplayUrl { get; set; }

        /// <summary>
        /// Encoded value of AssociatedDisplayUrl to make sure tabs associated with response stay associated with proper url
        /// </summary>
        /// <remarks>
        /// This value is used to get request event since it may be lost otherwise where HttpContext variable is null
        /// </remarks>
        public string AssociatedEncodedUrl { get; set; }

        /// <summary>
        /// Session ID to override default from 
        /// </summary>
        /// <remarks>
        /// This value is used to get request event since it may be lost otherwise where HttpContext variable is null
        /// </remarks>
        public string SessionID { get; set; }

        /// <summary>
        /// Values start at 1, so a nullable KindOfRequest of null is the only "not set" state.
        /// </summary>
        public enum RequestKind { BrowserGet = 1, AjaxJsonPost = 2 };
    }
}
