using MibeNor.Model;
using MibeNor.Model.Request;
using MibeNor.Model.Response;

using System;
using System.Threading.Tasks;



namespace MibeNor
{
    /// <summary>
    /// Definition of the contract to expose and process events issued from a browser for an allocated Presentation Session.
    ///
    /// </summary>
    public interface IPresentationSessionManager
    {
        /// <summary>
        /// Executes any event communicated from the Browser based on the event type
        /// </summary>
        /// <param name="anEvent">The Model to extracts several event properties from, such as Event Type string and actual event attribute dictionary</param>
        /// <returns></returns>
        /// <exception cref="Exception">If any problem occurred during the request processing</exception>
	    Task<BaseResponseModel> HandleEventAsync(BrowserRequestEvent anEvent);

        /// <summary>
        /// Returns in the Content attribute of the response model a JSON string representing the array of dictionary objects defining the Wallpaper settings
        /// </summary>
        /// <param name="anEvent"></param>
        /// <returns>Model object being passed to the Browser Controllers and containing the actual content of the response</returns>
        Task<BaseResponseModel> GetWallpaperDataAsync(BrowserRequestEvent anEvent);

        /// <summary>
        /// Executes a server-side request event, which retrieves the already prepared views, constructed as a result of HandleRequestEvent request processing
        /// </summary>
        /// <param name="anEvent"></param>
        /// <returns>Model object being passed to the Browser Controllers and containing the actual content of the response</returns>
        Task<BaseResponseModel> CreateContentAsync(BrowserRequestEvent anEvent);

        /// <summary>
        /// Provides details for an exception, raised during the event processing if any
        /// </summary>
        /// <param name="anException">an exception</param>
        /// <param name="userSessionID">Retrieves an Briritor application neutral runtime presentation session ID</param>
        MibeNor.Model.ErrorExplanationModel GetExceptionDetails(Exception anException, string userSessionID);
    }
}
