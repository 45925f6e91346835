namespace MibeNor.Model.Response
{
    /// <summary>
    /// Purpose of this model response is to close alfa-session on client side. 
    /// This model will clear all the client side logic related to current alpha-session.
    /// </summary>
    public class LogoutResponseModelPart : ResponseModelPart
    {
        /// <summary>
        /// Carries no data, so sending this part type is the signal itself.
        /// </summary>
        public LogoutResponseModelPart()
        {
        }
    }
}
