namespace AlfaCore.Rest.v2
{
    //
    // TorlafenRestClientMethodInfo_GetToken
    //
    public class AlfaRestClientMethodInfo_GetToken : RestClientMethodInfo_GetToken
    {
        /// <summary>
        /// Signs in at "&lt;Service&gt;/api/token" with the form-style password grant. For example,
        /// user "u" with password "p" gives "grant_type=password&amp;username=u&amp;password=p".
        /// The values are URL encoded before they are concatenated.
        /// </summary>
        public AlfaRestClientMethodInfo_GetToken(AlfaRestConnectionInfo conn) 
            : base(conn.Service, RestMethodTypes.POST, conn.Service + "/api/token")
        {
            Authorization = "grant_type=password" + 
                            "&username=" + System.Uri.EscapeDataString(conn.UserName ?? string.Empty) +
                            "&password=" + System.Uri.EscapeDataString(conn.UserPassword ?? string.Empty);
        }
    }
}
